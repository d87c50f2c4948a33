/*
 * Declares a late-bound COM view of shell windows exposing only the three read-only properties
 * isOpenDrive uses.
 */
namespace SHDocVw
{
  /// <summary>
  /// As an IDispatch interface, calls go through the dispatch IDs given below, so member order here
  /// does not matter.
  /// </summary>
  [System.Runtime.InteropServices.ComImport]
  [System.Runtime.InteropServices.Guid("D30C1661-CDAF-11D0-8A3E-00C04FC9E26E")]
  [System.Runtime.InteropServices.InterfaceType(System.Runtime.InteropServices.ComInterfaceType.InterfaceIsIDispatch)]
  public interface IWebBrowser2
  {
    string LocationURL { [System.Runtime.InteropServices.DispId(211)] [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)] get; }
    int HWND { [System.Runtime.InteropServices.DispId(-515)] get; }
    string FullName {[System.Runtime.InteropServices.DispId(400)][return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)]get;}
  }

}
