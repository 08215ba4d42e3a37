/*
 * Wraps the native AT570UHF.dll reader library for .NET code running on Windows CE. Most public
 * methods forward straight to a P/Invoke entry, casting enum codes to bytes and passing null where
 * an overload leaves out the password. Results that arrive later come as window messages to a
 * hidden UHFMsgWnd; its WndProc calls ReadMemoryData or ReadReply, which fetch the result text and
 * raise GetMemoryData or GetReply. Reader settings come back as one letter-tagged string that
 * AT570UHF_GET_ControlValue parses into CONTROL_VALUE, and channel masks convert between CH_STATE
 * and a 10-bit integer.
 */
using System;
using System.Collections;
using System.Runtime.InteropServices;
using Microsoft.WindowsCE.Forms;

namespace AT570UHF_NET
{	
	/// <summary>
	/// Each instance creates its own message window in the constructor, so the window handle and
	/// the event subscribers belong to that instance.
	/// </summary>
	public class AT570UHF_NET
	{	
		//IMPORT DLL Functions
		[DllImport("AT570UHF.dll", EntryPoint="AT570UHF_PowerON", SetLastError=true)]
		internal static extern void _AT570UHF_PowerON();
		[DllImport("AT570UHF.dll", EntryPoint="AT570UHF_PowerOFF", SetLastError=true)]
		internal static extern void _AT570UHF_PowerOFF();
		[DllImport("AT570UHF.dll", EntryPoint="AT570UHF_Open", SetLastError=true)]
		internal static extern bool _AT570UHF_Open();
		[DllImport("AT570UHF.dll", EntryPoint="AT570UHF_HWND", SetLastError=true)]
		internal static extern void _AT570UHF_HWND(IntPtr handle);
		[DllImport("AT570UHF.dll", EntryPoint="AT570UHF_IsOpen", SetLastError=true)]
		internal static extern bool _AT570UHF_IsOpen();
		[DllImport("AT570UHF.dll", EntryPoint="AT570UHF_Close", SetLastError=true)]
		internal static extern void _AT570UHF_Close();
		[DllImport("AT570UHF.dll", EntryPoint="AT570UHF_Stop", SetLastError=true)]
		internal static extern void _AT570UHF_Stop();
		[DllImport("AT570UHF.dll", EntryPoint="AT570UHF_ReadUID", SetLastError=true)]
		internal static extern void _AT570UHF_ReadUID(byte bCode);
		[DllImport("AT570UHF.dll", EntryPoint="AT570UHF_GET_RESULT", SetLastError=true)]
		internal static extern void _AT570UHF_GET_RESULT(string szResult);
		[DllImport("AT570UHF.dll", EntryPoint="AT570UHF_GET_RESULT_MESSAGE", SetLastError=true)]
		internal static extern void _AT570UHF_GET_RESULT_MESSAGE(string szResult, uint msg, IntPtr wParam, IntPtr lParam);
		[DllImport("AT570UHF.dll", EntryPoint="AT570UHF_BankSelectRead", SetLastError=true)]
		internal static extern void _AT570UHF_BankSelectRead(byte MemBank, uint start, uint length,string AccessPWD);
		[DllImport("AT570UHF.dll", EntryPoint="AT570UHF_BankSelectWrite", SetLastError=true)]
		internal static extern bool _AT570UHF_BankSelectWrite(byte MemBank, uint start, string strWriteData,string AccessPWD);
		[DllImport("AT570UHF.dll", EntryPoint="AT570UHF_ReadEPC_Continuous", SetLastError=true)]
		internal static extern void _AT570UHF_ReadEPC_Continuous();
		[DllImport("AT570UHF.dll", EntryPoint="AT570UHF_READ_USER_MEMORY", SetLastError=true)]
		internal static extern void _AT570UHF_READ_USER_MEMORY(uint start, uint length);
		[DllImport("AT570UHF.dll", EntryPoint="AT570UHF_WRITE_USER_MEMORY", SetLastError=true)]
		internal static extern void _AT570UHF_WRITE_USER_MEMORY(uint start, string szWriteData);
		[DllImport("AT570UHF.dll", EntryPoint="AT570UHF_LOCK_USER_MEMORY", SetLastError=true)]
		internal static extern void _AT570UHF_LOCK_USER_MEMORY(uint start, uint length);
		[DllImport("AT570UHF.dll", EntryPoint="AT570UHF_GET_ControlValue", SetLastError=true)]
		internal static extern void _AT570UHF_GET_ControlValue(byte ControlCode, string szCtrlValue);
		[DllImport("AT570UHF.dll", EntryPoint="AT570UHF_SET_QValue", SetLastError=true)]
		internal static extern bool _AT570UHF_SET_QValue(uint QValue);
		[DllImport("AT570UHF.dll", EntryPoint="AT570UHF_SET_ScanTime", SetLastError=true)]
		internal static extern bool _AT570UHF_SET_ScanTime(uint ScanTime);
		[DllImport("AT570UHF.dll", EntryPoint="AT570UHF_SET_PowerControl", SetLastError=true)]
		internal static extern bool _AT570UHF_SET_PowerControl(uint PowerValue);
		[DllImport("AT570UHF.dll", EntryPoint="AT570UHF_SET_BuzzerOnOff", SetLastError=true)]
		internal static extern bool _AT570UHF_SET_BuzzerOnOff(bool bCode);
		[DllImport("AT570UHF.dll", EntryPoint="AT570UHF_SET_ContinueModeONOff", SetLastError=true)]
		internal static extern bool _AT570UHF_SET_ContinueModeONOff(bool bCode);
		[DllImport("AT570UHF.dll", EntryPoint="AT570UHF_SET_Session", SetLastError=true)]
		internal static extern bool _AT570UHF_SET_Session(byte SessionValue);
		[DllImport("AT570UHF.dll", EntryPoint="AT570UHF_SET_LBT_CHState", SetLastError=true)]
		internal static extern bool _AT570UHF_SET_LBT_CHState(uint SessionValue);
		[DllImport("AT570UHF.dll", EntryPoint="AT570UHF_SET_LBT_Time", SetLastError=true)]
		internal static extern bool _AT570UHF_SET_LBT_Time(uint LBT_Time);
		[DllImport("AT570UHF.dll", EntryPoint="AT570UHF_SET_Default", SetLastError=true)]
		internal static extern bool _AT570UHF_SET_Default();
		[DllImport("AT570UHF.dll", EntryPoint="AT570UHF_SET_HoppingONOFF", SetLastError=true)]
		internal static extern bool _AT570UHF_SET_HoppingONOFF(bool bCode);
		[DllImport("AT570UHF.dll", EntryPoint="AT570UHF_SET_CHNumber", SetLastError=true)]
		internal static extern bool _AT570UHF_SET_CHNumber(uint CHNumber);
		[DllImport("AT570UHF.dll", EntryPoint="AT570UHF_SET_Hopping", SetLastError=true)]
		internal static extern bool _AT570UHF_SET_Hopping(HOPPING_CODE HoppingCode);
		[DllImport("AT570UHF.dll", EntryPoint="AT570UHF_Lock", SetLastError=true)]
		internal static extern bool _AT570UHF_Lock(bool kill_pwd, bool access_pwd, bool epc, bool tid, bool user, string AccessPassword);
		[DllImport("AT570UHF.dll", EntryPoint="AT570UHF_Lock_TagSelect", SetLastError=true)]
		internal static extern bool _AT570UHF_Lock_TagSelect(bool kill_pwd, bool access_pwd, bool epc, bool tid, bool user, string AccessPassword, string EPC);
		[DllImport("AT570UHF.dll", EntryPoint="AT570UHF_UnLock", SetLastError=true)]
		internal static extern bool _AT570UHF_UnLock(bool kill_pwd, bool access_pwd, bool epc, bool tid, bool user, string AccessPassword);
		[DllImport("AT570UHF.dll", EntryPoint="AT570UHF_UnLock_TagSelect", SetLastError=true)]
		internal static extern bool _AT570UHF_UnLock_TagSelect(bool kill_pwd, bool access_pwd, bool epc, bool tid, bool user, string AccessPassword, string EPC);
		[DllImport("AT570UHF.dll", EntryPoint="AT570UHF_TagKill", SetLastError=true)]
		internal static extern bool _AT570UHF_TagKill(string KillPassword);
		[DllImport("AT570UHF.dll", EntryPoint="AT570UHF_TagKill_TagSelect", SetLastError=true)]
		internal static extern bool _AT570UHF_TagKill_TagSelect(string KillPassword, string EPC);
		[DllImport("AT570UHF.dll", EntryPoint="AT570UHF_Permalock", SetLastError=true)]
		internal static extern bool _AT570UHF_Permalock(byte ActionField, bool Secured, string AccessPassword);
		[DllImport("AT570UHF.dll", EntryPoint="AT570UHF_Permalock_TagSelect", SetLastError=true)]
		internal static extern bool _AT570UHF_Permalock_TagSelect(byte ActionField, bool Secured, string AccessPassword, string EPC);
		[DllImport("AT570UHF.dll", EntryPoint="AT570UHF_BankSelectRead_TagSelect", SetLastError=true)]
		internal static extern void _AT570UHF_BankSelectRead_TagSelect(byte MemBank, uint start, uint length, string EPC, string AccessPWD);
		[DllImport("AT570UHF.dll", EntryPoint="AT570UHF_BankSelectWrite_TagSelect", SetLastError=true)]
		internal static extern bool _AT570UHF_BankSelectWrite_TagSelect(byte MemBank, uint start, string strWriteData, string EPC, string AccessPWD);
		[DllImport("AT570UHF.dll", EntryPoint="AT570UHF_ReadUID_TagSelect", SetLastError=true)]
		internal static extern void _AT570UHF_ReadUID_TagSelect(byte bCode, string EPC);
		[DllImport("AT570UHF.dll", EntryPoint="AT570UHF_PowerOnInit", SetLastError=true)]
		internal static extern bool _AT570UHF_PowerOnInit();
		[DllImport("AT570UHF.dll", EntryPoint="AT570UHF_GetLibVersion", SetLastError=true)]
		internal static extern void _AT570UHF_GetLibVersion(string szCtrlValue);
		[DllImport("AT570UHF.dll", EntryPoint="AT570UHF_OneTagRead_Gen1", SetLastError=true)]
		internal static extern void _AT570UHF_OneTagRead_Gen1();
		[DllImport("AT570UHF.dll", EntryPoint="AT570UHF_MultiTagRead_Gen1", SetLastError=true)]
		internal static extern void _AT570UHF_MultiTagRead_Gen1();
		[DllImport("AT570UHF.dll", EntryPoint="AT570UHF_SetEAS_Ucode_TagSelect", SetLastError=true)]
		internal static extern bool _AT570UHF_SetEAS_Ucode_TagSelect(bool Set, string AccessPWD, string EPC);
		[DllImport("AT570UHF.dll", EntryPoint="AT570UHF_EASAlarm_Ucode", SetLastError=true)]
		internal static extern bool _AT570UHF_EASAlarm_Ucode();
		[DllImport("AT570UHF.dll", EntryPoint="AT570UHF_SetReadProtect_Ucode_Tagselect", SetLastError=true)]
		internal static extern bool _AT570UHF_SetReadProtect_Ucode_Tagselect(bool Set, string AccessPWD, string EPC);
		
