namespace DiskRefresh
{
  partial class MainForm
  {
    /// <summary>
    /// 必要なデザイナ変数です。
    /// </summary>
    private System.ComponentModel.IContainer components = null;

    /// <summary>
    /// 使用中のリソースをすべてクリーンアップします。
    /// </summary>
    /// <param name="disposing">マネージ リソースが破棄される場合 true、破棄されない場合は false です。</param>
    protected override void Dispose(bool disposing)
    {
      if (disposing && (components != null))
      {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    #region Windows フォーム デザイナで生成されたコード

    /// <summary>
    /// デザイナ サポートに必要なメソッドです。このメソッドの内容を
    /// コード エディタで変更しないでください。
    /// </summary>
    private void InitializeComponent()
    {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MainForm));
            this.RefreshButton = new System.Windows.Forms.Button();
            this.GuideLabel = new System.Windows.Forms.Label();
            this.RefreshTimer = new System.Windows.Forms.Timer(this.components);
            this.DeviceLabel = new System.Windows.Forms.Label();
            this.HistoryButton = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // RefreshButton
            // 
            this.RefreshButton.Location = new System.Drawing.Point(38, 96);
            this.RefreshButton.Name = "RefreshButton";
            this.RefreshButton.Size = new System.Drawing.Size(122, 41);
            this.RefreshButton.TabIndex = 0;
            this.RefreshButton.Text = "リフレッシュ(&R)";
            this.RefreshButton.UseVisualStyleBackColor = true;
            this.RefreshButton.Click += new System.EventHandler(this.RefreshButton_Click);
            // 
            // GuideLabel
            // 
            this.GuideLabel.Location = new System.Drawing.Point(20, 16);
            this.GuideLabel.Name = "GuideLabel";
            this.GuideLabel.Size = new System.Drawing.Size(304, 31);
            this.GuideLabel.TabIndex = 1;
            this.GuideLabel.Text = "USBディスクが接続されていません。接続を待っています…";
            // 
            // RefreshTimer
            // 
            this.RefreshTimer.Tick += new System.EventHandler(this.RefreshTimer_Tick);
            // 
            // DeviceLabel
            // 
            this.DeviceLabel.Location = new System.Drawing.Point(20, 58);
            this.DeviceLabel.Name = "DeviceLabel";
            this.DeviceLabel.Size = new System.Drawing.Size(304, 12);
            this.DeviceLabel.TabIndex = 2;
            // 
            // HistoryButton
            // 
            this.HistoryButton.Location = new System.Drawing.Point(185, 96);
            this.HistoryButton.Name = "HistoryButton";
            this.HistoryButton.Size = new System.Drawing.Size(122, 41);
            this.HistoryButton.TabIndex = 3;
            this.HistoryButton.Text = "改版履歴(&H)...";
            this.HistoryButton.UseVisualStyleBackColor = true;
            this.HistoryButton.Click += new System.EventHandler(this.HistoryButton_Click);
            // 
            // MainForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(345, 160);
            this.Controls.Add(this.HistoryButton);
            this.Controls.Add(this.DeviceLabel);
            this.Controls.Add(this.GuideLabel);
            this.Controls.Add(this.RefreshButton);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.Name = "MainForm";
            this.Text = "USB Disk Refresh";
            this.Load += new System.EventHandler(this.MainForm_Load);
            this.ResumeLayout(false);

    }

    #endregion

    private System.Windows.Forms.Button RefreshButton;
    private System.Windows.Forms.Label GuideLabel;
    private System.Windows.Forms.Timer RefreshTimer;
    private System.Windows.Forms.Label DeviceLabel;
    private System.Windows.Forms.Button HistoryButton;
  }
}
