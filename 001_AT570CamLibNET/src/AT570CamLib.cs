/*
 * Wraps the native At570CamLib.dll camera library through P/Invoke for a Windows CE app. The
 * constructor creates a hidden message window, and OpenEx passes that window's handle and
 * WM_AT570_STATUS to the native library. When that message arrives, the window's WndProc raises
 * OnCameraStatus with the message's WParam. The other members call one native function each.
 * Setters cast enum or int values to uint, and getters cast the uint the native call writes back.
 * String results are read into a preallocated MAX_PATH buffer and cut at the first null character.
 */
using System;
using System.Runtime.InteropServices;

namespace AT570CamLib_NET
{
	public class AT570CamLib
	{
		internal const int	MAX_PATH			= 260; 
        internal const int   WM_USER             = 1024;
        /// <summary>
        /// 1024 + 100 = 1124, a number in the WM_USER range for private messages; OpenEx gives it
        /// to the native library and WndProc matches on it.
        /// </summary>
        internal const int   WM_AT570_STATUS     = (WM_USER + 100);

		/// <summary>
		/// Codes run consecutively from 33024 to 33036; GetLastError casts the native value
		/// directly, so any other code becomes an unnamed enum value rather than an exception.
		/// </summary>
		public enum ERROR
		{
			ERROR_UNKNOWN				=	33024,
			ERROR_ALREADY_ALLOCATED	    =	33025,
			ERROR_ALREADY_LOADED		=	33026,
			ERROR_ALREADY_UNLOADED	    =	33027,
			ERROR_START_PREVIEW		    =	33028,
			ERROR_STOP_PREVIEW		    =	33029,
			ERROR_ALLOCATE_FAILED	    =	33030,
			ERROR_NOT_LOADED			=	33031,
			ERROR_NOT_ALLOCATED		    =	33032,
			ERROR_BUFFER_SIZE			=	33033,
			ERROR_CAPTURE				=	33034,
			ERROR_INVALID_PARAMETER	    =	33035,
			ERROR_INITIAL_FAILED		=	33036,
		};

		public enum ViewingEffect
		{
				VIEW_NORMAL		= 0,
				VIEW_SEPIA		,
				VIEW_BLACKWHITE ,
				VIEW_NEGATIVE   ,
				VIEW_UVRED      ,
				VIEW_UVBLUE     ,
				VIEW_UVGREEN	,
		};

		/// <summary>
		/// Members hold degree values rather than indexes, so SetRotation sends ROTATE_90 as the
		/// number 90.
		/// </summary>
		public enum Rotation
		{
				ROTATE_0		= 0,
				ROTATE_90		= 90,
				ROTATE_180		= 180,
				ROTATE_270	  	= 270,
		};

		/// <summary>
		/// Implicit values 0, 1 and 2 are sent to the native library as they stand.
		/// </summary>
		public enum CaptureResolution
		{
				MODE_320X240	 = 0,
				MODE_640X480	 ,
				MODE_1280X1024	 ,
		};

		/// <summary>
		/// Implicit values 0, 1 and 2; GetStatus casts the native return value straight into this
		/// type.
		/// </summary>
		public enum CameraStatus
		{
			CAMERA_OFF,     
			CAMERA_LOADED,  
			PREVIEW_MODE,   
		};

		/// <summary>
		/// EventCode is the status message's WParam, converted to int and passed on unchanged.
		/// </summary>
		public delegate void OnCameraStatusEventHandler(int EventCode);
		public event OnCameraStatusEventHandler OnCameraStatus;
		/// <summary>
		/// Its Hwnd is the target that OpenEx registers for status messages.
		/// </summary>
		internal CAMMsgWnd cammsgwnd; //messagewindow instance
		
//=============================================================================================
		[DllImport("At570CamLib.dll",SetLastError=true)] 
		internal static extern bool AT570_CAM_Open(IntPtr hWndMain, UInt32 MessageID);

