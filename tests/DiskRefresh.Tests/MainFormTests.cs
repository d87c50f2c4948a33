/*
 * Tests MainForm and SetupDi against a device list file with one line per device: a state, a tab,
 * then the friendly name. Each test gets its own temp file, created by the field initializer and
 * deleted in Dispose. Its path goes through the SETUPAPI_DEVICES environment variable. That
 * variable is shared by the whole process, so the assembly attribute turns off parallel test runs.
 * Form tests edit the file while the form is open and then read its labels and button. SetupDi
 * tests call the static methods directly and compare the file contents.
 */
using System;
using System.IO;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DiskRefresh.Tests
{
  /// <summary>
  /// USBディスクの監視とリフレッシュのテストです。SetupAPIの代役が読むデバイス一覧をテストごとに作ります。
  /// </summary>
  public class MainFormTests : IDisposable
  {
    /// <summary>
    /// このテストのデバイス一覧ファイルです。
    /// </summary>
    private readonly string devices = Path.GetTempFileName();

    /// <summary>
    /// デバイス一覧ファイルをSetupAPIの代役に渡します。
    /// </summary>
    public MainFormTests()
    {
      // xUnit builds a new instance for each test, so every test points the variable at its own
      // file before anything reads it.
      Environment.SetEnvironmentVariable("SETUPAPI_DEVICES", devices);
    }

    /// <summary>
    /// デバイス一覧ファイルを削除します。
    /// </summary>
    public void Dispose()
    {
      File.Delete(devices);
    }

    /// <summary>
    /// タイマが動くようにメッセージを処理しながら、条件が成り立つまで最大5秒待ちます。
    /// </summary>
    /// <param name="done">待つ条件です。</param>
    /// <returns>条件が成り立ったときTrueを返します。</returns>
    private static bool waitFor(Func<bool> done)
    {
      // At most 100 rounds of 50 ms sleep gives about 5000 ms, plus the time spent in DoEvents.
      for (int count = 0; count < 100 && !done(); count++)
      {
        // Pumps messages so the form's timer ticks can run on this thread.
        Application.DoEvents();
        System.Threading.Thread.Sleep(50);
      }
      // Checks once more so that a condition met during the last sleep still counts.
      return done();
    }

    /// <summary>
    /// USBディスクが無いときは「なし」と表示し、後から接続されたディスクを次のタイマで表示することを確かめます。
    /// </summary>
    [Fact]
    public void WatchShowsUsbDiskAddedAfterLoad()
    {
      // Only a non-USB name is listed, so the search finds nothing at load.
      File.WriteAllText(devices, "enabled\tSample SSD 256GB\n");
      using (MainForm form = new MainForm())
      {
        form.Show();
        Assert.Equal("検出されたデバイス：なし", form.Controls["DeviceLabel"].Text);
        Assert.False(form.Controls["RefreshButton"].Enabled);

        // Added after load, so only a later timer tick can pick it up, which is why the test
        // waits.
        File.AppendAllText(devices, "enabled\tGeneric Flash Disk USB Device\n");
        Assert.True(waitFor(() => form.Controls["RefreshButton"].Enabled));
        Assert.Equal("検出されたデバイス：Generic Flash Disk USB Device", form.Controls["DeviceLabel"].Text);
      }
    }

    /// <summary>
    /// リフレッシュでUSBディスクが有効に戻り、成功が表示されることを確かめます。
    /// </summary>
    [Fact]
    public void RefreshEnablesTheUsbDisk()
    {
      File.WriteAllText(devices, "disabled\tGeneric Flash Disk USB Device\n");
      using (MainForm form = new MainForm())
      {
        form.Show();
        Assert.Equal("検出されたデバイス：Generic Flash Disk USB Device", form.Controls["DeviceLabel"].Text);
        ((Button)form.Controls["RefreshButton"]).PerformClick();
        Assert.StartsWith("USBディスクをリフレッシュしました", form.Controls["GuideLabel"].Text);
        // Comparing the whole file checks that only the state changed and no line was added.
        Assert.Equal("enabled\tGeneric Flash Disk USB Device\n", File.ReadAllText(devices));
      }
    }

    /// <summary>
    /// ディスクが外れた後のリフレッシュが「見つかりません」を表示することを確かめます。
    /// </summary>
    [Fact]
    public void RefreshAfterTheDiskLeftSaysNotFound()
    {
      File.WriteAllText(devices, "enabled\tGeneric Flash Disk USB Device\n");
      using (MainForm form = new MainForm())
      {
        form.Show();
        // The form still holds the name from load, but the click finds an empty list and clears
        // the label.
        File.WriteAllText(devices, "");
        ((Button)form.Controls["RefreshButton"]).PerformClick();
        Assert.StartsWith("USBディスクが見つかりません", form.Controls["GuideLabel"].Text);
        Assert.Equal("", form.Controls["DeviceLabel"].Text);
      }
    }

    /// <summary>
    /// 最初に一致したデバイスの名前を返し、見つからない検索の後は名前を消すことを確かめます。
    /// </summary>
    [Fact]
    public void SearchTakesTheFirstMatchAndForgetsItWhenNothingMatches()
    {
      File.WriteAllText(devices, "enabled\tSample SSD 256GB\nenabled\tFirst USB Disk\nenabled\tSecond USB Disk\n");
      // Both USB lines match " USB ", and the first one in file order wins.
      Assert.True(SetupDi.isDevicePresent(" USB "));
      Assert.Equal("First USB Disk", SetupDi.getPresentFriendlyName());
      // A failed search also resets the remembered name to null.
      Assert.False(SetupDi.isDevicePresent(" SCSI "));
      Assert.Null(SetupDi.getPresentFriendlyName());
    }

    /// <summary>
    /// 無効化は一致したディスクだけを変え、見つからないときは何も変えないことを確かめます。
    /// </summary>
    [Fact]
    public void DisableChangesOnlyTheMatchingDisk()
    {
      string list = "enabled\tSample SSD 256GB\nenabled\tGeneric Flash Disk USB Device\n";
      File.WriteAllText(devices, list);
      // A failed disable returns false and leaves the file byte for byte as it was.
      Assert.False(SetupDi.disableDevice(" SCSI "));
      Assert.Equal(list, File.ReadAllText(devices));
      Assert.True(SetupDi.disableDevice(" USB "));
      Assert.Equal("enabled\tSample SSD 256GB\ndisabled\tGeneric Flash Disk USB Device\n", File.ReadAllText(devices));
    }
  }
}