		// Playsound
		[DllImport("coredll.dll", EntryPoint="PlaySound")]
		static extern int PlaySound(string szSound, IntPtr hModule, int flags);
		
		// Message
		internal const int WM_USER = 0x400;
		/// <summary>
		/// 0x400 + 1610 = 2634; WndProc matches this number to route a message to ReadMemoryData.
		/// </summary>
		internal const int WM_UHF_GET_MEMORY_DATA = (WM_USER + 1610);
		/// <summary>
		/// 0x400 + 1611 = 2635, routed by WndProc to ReadReply.
		/// </summary>
		internal const int WM_UHF_GET_REPLY = (WM_USER + 1611);
		/// <summary>
		/// Created once in the constructor; its Hwnd is the handle that AT570UHF_HWND hands to the
		/// native library.
		/// </summary>
		internal UHFMsgWnd uhfmsgwnd;
		//IMPORT DLL Functions

		// Enum
		public enum UIDREAD_CODE
		{
			ISO_180006B_ONE_TAG = 0x61,
			ISO_180006B_MULTI_TAG = 0x62,
			EPC_GEN2_ONE_TAG = 0x65,
			EPC_GEN2_MULTI_TAG = 0x66,
			EPC_GEN2_ONE_TAG_SELECT = 0x6A,
			EPC_GEN2_MULTI_TAG_SELECT = 0x79,
			C_W = 0x73
			// a :ISO18000-6B Single Polling , b :ISO18000-6B Multiple Polling
			// e :EPC Class1 Generation2 Single Polling , f :EPC Class1 Generation2 Multiple Polling
		}

