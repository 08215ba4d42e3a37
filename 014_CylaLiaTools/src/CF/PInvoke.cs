using System;
using System.Text;
using System.Runtime.InteropServices;

namespace CylaLia.Tools.CF
{
  public class PInvoke
  {
    #region Constructor
    #endregion

    #region COREDLL Code

    [DllImport("Coredll.dll", EntryPoint = "SystemParametersInfoW", CharSet = CharSet.Unicode)]
    private static extern int SystemParametersInfo4Strings (uint uiAction, uint uiParam, StringBuilder pvParam, uint fWinIni);

    [DllImport("aygshell.dll")]
    private static extern int SHRecognizeGesture (ref SHRGINFO shrg);

    [DllImport("coredll.dll")]
    public static extern int MoveWindow (IntPtr hwnd, int X, int Y, int nWidth, int nHeight, bool bRepaint);

    [DllImport("coredll.dll")]
    private static extern bool SetSystemTime (ref SYSTEMTIME time);

    [DllImport("user32.dll")]
    private static extern bool SetForegroundWindow(IntPtr hWnd);

    [DllImport("user32.dll")]
    private static extern bool ShowWindowAsync(IntPtr hWnd, int nCmdShow);
    
    [DllImport("coredll.dll")]
    public static extern IntPtr SendMessage (IntPtr hWnd, Int32 nMsg, IntPtr wParam, IntPtr lParam);
    #endregion

    #region PInvoke structs and enums

    //Struct used for the call to SHRecognizeGesture;
    private struct SHRGINFO
    {
      public int cbSize;
      public IntPtr hwndClient;
      public int ptDownx;
      public int ptDowny;
      public int dwFlags;
    }

    /// <summary>
    /// Field order and Int16 widths must match the native SYSTEMTIME layout exactly, since it is
    /// passed by reference.
    /// </summary>
    private struct SYSTEMTIME
    {
      public Int16 Year;
      public Int16 Month;
      public Int16 DayOfWeek;
      public Int16 Day;
      public Int16 Hour;
      public Int16 Minute;
      public Int16 Second;
      public Int16 Milliseconds;
    }

    /// <summary>
    /// These codes select what SystemParametersInfo returns; both are string results read through
    /// SystemParametersInfo4Strings.
    /// </summary>
    public enum SystemParametersInfoActions : uint
    {
      SPI_GETPLATFORMTYPE = 0x101,
      SPI_GETOEMINFO = 0x102,
    }

    private const int SW_RESTORE = 9;
    public const int WM_LBUTTONDOWN = 0x201;
    public const int WM_LBUTTONUP = 0x202;

    #endregion

    #region Public methods

    /// <summary>
    /// Get the OEM info using PInvoke. Uses the SystemParametersInfo
    /// API. Can return null if OEM does not provide the information or
    /// there is an error.
    /// </summary>
    public static string GetOemInfo ()
    {
      // The buffer capacity is passed as uiParam, so the API writes at most 1024 characters; a
      // longer OEM string cannot overflow it.
      StringBuilder PSOemInfo = new StringBuilder (1024);
      if (SystemParametersInfo4Strings (
        ( uint ) SystemParametersInfoActions.SPI_GETOEMINFO,
 ( uint ) PSOemInfo.Capacity, PSOemInfo , 0) == 0 )
      {
       // Despite the summary, a failed call throws rather than returning null, so callers such as
       // IsEmulator see an exception.
       throw new Exception ("Error getting OEM info.");       
      }
      return PSOemInfo.ToString();
    }

    /// <summary>
    /// Call API
    /// </summary>        
    public static int SHRecognizeGesture (IntPtr handle, int xPos, int yPos)
    {
      // cbSize must match the five 4-byte fields of SHRGINFO (5 * 4 = 20); change both together if
      // the struct changes.
      SHRGINFO rgi = new SHRGINFO ();

      // fill out struct
      rgi.cbSize = 20;
      rgi.hwndClient = handle;
      rgi.dwFlags = 3;
      rgi.ptDownx = xPos;
      rgi.ptDowny = yPos;

      return SHRecognizeGesture (ref rgi);
    }

    /// <summary>
    /// Функция установки системной даты и времени
    /// </summary>        
    public static bool SetSysemTime (DateTime sysTime)
    {
      // SetSystemTime takes UTC, so a local time is converted first; passing local time directly
      // would shift the clock by the zone offset.
      sysTime = sysTime.ToUniversalTime ();

      SYSTEMTIME st = new SYSTEMTIME ();
      st.Year = ( Int16 ) sysTime.Year;
      st.Month = ( Int16 ) sysTime.Month;
      // DayOfWeek casts cleanly because the .NET enum uses the same 0 = Sunday numbering as
      // SYSTEMTIME.
      st.DayOfWeek = ( Int16 ) sysTime.DayOfWeek;
      st.Day = ( Int16 ) sysTime.Day;
      st.Hour = ( Int16 ) sysTime.Hour;
      st.Minute = ( Int16 ) sysTime.Minute;
      st.Second = ( Int16 ) sysTime.Second;
      st.Milliseconds = ( Int16 ) sysTime.Millisecond;

      return SetSystemTime (ref st);
    }

    /// <summary>
    /// Starts the PDC program named by the app.config key pdcPath. With no key, or no program at
    /// that path, Start throws to the caller.
    /// </summary>
    public static void SwitchToPDC ()
    {
      string path = new CylaLia.Tools.Config.ConfigReader ().ReadValue (CylaLia.CF.Client.Consts.PdcPath);
      System.Diagnostics.Process.Start (new System.Diagnostics.ProcessStartInfo (path) { UseShellExecute = false });
    }
    #endregion
  }
}
