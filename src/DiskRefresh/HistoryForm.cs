using System;
using System.Windows.Forms;

namespace DiskRefresh
{
  /// <summary>
  /// 改版履歴を表示するフォームです
  /// </summary>
  public partial class HistoryForm : Form
  {
    /// <summary>
    /// コンストラクタです
    /// </summary>
    public HistoryForm()
    {
      // The history text is loaded from the form's resources by the designer code, so nothing is
      // filled in here.
      InitializeComponent();
    }

    /// <summary>
    /// OKボタン押下時の処理です。
    /// </summary>
    /// <param name="sender">Buttonそのものです。</param>
    /// <param name="e">イベント情報を格納しています。</param>
    private void OKButton_Click(object sender, EventArgs e)
    {
      // The button also has DialogResult OK, so ShowDialog would end without this call; Close
      // keeps the click path explicit.
      Close();
    }
  }
}