		/// <summary>
		/// Cast to byte and passed as the action field of the Permalock calls.
		/// </summary>
		public enum ActField
		{
			KillPWD = 1,
			AccessPWD = 2,
			EPC = 3,
			TID = 4,
			USER = 5,
		}

		/// <summary>
		/// Cast to byte before it reaches the bank read and write calls.
		/// </summary>
		public enum MEMBANK_CODE
		{
			BANK_RESERVED = 0x30,
			BANK_EPC = 0x31,
			BANK_TID = 0x32,
			BANK_USER = 0x33,
		}

		/// <summary>
		/// AT570UHF_GET_ControlValue sends CTL_ALL, so a single call returns every setting in one
		/// tagged string.
		/// </summary>
		public enum CONTROL_CODE
		{
			CTL_ALL = 0x61,
			CTL_POWER = 0x70,
			CTL_QVALUE = 0x71,
			CTL_SCANTIME = 0x74,
			CTL_VERSION = 0x76,
			CTL_CONTINUE = 0x63,
			CTL_HOPPING = 0x66,
			CTL_BUZZER = 0x62,
		}

		/// <summary>
		/// AT570UHF_GET_ControlValue maps the digit after "f" onto these members, for example "f4"
		/// to USA_FHSS; no digit maps to ANONYMOUS.
		/// </summary>
		public enum HOPPING_CODE
		{
			KOREA_FHSS	= 0x30,
			KOREA_LBT	= 0x31,
			JAPAN_LBT	= 0x32,
			EURO_LBT	= 0x33,
			USA_FHSS	= 0x34,
			CHINA_FHSS=   0x36,
			JAPAN_NO_LBT = 0x37,
			KOREA_KCCh = 0x38,
			ANONYMOUS	= 0xFF
		}
		// Structure
		public struct CH_STATE
		{
			/// <summary>
			/// CH1 to CH10 stand for bits 0 to 9 of the mask used by Parse_CH_State and
			/// AT570UHF_SET_LBT_CHState.
			/// </summary>
			public bool CH1;
			public bool CH2;
			public bool CH3;
			public bool CH4;
			public bool CH5;
			public bool CH6;
			public bool CH7;
			public bool CH8;
			public bool CH9;
			public bool CH10;
		}

