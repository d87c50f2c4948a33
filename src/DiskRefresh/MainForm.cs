/*
 * Drives a one-window tool that switches a USB disk drive off and on again through SetupDi, then
 * opens the drive that comes back in Explorer. A click checks for the device, closes Explorer
 * windows showing the single ready removable drive, takes a drive-list snapshot, disables the
 * device, takes a second snapshot and re-enables it. The two snapshots are state shared with the
 * timer: while both are set, each tick compares the live drive list against them and, once the
 * drive count matches the first snapshot again, opens the returned drive and closes the form.
 * Between refreshes the tick re-polls the device and rewrites the labels once the result message
 * has stayed long enough.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Diagnostics;

namespace DiskRefresh
{
  /// <summary>
  /// メインフォームです
  /// </summary>
  public partial class MainForm : Form
  {
    /// <summary>
    /// USBディスクのフレンドリ名（の一部）です
    /// </summary>
    private const string usbDiskFriendlyName = " USB ";

    /// <summary>
    /// エクスプローラーのファイル名です。
    /// </summary>
    private const string explorerexe = "EXPLORER.EXE";

    /// <summary>
    /// ロケーション部の先頭文字です。
    /// </summary>
    private const string fileURI = "file:///";

    /// <summary>
    /// リフレッシュ結果の表示を続ける時間（ミリ秒）です。
    /// </summary>
    private const int refreshResultTimer = 2500;

    /// <summary>
    /// リフレッシュ結果を表示するカウンター（ミリ秒）です。
    /// </summary>
    private int refreshResultCounter;

    /// <summary>
    /// リフレッシュ前の有効なドライブ一覧です。
    /// </summary>
    private string[] enabledLogicalDrives;

    /// <summary>
    /// リフレッシュ後の無効ドライブ一覧です。
    /// </summary>
    private string[] disabledLogicalDrives;

    /// <summary>
    /// コンストラクタです
    /// </summary>
    public MainForm()
    {
      InitializeComponent();
    }

    /// <summary>
    /// フォームロード直後の処理です。
    /// </summary>
    /// <param name="sender">ロード直後のフォームです。</param>
    /// <param name="e">イベント情報を格納しています。</param>
    private void MainForm_Load(object sender, EventArgs e)
    {
      // Checking once before starting the timer fills the labels and sets the Refresh button state
      // at once instead of waiting for the first tick.
      isDiskConnected();
      // No Interval is set in the designer, so the Windows Forms timer ticks at its default 100 ms
      // and the 2500 ms result display lasts about 25 ticks.
      RefreshTimer.Enabled = true;
    }

    /// <summary>
    /// タイマ起動時の処理です。
    /// </summary>
    /// <param name="sender">なにかのオブジェクトです。</param>
    /// <param name="e">イベント情報を格納しています。</param>
    private void RefreshTimer_Tick(object sender, EventArgs e)
    {
      // 実行したフラグが立っているときは、リフレッシュの後始末が終わってない
      if (enabledLogicalDrives != null && disabledLogicalDrives != null)
      {
        // Both snapshots are set only after a click gets past the disable step; openDrive clears
        // them once it finds the returned drive, so this polling stops after one success.
        openDrive();
      }

      // リフレッシュ結果の表示
      if (refreshResultCounter > 0)
        refreshResultCounter -= RefreshTimer.Interval;

      // Example: a click sets the counter to 2500; each 100 ms tick subtracts 100, so after 25
      // ticks it reaches 0 and the labels go back to live device status, which also re-enables the
      // Refresh button if the disk is present.
      if (refreshResultCounter <= 0)
        isDiskConnected();
    }

    /// <summary>
    /// リフレッシュ実行時の処理です
    /// </summary>
    /// <param name="sender">Buttonそのものです。</param>
    /// <param name="e">イベント情報を格納しています。</param>
    private void RefreshButton_Click(object sender, EventArgs e)
    {
      // リフレッシュ結果の表示を開始
      refreshResultCounter = refreshResultTimer;
      // リフレッシュボタンの不活性化
      RefreshButton.Enabled = false;
      this.Cursor = Cursors.WaitCursor;
      GuideLabel.Text = "USBディスクの存在をチェックしています…";
      // The SetupDi calls below block the UI thread, so pending messages are processed here to
      // paint the new text and wait cursor first.
      Application.DoEvents();

      // Disc状態チェック
      bool foundUsbDisc = SetupDi.isDevicePresent(usbDiskFriendlyName);
      // The Refresh button stays disabled on this path; the timer enables it again once the result
      // counter runs out and the disk is found.
      if (!foundUsbDisc)
      {
        this.Cursor = Cursors.Default;
        GuideLabel.Text = "USBディスクが見つかりません\nデバイスの接続を確認してから、再トライしてください";
        DeviceLabel.Text = "";
        return;
      }

      // リフレッシュ実行前にリムーバブルデバイスの存在確認をしておく
      closeRemovableDrive();
      // Taken after the Explorer windows are closed and while the device is still on; openDrive
      // later waits for this same drive count to come back.
      enabledLogicalDrives = getLogicalDrives();

      GuideLabel.Text = "USBディスクをリフレッシュしています\nしばらくお待ちください…";
      Application.DoEvents();

      // 無効化実行
      foundUsbDisc = SetupDi.disableDevice(usbDiskFriendlyName);
      // Returning here skips the second snapshot below, so this click gives the timer nothing new
      // to compare against.
      if (!foundUsbDisc)
      {
        this.Cursor = Cursors.Default;
        GuideLabel.Text = "USBディスクを無効にできません\n開いているファイルをすべて閉じて、再トライしてください";
        return;
      }
      // Snapshot with the device off; openDrive treats any drive in this list as one that never
      // went away, and uses its count to tell that the device is still off.
      disabledLogicalDrives = getLogicalDrives();

      GuideLabel.Text = "USBディスクを有効化しています\nしばらくお待ちください";
      Application.DoEvents();

      // 有効化実行
      foundUsbDisc = SetupDi.enableDevice(usbDiskFriendlyName);
      // Both snapshots are already set here, so even when enabling reports failure the timer keeps
      // checking for the drive to return.
      if (!foundUsbDisc)
      {
        this.Cursor = Cursors.Default;
        GuideLabel.Text = "USBディスクを有効にできません\nツールを再起動して、再トライしてください";
        return;
      }

      this.Cursor = Cursors.Default;
      // Nothing is opened here; the timer's openDrive does that once the drive appears again.
      GuideLabel.Text = "USBディスクをリフレッシュしました\nエクスプローラが開くまで、しばらくお待ちください";
    }

    /// <summary>
    /// USBディスクの存在をチェックしてラベルを書き換えます。
    /// </summary>
    private void isDiskConnected()
    {
      bool foundUsbDisc;
      foundUsbDisc = SetupDi.isDevicePresent(usbDiskFriendlyName);
      if (foundUsbDisc)
      {
        GuideLabel.Text = "スキャン後に”リフレッシュ”ボタンを押してください";
        // Reads the name stored by the isDevicePresent call just above, so this call must come
        // after it.
        DeviceLabel.Text = "検出されたデバイス：" + SetupDi.getPresentFriendlyName();
        RefreshButton.Enabled = true;
      }
      else
      {
        GuideLabel.Text = "USBディスクが接続されていません。接続を待っています…";
        DeviceLabel.Text = "検出されたデバイス：なし";
        RefreshButton.Enabled = false;
      }
    }

    /// <summary>
    /// メディアのアクセス権所有中のExplorerを閉じておきます。
    /// 閉じ忘れると、再スキャンしてもドライブが見つかりません。
    /// </summary>
    private void closeRemovableDrive()
    {
      int hWnd;

      // Null unless exactly one ready removable drive exists, and then nothing is closed.
      string storageDrive = SetupDi.getRemovableDriveName();
      if (storageDrive == null)
        return;
      // Each pass asks the shell again and closes one Explorer window showing the drive, so
      // several such windows are closed one by one, each waited on for about one second at most.
      while (isOpenDrive(storageDrive, out hWnd))
        SetupDi.closeWindowFromHandle(hWnd);
    }

    /// <summary>
    /// デバイスOFF中に新しく見つかったドライブを開いてからフォームを閉じます。
    /// </summary>
    private void openDrive()
    {
      int hWnd;

      // ドライブを取得して、タイミングが悪いときはスルー
      string[] tmpLogicalDrives = getLogicalDrives();
      // Null means GetLogicalDrives failed on this tick; the next tick tries again.
      if (tmpLogicalDrives == null)
        return;
      // リフレッシュ前とドライブ本数が変わっているときもスルー
      // リフレッシュ中にアクセス不可になっているときおよび追加ドライブがあるとき
      if (tmpLogicalDrives.Length != enabledLogicalDrives.Length)
        return;
      // デバイスOFF中のドライブがあるとき、つまりリフレッシュ中ならスルー
      if (tmpLogicalDrives.Length == disabledLogicalDrives.Length)
        return;

      // enabledLogicalDrivesとは違うドライブの取得
      bool isDisabledLogicalDrives;
      // Example: before C:\ D:\ E:\ (3), while off C:\ D:\ (2). A tick seeing two drives returns
      // at the checks above; a tick seeing C:\ D:\ E:\ skips C:\ and D:\ because the disabled list
      // has them, and picks E:\. A different new letter also works as long as the count is back to
      // 3.
      foreach (string logicalDrive in tmpLogicalDrives)
      {
        // リフレッシュ中のドライブが更新のタイミング悪くとれたならスルー
        isDisabledLogicalDrives = false;
        foreach (string disabledDrive in disabledLogicalDrives)
        {
          if (logicalDrive.Equals(disabledDrive))
          {
            // リフレッシュ中のドライブ文字
            isDisabledLogicalDrives = true;
            break;
          }
        }
        if (isDisabledLogicalDrives)
          continue;       // リフレッシュ中のドライブはスルー

        // Snapshots are cleared and the timer stopped first so no later tick repeats this;
        // Explorer is started only when no Explorer window already shows the drive.
        enabledLogicalDrives = null;
        disabledLogicalDrives = null;
        RefreshTimer.Enabled = false;

        // リフレッシュ後のドライブがすでに開かれているか否かチェックして開かれていないとき開く
        if (!isOpenDrive(logicalDrive, out hWnd))
          Process.Start(logicalDrive);
        // Closing the main form ends Application.Run in Program, so the tool exits after a
        // successful refresh.
        Close();
        break;
      }
    }

    /// <summary>
    /// 有効で使用可能なドライブを列挙します。
    /// </summary>
    /// <returns>
    /// 戻り値として有効なドライブ文字列の配列を返します。
    /// エラー時はnullを返します。
    /// </returns>
    private string[] getLogicalDrives()
    {
      // ドライブの取得
      try
      {
        // Returns root names such as "C:\"; the two caught exceptions become null so callers skip
        // this read.
        return System.IO.Directory.GetLogicalDrives();
      }
      catch (System.IO.IOException) // Win32のエラー
      {
        return null;
      }
      catch (System.Security.SecurityException) // セキュリティで拒否されている
      {
        return null;
      }
    }

    /// <summary>
    /// 指定ドライブをExplorerが開いているか否か調べます。
    /// </summary>
    /// <param name="drive">ドライブ文字（C:\のような）です。</param>
    /// <param name="hWnd">開かれていたときのWindowハンドルです。</param>
    /// <returns>ドライブが開かれていたときtrueを返します。</returns>
    private bool isOpenDrive(string drive, out int hWnd)
    {
      // ドライブ文字をファイルURIスキーマに変換または変形
      string fileUri = drive.Replace("\\", "/");
      string checkString = fileURI + fileUri;
      // シェルのウィンドウ列挙のための型取得操作
      Type shell = Type.GetTypeFromProgID("Shell.Application");
      // A new Shell.Application object is created late-bound on every call; Windows() lists the
      // open shell windows.
      dynamic objShell = Activator.CreateInstance(shell);
      dynamic windows = objShell.Windows();

      // 取得した情報からエクスプローラが開いているドライブを探す
      foreach (SHDocVw.IWebBrowser2 window in windows)
      {
        // Only windows whose host executable name, upper-cased, is EXPLORER.EXE count; the first
        // match wins.
        if (Path.GetFileName(window.FullName).ToUpper() == explorerexe &&
            checkString.Equals(window.LocationURL))
        {
          hWnd = window.HWND;
          return true;
        }
      }
      // An out parameter must be assigned on every path, so 0 marks no match.
      hWnd = 0;
      return false;
    }

    /// <summary>
    /// 改版履歴
    /// </summary>
    /// <param name="sender">なにかのオブジェクトです。</param>
    /// <param name="e">イベント情報が格納されています。</param>
    private void HistoryButton_Click(object sender, EventArgs e)
    {
      HistoryForm hForm = new HistoryForm();
      // ShowDialog blocks until the history form closes, and a modally shown form is not disposed
      // on close, hence the Dispose after it.
      hForm.ShowDialog();
      hForm.Dispose();
    }

  }
}
