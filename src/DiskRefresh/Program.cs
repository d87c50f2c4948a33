/*
 * Starts the Windows Forms message loop on a single-threaded apartment thread with MainForm as the
 * main window.
 */
using System;
using System.Windows.Forms;

namespace DiskRefresh
{
  static class Program
  {
    /// <summary>
    /// アプリケーションのメイン エントリ ポイントです。
    /// </summary>
    [STAThread]
    static void Main()
    {
      Application.EnableVisualStyles();
      Application.SetCompatibleTextRenderingDefault(false);
      Application.Run(new MainForm());
    }
  }
}