		/// <summary>
		/// Filled by AT570UHF_GET_ControlValue; any field whose letter is missing from the reply
		/// keeps its default value of 0, false or null.
		/// </summary>
		public struct CONTROL_VALUE
		{
			public string Version;
			public int  Power;
			public int  Qvalue;
			public int ScanTime;
			public int SessionValue;
			public bool ContinueMode;
			public HOPPING_CODE Hopping;
			public bool Buzzer;
			public CH_STATE ChState;
			public bool HoppingOn;
			public int CHNumber;
			public int LBT_Time;
		}
		// Structure		
		
		[Flags]
		enum PlaySoundFlags
		{
			SND_SYNC = 0x0000, // play synchronously (default)
			SND_ASYNC = 0x0001, // play asynchronously
			SND_NODEFAULT = 0x0002, // silence (!default) if sound not found
			SND_MEMORY = 0x0004, // pszSound points to a memory file
			SND_LOOP = 0x0008, // loop the sound until next sndPlaySound
			SND_NOSTOP = 0x0010, // don't stop any currently playing sound
			SND_NOWAIT = 0x00002000, // don't wait if the driver is busy
			SND_ALIAS = 0x00010000, // name is a registry alias
			SND_ALIAS_ID = 0x00110000, // alias is a predefined ID
			SND_FILENAME = 0x00020000, // name is file name
			SND_RESOURCE = 0x00040004, // name is resource name or atom
		}
		
		// Delegate,Event
		public delegate void UHF_GET_MEMORY_DATAEventHandler(string MemoryData);
		/// <summary>
		/// Both handlers get the result text cut at its first NUL character.
		/// </summary>
		public delegate void UHF_GET_REPLYEventHandler(string Reply);
		/// <summary>
		/// Raised only from ReadMemoryData, so a subscriber must be attached before the message
		/// arrives; with no subscriber the result is not fetched.
		/// </summary>
		public event UHF_GET_MEMORY_DATAEventHandler GetMemoryData;
		public event UHF_GET_REPLYEventHandler GetReply;
		/// <summary>
		/// Runs inside UHFMsgWnd.WndProc for message 2634 and turns the native result into a
		/// GetMemoryData event.
		/// </summary>
		private void ReadMemoryData(Message m)
		{
			if (GetMemoryData == null)
				return;

			// A buffer of 8192 NUL characters is handed to the native call, and the text is read
			// back from it afterwards.
			string szData = new string('\x00', 8192);

			// If the message-based call throws for any reason, it falls back to
			// _AT570UHF_GET_RESULT, which takes no message fields.
			try
			{
				_AT570UHF_GET_RESULT_MESSAGE(szData, (uint)m.Msg, m.WParam, m.LParam);
			}
			catch
			{
				_AT570UHF_GET_RESULT(szData);
			}

			// The event fires only when at least one character comes before the first NUL; a
			// result that starts with NUL (index 0) or has no NUL (index -1) raises nothing.
			if (szData.IndexOf('\0') > 0)
			{
				GetMemoryData(szData.Substring(0, szData.IndexOf('\0')));
			}
		}

		/// <summary>
		/// Same steps as ReadMemoryData, but for message 2635 and the GetReply event.
		/// </summary>
		private void ReadReply(Message m)
		{
			if (GetReply == null)
				return;

			// The buffer length reuses WM_USER, so it holds 1024 characters.
			string szData = new string('\x00', WM_USER);

			try
			{
				_AT570UHF_GET_RESULT_MESSAGE(szData, (uint)m.Msg, m.WParam, m.LParam);
			}
			catch
			{
				_AT570UHF_GET_RESULT(szData);
			}

			if (szData.IndexOf('\0') > 0)
			{
				GetReply(szData.Substring(0, szData.IndexOf('\0')));
			}
		}		
		
		// Constructor
		public AT570UHF_NET()
		{
			// Must run before AT570UHF_HWND, which reads uhfmsgwnd.Hwnd.
			uhfmsgwnd = new UHFMsgWnd(this);
		}
		
		// Method
		public void AT570UHF_PowerON()
		{
			_AT570UHF_PowerON();
		}

		public void AT570UHF_PowerOFF()
		{
			_AT570UHF_PowerOFF();
		}

		public bool AT570UHF_Open()
		{
			return _AT570UHF_Open();
		}

		public bool AT570UHF_IsOpen()
		{
			return _AT570UHF_IsOpen();
		}

		/// <summary>
		/// The 50-character buffer is returned as it is after the native call, without trimming at
		/// the first NUL as ReadReply does.
		/// </summary>
		public string AT570UHF_GetLibVersion()
		{
			string szCtrlValue = new string('\x00', 50);
			_AT570UHF_GetLibVersion(szCtrlValue);
			return szCtrlValue;
		}

		/// <summary>
		/// This is the only place the class passes its window handle to the native library, and the
		/// two events are raised only from messages that reach that window.
		/// </summary>
		public void AT570UHF_HWND()
		{
			_AT570UHF_HWND(uhfmsgwnd.Hwnd);
		}

		public void AT570UHF_Stop()
		{
			_AT570UHF_Stop();
		}

		public void AT570UHF_Close()
		{
			_AT570UHF_Close();
		}