		[DllImport("At570CamLib.dll",SetLastError=true)] 
		internal static extern bool AT570_CAM_OpenEx(IntPtr hWndMain, UInt32 MessageID, IntPtr hWndView);

		[DllImport("At570CamLib.dll",SetLastError=true)] 
		internal static extern bool AT570_CAM_Close();

		[DllImport("At570CamLib.dll",SetLastError=true)] 
		internal static extern Int32 AT570_CAM_GetLastError();

		[DllImport("At570CamLib.dll",SetLastError=true)]
		internal static extern bool AT570_CAM_GetVersion(string Version, UInt32 BuffSize);

		[DllImport("At570CamLib.dll",SetLastError=true)] 
		internal static extern UInt32 AT570_CAM_GetStatus();

		[DllImport("At570CamLib.dll",SetLastError=true)] 
		internal static extern bool AT570_CAM_PreviewStart();
		[DllImport("At570CamLib.dll",SetLastError=true)] 
		internal static extern bool AT570_CAM_PreviewStop();
		[DllImport("At570CamLib.dll",SetLastError=true)] 
		internal static extern bool AT570_CAM_Capture();

		[DllImport("At570CamLib.dll",SetLastError=true)] 
		internal static extern bool AT570_CAM_GetCaptureName(string FileName, ref UInt32 BuffSize);
		
		[DllImport("At570CamLib.dll",SetLastError=true)] 
		internal static extern bool AT570_CAM_GetResolution (ref UInt32 Resolution);
		[DllImport("At570CamLib.dll",SetLastError=true)] 
		internal static extern bool AT570_CAM_SetResolution (UInt32 Resolution);

		[DllImport("At570CamLib.dll",SetLastError=true)] 
		internal static extern bool AT570_CAM_GetViewEffect (ref UInt32 Effect);
		[DllImport("At570CamLib.dll",SetLastError=true)] 
		internal static extern bool AT570_CAM_SetViewEffect (UInt32 Effect);

		[DllImport("At570CamLib.dll",SetLastError=true)] 
		internal static extern bool AT570_CAM_GetRotation (ref UInt32 Rotation);
		[DllImport("At570CamLib.dll",SetLastError=true)] 
		internal static extern bool AT570_CAM_SetRotation (UInt32 Rotation);

		[DllImport("At570CamLib.dll",SetLastError=true)] 
		internal static extern bool AT570_CAM_GetZoom (ref UInt32 Zoom);
		[DllImport("At570CamLib.dll",SetLastError=true)] 
		internal static extern bool AT570_CAM_SetZoom (UInt32 Zoom);

		[DllImport("At570CamLib.dll",SetLastError=true)] 
		internal static extern bool AT570_CAM_GetBrightness (ref UInt32 Bright);
		[DllImport("At570CamLib.dll",SetLastError=true)] 
		internal static extern bool AT570_CAM_SetBrightness (UInt32 Bright);
//=============================================================================================
		public AT570CamLib()
		{
			// The window is created here so that its handle already exists when OpenEx passes it
			// to the native library.
			cammsgwnd = new CAMMsgWnd(this);
		}
//=============================================================================================

		internal class CAMMsgWnd : Microsoft.WindowsCE.Forms.MessageWindow
		{
			private AT570CamLib _cam;
			public CAMMsgWnd(AT570CamLib cam)
			{
				_cam = cam;
			}

			protected override void WndProc(ref Microsoft.WindowsCE.Forms.Message m)
			{
				switch (m.Msg)
				{
					case WM_AT570_STATUS:
					{
						// Copying the delegate to a local first means that a handler unsubscribing
						// between the null check and the call cannot cause a null invocation.
						OnCameraStatusEventHandler handler = _cam.OnCameraStatus;
						if (handler != null)
							handler(m.WParam.ToInt32());
						break;
					}
				}

				// Every message, including a handled status message, is still passed on to the
				// base MessageWindow processing.
				base.WndProc(ref m);
			}
		}

//=============================================================================================
		public bool OpenEx(IntPtr hWndView)
		{
			// Status events reach OnCameraStatus only after this call has registered the message
			// window and message ID with the native library.
			return AT570_CAM_OpenEx(this.cammsgwnd.Hwnd, WM_AT570_STATUS, hWndView);
		}

