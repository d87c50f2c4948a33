/*
 * Shows the history form without blocking, checks that its text box starts with the first release
 * entry, then clicks OK and expects the form to be disposed.
 */
using System.Windows.Forms;
using Xunit;

namespace DiskRefresh.Tests
{
  /// <summary>
  /// 改版履歴フォームのテストです。
  /// </summary>
  public class HistoryFormTests
  {
    /// <summary>
    /// 改版履歴がリソースから表示され、OKで閉じることを確かめます。
    /// </summary>
    [Fact]
    public void ShowsHistoryFromResourcesAndOkClosesIt()
    {
      HistoryForm form = new HistoryForm();
      form.Show();
      Assert.StartsWith("Ver 1.0.0", form.Controls["HistoryTextBox"].Text);
      ((Button)form.Controls["OKButton"]).PerformClick();
      // A form opened with Show is disposed when it closes, so this proves OK closed it.
      Assert.True(form.IsDisposed);
    }
  }
}