		/// <summary>
		/// The enum value is narrowed to one byte; every UIDREAD_CODE value fits in a byte.
		/// </summary>
		public void AT570UHF_ReadUID(UIDREAD_CODE code)
		{
			_AT570UHF_ReadUID((byte)code);
		}		
		
		/// <summary>
		/// Same as AT570UHF_ReadUID, but with the EPC string passed alongside the code.
		/// </summary>
		public void AT570UHF_ReadUID_TagSelect(UIDREAD_CODE code,string EPC)
		{
			_AT570UHF_ReadUID_TagSelect((byte)code,EPC);
		}		

		/// <summary>
		/// Overload without a password; it passes null as AccessPWD.
		/// </summary>
		public void AT570UHF_BankSelectRead(MEMBANK_CODE MemBank, uint start, uint length)
		{
			_AT570UHF_BankSelectRead((byte)MemBank, start, length, null);
		}

		public void AT570UHF_BankSelectRead(MEMBANK_CODE MemBank, uint start, uint length,string AccessPWD)
		{
			_AT570UHF_BankSelectRead((byte)MemBank, start, length,AccessPWD);
		}
		
		/// <summary>
		/// Overload without a password; the EPC is forwarded and AccessPWD is null.
		/// </summary>
		public void AT570UHF_BankSelectRead_TagSelect(MEMBANK_CODE MemBank, uint start, uint length,string EPC)
		{
			_AT570UHF_BankSelectRead_TagSelect((byte)MemBank, start, length, EPC, null);
		}

		public void AT570UHF_BankSelectRead_TagSelect(MEMBANK_CODE MemBank, uint start, uint length,string EPC,string AccessPWD)
		{
			_AT570UHF_BankSelectRead_TagSelect((byte)MemBank, start, length,EPC,AccessPWD);
		}		

		/// <summary>
		/// The native bool result is returned unchanged; null is passed as AccessPWD.
		/// </summary>
		public bool AT570UHF_BankSelectWrite(MEMBANK_CODE MemBank, uint start, string strWriteData)
		{
			return _AT570UHF_BankSelectWrite((byte)MemBank, start, strWriteData, null);
		}

		public bool AT570UHF_BankSelectWrite(MEMBANK_CODE MemBank, uint start, string strWriteData,string AccessPWD)
		{
			return _AT570UHF_BankSelectWrite((byte)MemBank, start, strWriteData, AccessPWD);
		}

		/// <summary>
		/// The native bool result is returned unchanged, with null passed as AccessPWD.
		/// </summary>
		public bool AT570UHF_BankSelectWrite_TagSelect(MEMBANK_CODE MemBank, uint start, string strWriteData, string EPC)
		{
			return _AT570UHF_BankSelectWrite_TagSelect((byte)MemBank, start, strWriteData, EPC, null);
		}

		public bool AT570UHF_BankSelectWrite_TagSelect(MEMBANK_CODE MemBank, uint start, string strWriteData, string EPC,string AccessPWD)
		{
			return _AT570UHF_BankSelectWrite_TagSelect((byte)MemBank, start, strWriteData, EPC, AccessPWD);
		}
		public void AT570UHF_ReadEPC_Continuous()
		{
			_AT570UHF_ReadEPC_Continuous();
		}

		/// <summary>
		/// The five flags and the password go to the native call in the same order they are
		/// received.
		/// </summary>
		public bool AT570UHF_Lock(bool kill_pwd, bool access_pwd, bool epc, bool tid, bool user,string AccessPWD)
		{
			return _AT570UHF_Lock(kill_pwd, access_pwd, epc, tid, user, AccessPWD);
		}

		public bool AT570UHF_Lock_TagSelect(bool kill_pwd, bool access_pwd, bool epc, bool tid, bool user,string AccessPWD,string EPC)
		{
			return _AT570UHF_Lock_TagSelect(kill_pwd, access_pwd, epc, tid, user, AccessPWD,EPC);
		}

		public bool AT570UHF_UnLock(bool kill_pwd, bool access_pwd, bool epc, bool tid, bool user,string AccessPWD )
		{
			return _AT570UHF_UnLock(kill_pwd, access_pwd, epc, tid, user, AccessPWD);
		}

		public bool AT570UHF_UnLock_TagSelect(bool kill_pwd, bool access_pwd, bool epc, bool tid, bool user, string AccessPWD, string EPC)
		{
			return _AT570UHF_UnLock_TagSelect(kill_pwd, access_pwd, epc, tid, user, AccessPWD, EPC);
		}
		
		/// <summary>
		/// Shares the TagSelect entry point and passes null as the EPC.
		/// </summary>
		public bool AT570UHF_SetEAS_Ucode(bool Set, string AccessPWD)
		{
			return _AT570UHF_SetEAS_Ucode_TagSelect(Set, AccessPWD, null); 
		}

		public bool AT570UHF_SetEAS_Ucode_TagSelect(bool Set, string AccessPWD,string EPC)
		{
			return _AT570UHF_SetEAS_Ucode_TagSelect(Set, AccessPWD, EPC); 
		}

		public bool AT570UHF_EASAlarm_Ucode() 
		{
			return _AT570UHF_EASAlarm_Ucode();
		}

