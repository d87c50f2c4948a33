/*
 * Lists present devices of the disk drive class through setupapi.dll, finds the first whose
 * friendly name contains a given text, and can disable or enable it with a property-change class
 * install request. Every public device call goes through actionDevice, which opens a device list,
 * reads each friendly name via getPropertyName, hands a match to actionDeviceSub and destroys any
 * list it opened before returning. The matched name is kept in a static field overwritten by each
 * such call, so getPresentFriendlyName reports only the latest lookup. The class also picks the
 * single ready removable drive, and closes a window by posting a close message and polling until
 * it is gone.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;

namespace DiskRefresh
{
  /// <summary>
  /// デバイスドライバのセットアップAPIを利用するためのクラスです。
  /// </summary>
  /// <remarks>
  ///   setupapi.dllからデバイスドライバの一覧を作成させます。
  ///   見つかったデバイスがフレンドリ名を持つならそれを保存します。外部から
  ///   フレンドリ名を取得してデバイスドライバの状態を変更する、というワケです。
  ///   このクラスはドライバの状態をチェックする機能も追加しています。
  /// </remarks>
  class SetupDi
  {
    /// <summary>
    /// 存在するデバイスのみ列挙するフラグです。
    /// </summary>
    private const uint DIGCF_PRESENT = 2;

    /// <summary>
    /// 列挙するアイテムが無いときのエラーコードです。
    /// </summary>
    private const uint ERROR_NO_MORE_ITEMS = 259;

    /// <summary>
    /// フレンドリ名のプロパティ指定です。
    /// </summary>
    private const uint SPDRP_FRIENDLYNAME = 12;

    /// <summary>
    /// プロパティ変更のインストール関数です。
    /// </summary>
    private const uint DIF_PROPERTYCHANGE = 18;

    /// <summary>
    /// デバイスの有効化です。
    /// </summary>
    private const uint DICS_ENABLE = 1;

    /// <summary>
    /// デバイスの無効化です。
    /// </summary>
    private const uint DICS_DISABLE = 2;

    /// <summary>
    /// 全ハードウェアプロファイルへの変更指定です。
    /// </summary>
    private const uint DICS_FLAG_GLOBAL = 1;

    /// <summary>
    /// ウィンドウを閉じるメッセージです。
    /// </summary>
    private const uint WM_CLOSE = 16;

    /// <summary>
    /// デバイスマネージャに登録されているデバイスの一覧
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    private struct SP_DEVINFO_DATA
    {
      /// <summary>
      /// cbSize must hold the marshaled size of this struct before it is passed to the API.
      /// </summary>
      public UInt32 cbSize;
      public Guid classGuid;
      public UInt32 devInst;
      /// <summary>
      /// reserved is pointer-sized, so the marshaled size of this struct differs between 32-bit and
      /// 64-bit processes.
      /// </summary>
      public IntPtr reserved;
    }

    /// <summary>
    /// デバイスを有効／無効化したりするAPIで利用するインストール条件の内容です。
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    private struct SP_CLASSINSTALL_HEADER
    {
      /// <summary>
      /// cbSize is the size of this header alone, while the size of the whole SP_PROPCHANGE_PARAMS
      /// is passed separately to SetupDiSetClassInstallParams.
      /// </summary>
      public uint cbSize;
      public uint   InstallFunction;
    }

    /// <summary>
    /// あるデバイスを有効化／無効化する場合のパラメータ情報
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    private struct SP_PROPCHANGE_PARAMS
    {
      /// <summary>
      /// The header comes first so the struct begins with the install function that actionDeviceSub
      /// sets to DIF_PROPERTYCHANGE.
      /// </summary>
      public SP_CLASSINSTALL_HEADER   ClassInstallHeader; /*必要*/
      /// <summary>
      /// Holds DICS_ENABLE or DICS_DISABLE; actionDeviceSub sets Scope to DICS_FLAG_GLOBAL and
      /// HwProfile to 0.
      /// </summary>
      public uint     StateChange;
      public uint     Scope;
      public uint     HwProfile;
    }

    /// <summary>
    /// あるデバイスを有効化 or 無効化する
    /// </summary>
    private enum actionType
    {
      /// <summary>
      /// None makes actionDevice only search, leaving the device state unchanged.
      /// </summary>
      None,
      Enable,
      Disable,
    }

    /// <summary>
    /// デバイスドライバの状態取得結果表示用
    /// </summary>
    private static string foundFriendlyName = null;

    /// <summary>
    /// ディスクドライブのクラスIDです。
    /// </summary>
    private static Guid devClassDiskDriveGuid = new Guid("4D36E967-E325-11CE-BFC1-08002BE10318");
    
    /// <summary>
    /// 指定クラスのデバイス一覧を作成します。
    /// </summary>
    /// <param name="ClassGuid">デバイスクラスのGuidです。</param>
    /// <param name="Enumerator">列挙子の指定です。nullなら指定なしです。</param>
    /// <param name="parent">親ウィンドウのハンドルです。0にしておけば無視されます。</param>
    /// <param name="flags">取得条件のフラグです。</param>
    [DllImport("setupapi.dll", SetLastError = true, CharSet = CharSet.Unicode)]
    private static extern IntPtr SetupDiGetClassDevsW (
      [In] ref Guid ClassGuid,
      [MarshalAs (UnmanagedType.LPWStr)] string Enumerator,
      IntPtr parent,
      uint flags
      );

    /// <summary>
    /// 与えられたハンドルを破棄します。
    /// </summary>
    /// <param name="handle">破棄するハンドルです。</param>
    [DllImport("setupapi.dll", SetLastError = true, CharSet = CharSet.Unicode)]
    private static extern bool SetupDiDestroyDeviceInfoList (
      IntPtr handle
      );

    /// <summary>
    /// ハンドルからデバイスの指定位置の情報の取得します。
    /// </summary>
    /// <param name="deviceInfoSet">デバイス情報リストのハンドルです。</param>
    /// <param name="memberIndex">リスト中の指定位置です。</param>
    /// <param name="deviceInfoData">戻り値として位置情報にあるデバイス情報を返します。</param>
    [DllImport("setupapi.dll", SetLastError = true, CharSet = CharSet.Unicode)]
    private static extern bool SetupDiEnumDeviceInfo (
      IntPtr deviceInfoSet,
      UInt32 memberIndex,
      out SP_DEVINFO_DATA deviceInfoData
      );

    /// <summary>
    /// テキストの取得
    /// </summary>
    /// <param name="DeviceInfoSet">デバイス情報リストのハンドルです。</param>
    /// <param name="DeviceInfoData">デバイス情報データの指定位置です。</param>
    /// <param name="Property">アトリビュート指定。</param>
    /// <param name="PropertyRegDataType">取得データのデータ型が返ります。</param>
    /// <param name="PropertyBuffer">取得データを読み書きするバッファです。</param>
    /// <param name="PropertyBufferSize">取得バッファのバイトサイズです。</param>
    /// <param name="RequiredSize">必要なバッファサイズが返ります。</param>
    [DllImport("setupapi.dll", SetLastError = true, CharSet = CharSet.Unicode)]
    private static extern bool SetupDiGetDeviceRegistryPropertyW (
      IntPtr DeviceInfoSet,
      ref SP_DEVINFO_DATA DeviceInfoData,
      uint Property,
      out uint PropertyRegDataType,
      IntPtr PropertyBuffer,
      uint PropertyBufferSize,
      ref uint RequiredSize
    );

    /// <summary>
    /// デバイスのインストール条件に新しい設定を登録します。
    /// </summary>
    /// <param name="deviceInfoSet">デバイス情報リストのハンドルです。</param>
    /// <param name="deviceInfoData">デバイス情報データの指定位置です。</param>
    /// <param name="classInstallParams">設定するクラスインストールパラメータです。</param>
    /// <param name="ClassInstallParamsSize">クラスパラメタのサイズです。</param>
    [DllImport("setupapi.dll", SetLastError = true, CharSet = CharSet.Unicode)]
    private static extern bool SetupDiSetClassInstallParams (
      IntPtr deviceInfoSet,
      [In] ref SP_DEVINFO_DATA deviceInfoData,
      [In] ref SP_PROPCHANGE_PARAMS classInstallParams,
      uint ClassInstallParamsSize
    );

    /// <summary>
    /// 指定したデバイスを有効化 or 無効化／削除を行います。
    /// </summary>
    /// <param name="deviceInfoSet">デバイス情報リストのハンドルです。</param>
    /// <param name="deviceInfoData">デバイス情報データの指定位置です。</param>
    /// <returns>成功したときTrueを返します。</returns>
    [DllImport("setupapi.dll", SetLastError = true, CharSet = CharSet.Unicode)]
    private static extern bool SetupDiChangeState (
      IntPtr deviceInfoSet,
      [In] ref SP_DEVINFO_DATA deviceInfoData
    );

    /// <summary>
    /// 指定ウィンドウにメッセージをポストします。
    /// </summary>
    /// <param name="hWnd">送付先ウィンドウのハンドルです。</param>
    /// <param name="Msg">送付するメッセージです。</param>
    /// <param name="wParam">１番目の情報です。</param>
    /// <param name="lParam">２番目の情報です。</param>
    /// <returns>メッセージポスト結果が返ります。</returns>
    [DllImport("user32.dll", SetLastError = false, CharSet = CharSet.Unicode)]
    private static extern bool PostMessage(
      IntPtr hWnd,
      uint Msg,
      IntPtr wParam,
      IntPtr lParam
    );

    /// <summary>
    /// 見えているか否か調べます。
    /// </summary>
    /// <param name="hWnd">調べたいウィンドウハンドルです。</param>
    /// <returns>見えるときはTrueを返します。</returns>
    [DllImport("user32.dll", SetLastError = false, CharSet = CharSet.Unicode)]
    private static extern bool IsWindowVisible(
      IntPtr hWnd
    );

    /// <summary>
    /// 存在有無
    /// </summary>
    /// <param name="hWnd">調べたいウィンドウハンドルです。</param>
    /// <returns>生き残ってればTrueを返します。</returns>
    [DllImport("user32.dll", SetLastError = false, CharSet = CharSet.Unicode)]
    private static extern bool IsWindow(
      IntPtr hWnd
    );

    /// <summary>
    /// 指定された名前を含んだデバイスの存在有無をチェックします。
    /// </summary>
    /// <param name="friendlyName">デバイスマネージャでのフレンドリ名を指定します。</param>
    /// <returns>見つかったらTrueを返します。</returns>
    public static bool isDevicePresent(string friendlyName)
    {
      // True only when a device whose friendly name contains the text was found; the call also
      // refreshes the name getPresentFriendlyName returns.
      return actionDevice(friendlyName, actionType.None);
    }

    /// <summary>
    /// actionDeviceで見つかったデバイスのフレンドリ名を返します。
    /// </summary>
    /// <returns>見つかったフレンドリ名が読み出せます。</returns>
    public static string getPresentFriendlyName()
    {
      // Null when the latest actionDevice call found no match or got a zero list handle.
      return foundFriendlyName;
    }

    /// <summary>
    /// 指定されたフレンドリ名を付与したデバイスドライバを有効化します。
    /// </summary>
    /// <param name="friendlyName">デバイスマネージャで使用するフレンドリ名を指定します。</param>
    /// <returns>見つからないときとパラメータ変更でエラーが起こったときはFalseです。</returns>
    public static bool enableDevice(string friendlyName)
    {
      // Searches the list again, so the device enabled is whichever matches first at this moment.
      return actionDevice(friendlyName, actionType.Enable);
    }

    /// <summary>
    /// 指定されたフレンドリ名を付与したデバイスドライバを無効化します。
    /// </summary>
    /// <param name="friendlyName">デバイスマネージャで使用するフレンドリ名を指定します。</param>
    /// <returns>見つからないときとパラメータ変更でエラーが起こったときはFalseです。</returns>
    public static bool disableDevice(string friendlyName)
    {
      // Searches the list again, so the device disabled is whichever matches first at this moment.
      return actionDevice(friendlyName, actionType.Disable);
    }
    
    /// <summary>
    /// 指定された名前を含んだデバイスドライバを有効にしたり無効にしたりします。
    /// </summary>
    /// <param name="friendlyName">デバイスマネージャに登録されているフレンドリ名を指定します。
    /// 部分一致すればデバイスを見つけた扱いになります。</param>
    /// <param name="type">検索したデバイスをEnable：有効化、Disable：無効化、None：検索のみ</param>
    /// <returns>action有：動作結果。action無：見つからないときはFalseです。</returns>
    private static bool actionDevice(string friendlyName, actionType type)
    {
      // retVal carries the result through every step; each later step runs only while it is still
      // true.
      bool retVal = true;
      // Cleared first so a failed search cannot leave the previous call's name behind.
      foundFriendlyName = null;

      IntPtr infoHandle = System.IntPtr.Zero;
      SP_DEVINFO_DATA devInfoData = new SP_DEVINFO_DATA();
      devInfoData.cbSize = (uint)Marshal.SizeOf(devInfoData);

      // 存在するディスクドライブの一覧を取得
      infoHandle = SetupDiGetClassDevsW (
        ref devClassDiskDriveGuid,
        null,
        System.IntPtr.Zero,
        DIGCF_PRESENT
        );
      // A zero handle counts as failure: the search and state change are skipped and there is
      // nothing to destroy.
      if (infoHandle == System.IntPtr.Zero)
      {
        retVal = false;
      }

      // デバイスのリスト取得
      if (retVal)
      {
        UInt32 memberIndex = 0;
        for (; ; )
        {
          // Enumeration runs index 0, 1, 2 and so on until ERROR_NO_MORE_ITEMS, which leaves
          // retVal false, so a search with no match returns false and no state change is tried. On
          // a match the loop breaks with retVal true from the last enumeration and devInfoData
          // holding that device.
          retVal = SetupDiEnumDeviceInfo (infoHandle, memberIndex, out devInfoData);
          // 動作成功しない＆アイテムなしで抜ける。アイテムがあるときは処理を行う。
          if (!retVal && Marshal.GetLastWin32Error () == ERROR_NO_MORE_ITEMS)
            break;

          // getPropertyName returns null when the name cannot be read, and such devices are passed
          // over.
          string propName = getPropertyName (
            infoHandle,
            devInfoData,
            SPDRP_FRIENDLYNAME
            );

          // Contains is a case-sensitive substring test, so with " USB " the spaces on both sides
          // must appear in the name; the first match ends the search.
          if (propName != null && propName.Contains (friendlyName))
          {
            foundFriendlyName = propName;
            break;
          }

          memberIndex++;
        }
      }

      // Reached with retVal true only after a match, because an unmatched search ends false.
      if (retVal && type != actionType.None)
      {
        retVal = actionDeviceSub (infoHandle, devInfoData, type);
      }

      // デバイス情報のリストハンドル削除
      if (infoHandle != System.IntPtr.Zero)
      {
        // The list is destroyed only after any state change, since devInfoData belongs to this
        // list and actionDeviceSub needs both.
        SetupDiDestroyDeviceInfoList (infoHandle);
        infoHandle = System.IntPtr.Zero;
      }

      return retVal;
    }

    /// <summary>
    /// 見つかったデバイスの状態を操作
    /// </summary>
    /// <param name="info">情報</param>
    /// <param name="devdata">状態</param>
    /// <param name="type">操作</param>
    /// <returns>更新結果</returns>
    private static bool actionDeviceSub (IntPtr info, SP_DEVINFO_DATA devdata, actionType type)
    {
      bool retVal = true;

      // installパラメータの設定
      SP_CLASSINSTALL_HEADER ch = new SP_CLASSINSTALL_HEADER();
      ch.cbSize = (uint)Marshal.SizeOf(ch);
      ch.InstallFunction = DIF_PROPERTYCHANGE;

      SP_PROPCHANGE_PARAMS pc = new SP_PROPCHANGE_PARAMS();
      pc.ClassInstallHeader = ch;

      // None leaves StateChange at 0; actionDevice never passes None here.
      switch (type)
      {
        case actionType.Enable:
          pc.StateChange = DICS_ENABLE;
          break;
        case actionType.Disable:
          pc.StateChange = DICS_DISABLE;
          break;
        default:
          break;
      }
      // DICS_FLAG_GLOBAL applies the change to all hardware profiles, with HwProfile left at 0.
      pc.Scope = DICS_FLAG_GLOBAL;
      pc.HwProfile = 0;

      // The parameters are first attached to the device and SetupDiChangeState then applies them;
      // the state change is tried only if this call succeeds.
      retVal = SetupDiSetClassInstallParams (info, ref devdata, ref pc,
        (uint)Marshal.SizeOf(pc));
      if (retVal)
      {
        retVal = SetupDiChangeState (info, ref devdata);
      }

      return retVal;
    }

    /// <summary>
    /// フレンドリ名読み取り
    /// </summary>
    /// <param name="info">デバイス情報リストのハンドルです。</param>
    /// <param name="devdata">デバイス情報データです。</param>
    /// <param name="property">読み取るプロパティです。</param>
    /// <returns>読み取った文字列です。失敗したときはnullです。</returns>
    private static string getPropertyName(IntPtr info, SP_DEVINFO_DATA devdata, uint property) 
    {
      IntPtr pProperty;
      UInt32 regDataType = 0;
      UInt32 nRequiredSize = 0;
      // 512 bytes hold 256 UTF-16 code units, terminating null included.
      const UInt32 sizeOfLPWSTR = 512;          // 取得バッファのバイト数
      string propname = null;

      pProperty = Marshal.AllocHGlobal ((int)sizeOfLPWSTR);
      if (pProperty != System.IntPtr.Zero)
      {
        // nRequiredSize receives the byte length of the value, used below as the copy length.
        bool retVal = SetupDiGetDeviceRegistryPropertyW (info, ref devdata,
          property, out regDataType, pProperty, sizeOfLPWSTR, ref nRequiredSize);
        if (retVal)
        {
          // must use 16 bit type because is unicode.
          byte[] stringData = new byte[nRequiredSize];
          Marshal.Copy (pProperty, stringData, 0, (int)nRequiredSize);
          // Example: a name of four characters plus its null is 10 bytes, decoding to five UTF-16
          // characters whose trailing null the Replace removes.
          propname = Encoding.Unicode.GetString (stringData);
          // 最後の無効値（バイト0）を削除
          propname = propname.Replace ("\0", "");
        }
        // Freed on success and failure alike; on success the text has already been copied out.
        Marshal.FreeHGlobal (pProperty);
        pProperty = System.IntPtr.Zero;
      }
      return propname;
    }

    /// <summary>
    /// 準備完了のリムーバブルドライブのドライブ名を取得します。
    /// </summary>
    /// <returns>該当ドライブが1本だけのときそのドライブ名、それ以外はnullを返します。</returns>
    public static string getRemovableDriveName()
    {
      string tmpStorageDrive = null;
      int storageCnt = 0;     // 検索ドライブ本数

      // GetDrives also returns drives that are not ready, which the IsReady test below filters
      // out.
      System.IO.DriveInfo[] drives = System.IO.DriveInfo.GetDrives();
      string name;
      foreach (System.IO.DriveInfo drive in drives)
      {
        // Names look like "E:\"; any name containing A or B is skipped, so "A:\" and "B:\" never
        // count.
        name = drive.Name;
        // AまたはBを含むドライブを除き、準備完了のリムーバブルドライブを
        // リフレッシュ先のドライブとして採用する
        if (!name.Contains("A") && !name.Contains("B") && drive.IsReady && drive.DriveType == System.IO.DriveType.Removable)
        {
          tmpStorageDrive = name;
          storageCnt++;
        }
      }

      // Example: one ready removable drive E:\ gives "E:\"; two, such as E:\ and F:\, give null,
      // and so does none.
      if (storageCnt == 1)
      {
        return tmpStorageDrive;
      }
      else
      {
        return null;
      }
    }

    /// <summary>
    /// 指定ウィンドウを閉じます。
    /// </summary>
    /// <param name="hWnd">ウィンドウハンドルです。</param>
    public static void closeWindowFromHandle(int hWnd)
    {
      // Windowに閉じるメッセージを投函
      PostMessage((IntPtr)hWnd, WM_CLOSE, IntPtr.Zero, IntPtr.Zero);

      // 最大1秒、ウィンドウが閉じるのを待つ
      for (UInt32 count = 0; count < 100; count++)
      {
        // PostMessage does not wait, so this polls up to 100 times with 10 ms sleeps, about one
        // second; it stops early once the handle is neither visible nor a window, and the method
        // returns either way.
        if (!IsWindowVisible((IntPtr)hWnd) && !IsWindow((IntPtr)hWnd))
        {
          break;
        }
        System.Threading.Thread.Sleep(10);
      }
    }
  }
}
