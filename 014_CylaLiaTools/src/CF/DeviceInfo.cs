/*
 * Reads the device identifier from the HAL through KernelIoControl and formats it as hexadecimal.
 * SetUniqueID separately rewrites an identifier string character by character.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace CylaLia.Tools.CF
{
  public class DeviceInfo
  {
    #region Constructor
    #endregion

    #region COREDLL Code

    [DllImport("coredll.dll")]
    static extern bool KernelIoControl ( int IoControlCode, IntPtr InputBuffer, int InputBufferSize, byte[] OutputBuffer, int OutputBufferSize, ref int BytesReturned );

    #endregion

    #region Public methods

    /// <summary>
    /// Drops hyphens and characters at odd indexes. Once the output reaches a positive multiple of
    /// five characters, the next kept character is replaced by f. For example, 0123456789AB gives
    /// 02468, then f in place of A, so the result is 02468f.
    /// </summary>
    public static String SetUniqueID ( String id )
    {
      StringBuilder sb = new StringBuilder ();
      for ( int i = 0; i < id.Length; i++ )
      {
        char c = id[i];
        if ( c.ToString () != "-" )
        {
          if ( sb.Length > 0 && sb.Length % 5 == 0 )
          {
            sb.Append ( "f" );
            continue;
          }
          else if ( i % 2 - 1 == 0 || i % 3 + 2 == 0 )
            continue;
          else if ( c == 4 || c == 6 )
          {
            if ( c % 2 == 0 )
            {
              sb.Append ( "5" );
              continue;
            }
          }

          sb.Append ( c );
        }
      }
      return sb.ToString ();
    }
    public static String GetDeviceID ()
    {
      byte[] guidBuffer = new byte[256];
      int size = guidBuffer.Length;
      int bytesReturned = 0;

      bool ok = KernelIoControl ( IOCTL_HAL_GET_DEVICEID, IntPtr.Zero, 0, guidBuffer, size, ref bytesReturned );

      if ( ok )
      {
        // The int at byte 4 locates ten bytes printed as 8-4-4-4 hex groups. The ints at bytes 12
        // and 16 give the start and count of bytes that are appended as two hex digits each.
        // Offsets past the 256-byte buffer throw.
        int start = BitConverter.ToInt32 ( guidBuffer, 4 );
        int presetIDOffset = BitConverter.ToInt32 ( guidBuffer, 12 );
        int unknown = BitConverter.ToInt32 ( guidBuffer, 16 );

        StringBuilder sb = new StringBuilder ();
        sb.Append ( String.Format ( "{0:X8}-{1:X4}-{2:X4}-{3:X4}-",
                                    BitConverter.ToInt32 ( guidBuffer, start ),
                                    BitConverter.ToInt16 ( guidBuffer, start + 4 ),
                                    BitConverter.ToInt16 ( guidBuffer, start + 6 ),
                                    BitConverter.ToInt16 ( guidBuffer, start + 8 ) ) );

        for ( int i = presetIDOffset; i < presetIDOffset + unknown; i++ )
        {
          sb.Append ( String.Format ( "{0:X2}", guidBuffer[i] ) );
        }

        return sb.ToString ();
      }

      return null;
    }

    static int FILE_DEVICE_HAL = 0x00000101;

    static int METHOD_BUFFERED = 0, FILE_ANY_ACCESS = 0;

    /// <summary>
    /// This evaluates to 0x01010054. It depends on the fields above being declared first, because
    /// static initializers run in textual order.
    /// </summary>
    static int IOCTL_HAL_GET_DEVICEID =
         ( ( FILE_DEVICE_HAL ) << 16 ) |
         ( ( FILE_ANY_ACCESS ) << 14 ) |
         ( ( 21 ) << 2 ) |
         ( METHOD_BUFFERED );

    #endregion
  }
}