		/// <summary>
		/// Shares the TagSelect entry point and passes null as the EPC.
		/// </summary>
		public bool AT570UHF_SetReadProtect_Ucode(bool Set, string AccessPWD)
		{
			return _AT570UHF_SetReadProtect_Ucode_Tagselect(Set, AccessPWD, null); 
		}

		public bool AT570UHF_SetReadProtect_Ucode_Tagselect(bool Set, string AccessPWD, string EPC) 
		{
			return _AT570UHF_SetReadProtect_Ucode_Tagselect(Set, AccessPWD, EPC); 
		}
		
		public bool AT570UHF_TagKill(string KillPWD)
		{
			return _AT570UHF_TagKill(KillPWD);
		}
		public bool AT570UHF_TagKill_TagSelect(string KillPWD, string EPC)
		{
			return _AT570UHF_TagKill_TagSelect(KillPWD, EPC);
		}
        
		/// <summary>
		/// The ActField value, 1 to 5, is cast to a byte for the native call.
		/// </summary>
		public bool AT570UHF_Permalock(ActField ActionField, bool Secured, string AccessPWD) 
		{
			return _AT570UHF_Permalock((byte)ActionField, Secured, AccessPWD);
		}
		public bool AT570UHF_Permalock_TagSelect(ActField ActionField, bool Secured, string AccessPWD,string EPC)
		{
			return _AT570UHF_Permalock_TagSelect((byte)ActionField, Secured, AccessPWD,EPC);
		}
		public void AT570UHF_READ_USER_MEMORY(uint start, uint length)
		{
			_AT570UHF_READ_USER_MEMORY(start, length);
		}
		
		public void AT570UHF_WRITE_USER_MEMORY(uint start, string szWriteData)
		{
			_AT570UHF_WRITE_USER_MEMORY(start, szWriteData);
		}
		public void AT570UHF_LOCK_USER_MEMORY(uint start, uint length)
		{
			_AT570UHF_LOCK_USER_MEMORY(start, length);
		}

		public void AT570UHF_OneTagRead_Gen1()
		{
			_AT570UHF_OneTagRead_Gen1();
		}