		public bool Close()
		{
			return AT570_CAM_Close();
		}

		public ERROR	GetLastError
		{
			get 
			{
				return (ERROR)AT570_CAM_GetLastError();
			}
		}

		public string	Version
		{
			get
			{
				// A 260-character string serves as the buffer that the native call writes into,
				// and its capacity is passed as MAX_PATH.
				string strthisDllVersion=new string(new char[MAX_PATH]);
				
				AT570_CAM_GetVersion(strthisDllVersion , MAX_PATH); 
				// Keeps the text up to the first null character, so a buffer holding "abc\0\0..."
				// yields "abc".
				return strthisDllVersion.Substring(0, strthisDllVersion.IndexOf((char)(0)));
			}
		}

		public CameraStatus GetStatus
		{
			get
			{
				return (CameraStatus)AT570_CAM_GetStatus();
			}
		}

		public bool PreviewStart()
		{
			return AT570_CAM_PreviewStart();
		}

		public bool PreviewStop()
		{
			return AT570_CAM_PreviewStop();
		}

		public bool Capture()
		{
			return AT570_CAM_Capture();
		}

		public string GetCaptureName()
		{
			string strFileName=new string(new char[MAX_PATH]);
			// Size is passed by reference, but the result is trimmed at the first null character
			// rather than by the value the call leaves in Size.
			UInt32 Size = MAX_PATH;
				
			AT570_CAM_GetCaptureName(strFileName, ref Size);
			return strFileName.Substring(0, strFileName.IndexOf((char)(0)));
		}
		#region Preference

		public CaptureResolution	GetResolution 
		{
			get
			{
				// Starts at MAX_PATH; the value returned is whatever the native call leaves in the
				// variable, cast to the enum.
				uint Resolution=MAX_PATH;

				AT570_CAM_GetResolution (ref Resolution);
				return (CaptureResolution)Resolution;
			}
		}
		public bool	SetResolution(CaptureResolution Resolution)
		{
			return AT570_CAM_SetResolution((uint)Resolution);
		}
		
		public ViewingEffect	GetViewEffect 
		{
			get
			{
				uint Effect=MAX_PATH;

				AT570_CAM_GetViewEffect (ref Effect);
				return (ViewingEffect)Effect;
			}
		}
		public bool	SetViewEffect(ViewingEffect Effect)
		{
			return AT570_CAM_SetViewEffect((uint)Effect);
		}

		public Rotation GetRotation			
		{
			get
			{
				uint Rotation=MAX_PATH;

				AT570_CAM_GetRotation (ref Rotation);
				// The raw degree number is cast directly, so 180 maps to ROTATE_180.
				return (Rotation)Rotation;
			}
		}
		public bool	SetRotation(Rotation Rotate)
		{
			return AT570_CAM_SetRotation((uint)Rotate);
		}

		public int GetZoomLevel
		{
			get
			{
				uint Zoom=MAX_PATH;

				AT570_CAM_GetZoom (ref Zoom);
				return (int)Zoom;
			}
		}

		public bool SetZoomLevel(int Level)
		{
			// Accepts 0 through 10 inclusive; for example, -1 or 11 returns false without calling
			// the native library.
			if (Level < 0 || Level > 10)
				return false;
			return AT570_CAM_SetZoom((uint)Level);
		}

		public int GetBrightness	
		{
			get
			{
				uint Bright=MAX_PATH;

				AT570_CAM_GetBrightness (ref Bright);
				return (int)Bright;
			}
		}

		public bool SetBrightness(int Level)
		{
			// Accepts 0 through 8 inclusive; any value outside that range returns false before the
			// native call.
			if (Level < 0 || Level > 8)
				return false;
			return AT570_CAM_SetBrightness((uint)Level);
		}

		#endregion
	}
}