		public void AT570UHF_MultiTagRead_Gen1()
		{
			_AT570UHF_MultiTagRead_Gen1();
		}
		/// <summary>
		/// Each field is (mask &amp; bit) / bit, which is 0 or 1 before Convert.ToBoolean; for
		/// example, 5 (binary 101) sets CH1 and CH3 and clears the rest. Bits above 0x0200 are
		/// ignored.
		/// </summary>
		private CH_STATE Parse_CH_State(int ch_state)
		{
			CH_STATE CH;

			CH.CH1 = Convert.ToBoolean((Convert.ToInt64(ch_state) & 0x0001) / 0x0001);
			CH.CH2 = Convert.ToBoolean((Convert.ToInt64(ch_state) & 0x0002) / 0x0002);
			CH.CH3 = Convert.ToBoolean((Convert.ToInt64(ch_state) & 0x0004) / 0x0004);
			CH.CH4 = Convert.ToBoolean((Convert.ToInt64(ch_state) & 0x0008) / 0x0008);
			CH.CH5 = Convert.ToBoolean((Convert.ToInt64(ch_state) & 0x0010) / 0x0010);
			CH.CH6 = Convert.ToBoolean((Convert.ToInt64(ch_state) & 0x0020) / 0x0020);
			CH.CH7 = Convert.ToBoolean((Convert.ToInt64(ch_state) & 0x0040) / 0x0040);
			CH.CH8 = Convert.ToBoolean((Convert.ToInt64(ch_state) & 0x0080) / 0x0080);
			CH.CH9 = Convert.ToBoolean((Convert.ToInt64(ch_state) & 0x0100) / 0x0100);
			CH.CH10 = Convert.ToBoolean((Convert.ToInt64(ch_state) & 0x0200) / 0x0200);

			return CH;
		}
		/// <summary>
		/// Asks for all settings with CTL_ALL into a 4096-character buffer, cuts the text at the
		/// first NUL, splits it at each letter into fields such as "p30", and fills one
		/// CONTROL_VALUE member per field letter.
		/// </summary>
		public CONTROL_VALUE AT570UHF_GET_ControlValue()
		{
			CONTROL_VALUE Control;
			Control = new CONTROL_VALUE();

			string szCtrlValue = new string('\x00', 4096);
			_AT570UHF_GET_ControlValue((byte)CONTROL_CODE.CTL_ALL, szCtrlValue);			

			// An empty reply (first character NUL) returns a CONTROL_VALUE with every field at its
			// default.
			if ( szCtrlValue[0] == 0) 
				return Control;

			// Only the text before the first NUL is parsed; any characters before the first letter
			// belong to no field and are skipped.
			string szValue = szCtrlValue.Substring(0, szCtrlValue.IndexOf('\0'));

			bool IsLetter;
			ArrayList Value = new ArrayList();
			int Pos = 0;
			foreach (char c in szValue)
			{
				// Each letter starts one key/value field, for example "p30q4" splits into "p30"
				// and "q4". The position reached in the loop is recorded, so a letter that
				// appears twice starts a field at each place.
				IsLetter = Char.IsLetter(c);
				if(IsLetter)
					Value.Add(Pos);
				Pos++;
			}

			ArrayList Temp = new ArrayList();
			// Each field runs from its letter up to the next letter's index, and the last field
			// runs to the end. The indexes come in rising order.
			for(int i=0; i<Value.Count;i++)
			{
				if(i == Value.Count-1)
					Temp.Add(szValue.Substring((int)(Value[i]),szValue.Length - (int)(Value[i])));
				else
					Temp.Add(szValue.Substring((int)(Value[i]), (int)(Value[i+1]) - (int)(Value[i])));
			}

			// The first character picks the member to fill; letters not listed here are ignored.
			// If a letter repeats, the later field overwrites the earlier one.
			foreach (string Str in Temp)
			{
				switch(Str.Substring(0,1))
				{
					case "v":
						Control.Version = Str.Substring(1,Str.Length-1);
						break;
					case "p":
						// Convert.ToInt32 throws on text that is not a number, and this exception
						// is not caught here; the same holds for "q", "t", "n" and "g".
						Control.Power = Convert.ToInt32(Str.Substring(1,Str.Length-1));
						break;
					case "q":
						Control.Qvalue = Convert.ToInt32(Str.Substring(1,Str.Length-1));
						break;					
					// The digits are a channel bitmask that goes through Parse_CH_State, for
					// example "r5" enables CH1 and CH3; a conversion error is caught here.
					case "r":
						try
						{
							Control.ChState = Parse_CH_State(Convert.ToInt32(Str.Substring(1,Str.Length-1)));
						}
						catch
						{
							Control.CHNumber = 0;
						}
						break;
					case "t":
						Control.ScanTime = Convert.ToInt32(Str.Substring(1,Str.Length-1));
						break;
					// Only the exact text "1" turns the mode on; any other text, "0" included,
					// turns it off.
					case "c":
						if( Str.Substring(1,Str.Length-1).Equals("1"))
							Control.ContinueMode = true;
						else
							Control.ContinueMode = false;
						break;
					// For example "f3" sets EURO_LBT; an unlisted digit such as "5" leaves Hopping
					// unchanged.
					case "f":
							switch(Str.Substring(1,Str.Length-1))
						{
							case "0":
								Control.Hopping = HOPPING_CODE.KOREA_FHSS;
								break;
							case "1":
								Control.Hopping = HOPPING_CODE.KOREA_LBT;
								break;
							case "2":
								Control.Hopping = HOPPING_CODE.JAPAN_LBT;
								break;
							case "3":
								Control.Hopping = HOPPING_CODE.EURO_LBT;
								break;
							case "4":
								Control.Hopping = HOPPING_CODE.USA_FHSS;
								break;
							case "6":
								Control.Hopping = HOPPING_CODE.CHINA_FHSS;
								break;
							case "7":
								Control.Hopping = HOPPING_CODE.JAPAN_NO_LBT;
								break;
							case "8":
								Control.Hopping = HOPPING_CODE.KOREA_KCCh;
								break;
						
						}
						break;
					// Only the exact text "1" turns the buzzer on.
					case "b":
						if( Str.Substring(1,Str.Length-1).Equals("1"))
							Control.Buzzer = true;
						else
							Control.Buzzer = false;
						break;	
					// "0" and "1" must match exactly, while other text ending in "2" or "3" gives
					// 2 or 3; anything else gives 9.
					case "s":
						if( Str.Substring(1,Str.Length-1).Equals("0"))
							Control.SessionValue = 0;
						else if( Str.Substring(1,Str.Length-1).Equals("1"))
							Control.SessionValue = 1;
						else if( Str.Substring(1,Str.Length-1).EndsWith("2"))
							Control.SessionValue = 2;
						else if( Str.Substring(1,Str.Length-1).EndsWith("3"))
							Control.SessionValue = 3;
						else
							Control.SessionValue = 9;
						break;	

					// Only the exact text "1" sets HoppingOn.
					case "o":
						if( Str.Substring(1,Str.Length-1).Equals("1"))
							Control.HoppingOn = true;
						else
							Control.HoppingOn = false;
						break;	
					case "n":						
						Control.CHNumber = Convert.ToInt32(Str.Substring(1,Str.Length-1));	
						break;
					case "g":						
						Control.LBT_Time = Convert.ToInt32(Str.Substring(1,Str.Length-1));	
						break;
				}
			}

			return Control;
		}

		public bool AT570UHF_SET_QValue(uint QValue)
		{
			return _AT570UHF_SET_QValue(QValue);
		}

		public bool AT570UHF_SET_ScanTime(uint ScanTime)
		{
			return _AT570UHF_SET_ScanTime(ScanTime);
		}

		public bool AT570UHF_SET_PowerControl(uint PowerValue)
		{
			return _AT570UHF_SET_PowerControl(PowerValue);
		}

		public bool AT570UHF_SET_BuzzerOnOff(bool bCode)
		{
			return _AT570UHF_SET_BuzzerOnOff(bCode);
		}

		public bool AT570UHF_SET_ContinueModeONOff(bool bCode)
		{
			return _AT570UHF_SET_ContinueModeONOff(bCode);
		}

		/// <summary>
		/// Turns 0 to 3 into the character codes '0' to '3' before calling the library; for
		/// example, 2 becomes 0x32.
		/// </summary>
		public bool AT570UHF_SET_Session(uint SessionValue)
		{
			byte Session=0;

			if(SessionValue == 1)
				Session = 0x31;
			else if(SessionValue == 2)
				Session = 0x32;
			else if(SessionValue == 3)
				Session = 0x33;
			else if(SessionValue == 0)
				Session = 0x30;
			else
				return false;

			return _AT570UHF_SET_Session(Session);
		}

		/// <summary>
		/// Builds the mask that Parse_CH_State reads back; each enabled channel adds its own bit,
		/// so the sums never collide. For example, CH1 and CH3 give 1 + 4 = 5, and all ten channels
		/// give 0x3FF.
		/// </summary>
		public bool AT570UHF_SET_LBT_CHState(CH_STATE State)
		{
			int Temp = 0;

			if(State.CH1)
				Temp = Temp + 0x0001;

			if(State.CH2)
				Temp = Temp + 0x0002;

			if(State.CH3)
				Temp = Temp + 0x0004;

			if(State.CH4)
				Temp = Temp + 0x0008;

			if(State.CH5)
				Temp = Temp + 0x0010;

			if(State.CH6)
				Temp = Temp + 0x0020;

			if(State.CH7)
				Temp = Temp + 0x0040;

			if(State.CH8)
				Temp = Temp + 0x0080;

			if(State.CH9)
				Temp = Temp + 0x0100;

			if(State.CH10)
				Temp = Temp + 0x0200;

			return _AT570UHF_SET_LBT_CHState((uint)Temp);
		}	
	
		public bool AT570UHF_SET_LBT_Time(uint LBT_Time)
		{
			return _AT570UHF_SET_LBT_Time(LBT_Time);
		}

		public bool AT570UHF_SET_Default()
		{
			return _AT570UHF_SET_Default();
		}

		public bool AT570UHF_PowerOnInit()
		{
			return _AT570UHF_PowerOnInit();
		}

		public bool AT570UHF_SET_CHNumber(uint CHNumber)
		{
			return _AT570UHF_SET_CHNumber(CHNumber);
		}

		public bool AT570UHF_SET_HoppingONOFF(bool bCode)
		{
			return _AT570UHF_SET_HoppingONOFF( bCode);
		}

		/// <summary>
		/// Only JAPAN_LBT and JAPAN_NO_LBT reach the library; every other code returns false
		/// without a native call.
		/// </summary>
		public bool AT570UHF_SET_Hopping(HOPPING_CODE HoppingCode)
		{
			if(HoppingCode == HOPPING_CODE.JAPAN_LBT || HoppingCode == HOPPING_CODE.JAPAN_NO_LBT)
				return _AT570UHF_SET_Hopping(HoppingCode);
			else 
				return false;
		}
		
		// API for PlaySound
		public static void PlaySound(string fileName)
		{
			// SND_ASYNC returns at once, SND_NOSTOP leaves a sound that is already playing alone,
			// and SND_FILENAME reads the argument as a file path; the int result is dropped.
			PlaySound(fileName, IntPtr.Zero, (int)(PlaySoundFlags.SND_ASYNC | PlaySoundFlags.SND_NOSTOP | PlaySoundFlags.SND_FILENAME));
		}

		/// <summary>
		/// Plays a fixed system sound file with the same flags as PlaySound(string).
		/// </summary>
		public static void PlaySuccess()
		{
			PlaySound("\\Windows\\Success.wav", IntPtr.Zero, (int)(PlaySoundFlags.SND_ASYNC | PlaySoundFlags.SND_NOSTOP | PlaySoundFlags.SND_FILENAME));
		}

		public static void PlayFail()
		{
			PlaySound("\\Windows\\fail.wav", IntPtr.Zero, (int)(PlaySoundFlags.SND_ASYNC | PlaySoundFlags.SND_NOSTOP | PlaySoundFlags.SND_FILENAME));
		}
		// API for PlaySound

		internal class UHFMsgWnd : MessageWindow
		{
			/// <summary>
			/// Back-reference used to reach the owner's private ReadMemoryData and ReadReply, which
			/// a nested class is allowed to call.
			/// </summary>
			private AT570UHF_NET _uhf;

			public UHFMsgWnd(AT570UHF_NET uhf)
			{
				this._uhf = uhf;
			}
			
			/// <summary>
			/// Routes the two reader messages to the owner and leaves every other message number
			/// alone.
			/// </summary>
			protected override void WndProc(ref Message m)
			{				
				switch (m.Msg)
				{					
						case WM_UHF_GET_MEMORY_DATA:
						_uhf.ReadMemoryData(m);
						break;
				
						case WM_UHF_GET_REPLY:					
						_uhf.ReadReply(m);
						break;
				}
				
				// Runs for every message, including the two that were handled above, so default
				// processing still takes place.
				base.WndProc(ref m);
			}
		}
	}
}
