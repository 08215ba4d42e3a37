/*
 * Wraps the native AT_UHF.dll reader library for a Windows CE form and forwards the reader's
 * asynchronous results to that form. Most public methods pass their arguments straight through to
 * a matching P/Invoke entry point, casting enums to bytes and filling omitted EPC or password
 * arguments with null. A hidden UHFMsgWnd receives the library's window messages and calls back
 * into ReadEPC, ReadMemoryData or ReadReply, which hand the text to whatever IUHFHost was assigned
 * through ActivatedForm. Open must run before reads so the library learns that window's handle.
 * Results are read by passing a null-filled string to a native call and reading it back up to the
 * first null.
 */
using System;
using System.Runtime.InteropServices ;
using Microsoft.WindowsCE.Forms ;

namespace AT_UHF_NET
{
	/// <summary>
	/// This is class library of AT_UHF_ Library
	/// </summary>
	/// 
	public class CUHFHost
	{
		/// <summary>
		/// Base for the private window message numbers below: 0x400 + 0x64A gives 0xA4A and 0x400 +
		/// 0x64B gives 0xA4B, which WndProc matches against incoming messages.
		/// </summary>
		internal const int WM_USER=0x400;
		internal const int WM_UHF_GET_MEMORY_DATA = WM_USER + 0x64A;
		internal const int WM_UHF_GET_REPLY       = WM_USER + 0x64B;
		/// <summary>
		/// Records whether ACCESS_EPC reporting was last switched on or off through SET_ReportMode.
		/// </summary>
		internal bool AccEPC ;
		#region AT_UHF_BoardLib_API
		/// <summary>
		/// Each import below sets SetLastError, so the Win32 error code left by a native call can
		/// be read through Marshal.GetLastWin32Error afterwards.
		/// </summary>
		[DllImport("AT_UHF.dll",SetLastError=true)]
		internal static extern void AT_UHF_PowerON() ;
		[DllImport("AT_UHF.dll",SetLastError=true)]		
		internal static extern void AT_UHF_PowerOFF() ;

		[DllImport("AT_UHF.dll",SetLastError=true)]		
		internal static extern bool AT_UHF_Open() ;
		[DllImport("AT_UHF.dll",SetLastError=true)]		
		internal static extern void AT_UHF_HWND(IntPtr handle) ;

        [DllImport("AT_UHF.dll", SetLastError = true)]
		internal static extern bool AT_UHF_IsOpen() ;
		
		[DllImport("AT_UHF.dll",SetLastError=true)]		
		internal static extern void AT_UHF_Close() ;
		[DllImport("AT_UHF.dll",SetLastError=true)]		
		internal static extern void AT_UHF_Stop() ;

		[DllImport("AT_UHF.dll",SetLastError=true)]
		internal static extern void AT_UHF_ReadUID(byte bCode) ;

		[DllImport("AT_UHF.dll",SetLastError=true)]		
		internal static extern void AT_UHF_GET_RESULT(string szResult) ;
	
		[DllImport("AT_UHF.dll",SetLastError=true)]		
		internal static extern void AT_UHF_BankSelectRead(byte MemBank,uint start,uint length,string AccessPWD) ;
		[DllImport("AT_UHF.dll",SetLastError=true)]		
		internal static extern bool AT_UHF_BankSelectWrite(byte MemBank,uint start,string strWriteData,string AccessPWD) ;

		[DllImport("AT_UHF.dll",SetLastError=true)]		
		internal static extern void AT_UHF_ReadEPC_Continuous() ;
		
		[DllImport("AT_UHF.dll",SetLastError=true)]		
		internal static extern void AT_UHF_GET_ControlValue(byte ControlCode,string szCtrlValue) ;
		
		[DllImport("AT_UHF.dll",SetLastError=true)]		
		internal static extern bool AT_UHF_SET_QValue(uint QValue) ;
		[DllImport("AT_UHF.dll",SetLastError=true)]		
		internal static extern bool AT_UHF_SET_TimeOut(uint Timeout) ;
		[DllImport("AT_UHF.dll",SetLastError=true)]		
		internal static extern bool AT_UHF_SET_PowerControl(uint PowerValue) ;
		[DllImport("AT_UHF.dll",SetLastError=true)]		
		internal static extern bool AT_UHF_SET_BuzzerOnOff(bool bCode) ;
		[DllImport("AT_UHF.dll",SetLastError=true)]		
		internal static extern bool AT_UHF_SET_ContinueModeONOff(bool bCode) ;
		[DllImport("AT_UHF.dll",SetLastError=true)]		
		internal static extern bool AT_UHF_SET_Session(byte SessionValue) ;

		[DllImport("AT_UHF.dll",SetLastError=true)]		
		internal static extern bool AT_UHF_SET_LBT_CHState(uint SessionValue) ;
		[DllImport("AT_UHF.dll",SetLastError=true)]		
		internal static extern bool AT_UHF_SET_LBT_Time(uint LBT_Time) ;

		[DllImport("AT_UHF.dll",SetLastError=true)]		
		internal static extern bool AT_UHF_SET_Default() ;
		[DllImport("AT_UHF.dll",SetLastError=true)]		
		internal static extern bool AT_UHF_SET_HoppingONOFF(bool bCode) ;
		
		[DllImport("AT_UHF.dll",SetLastError=true)]		
		internal static extern bool AT_UHF_SET_CHNumber(uint CHNumber) ;

		[DllImport("AT_UHF.dll",SetLastError=true)]		
		internal static extern bool AT_UHF_Lock(bool kill_pwd,bool access_pwd,bool epc,bool tid,bool user,string AccessPassword) ;
		[DllImport("AT_UHF.dll",SetLastError=true)]		
		internal static extern bool AT_UHF_Lock_TagSelect(bool kill_pwd,bool access_pwd,bool epc,bool tid,bool user,string AccessPassword,string EPC) ;
		[DllImport("AT_UHF.dll",SetLastError=true)]		
		internal static extern bool AT_UHF_UnLock(bool kill_pwd,bool access_pwd,bool epc,bool tid,bool user,string AccessPassword) ;
		[DllImport("AT_UHF.dll",SetLastError=true)]		
		internal static extern bool AT_UHF_UnLock_TagSelect(bool kill_pwd,bool access_pwd,bool epc,bool tid,bool user,string AccessPassword,string EPC) ;
		
		[DllImport("AT_UHF.dll",SetLastError=true)]		
		internal static extern bool AT_UHF_TagKill(string KillPassword) ;
		[DllImport("AT_UHF.dll",SetLastError=true)]		
		internal static extern bool AT_UHF_TagKill_TagSelect(string KillPassword,string EPC) ;

		[DllImport("AT_UHF.dll",SetLastError=true)]		
		internal static extern bool AT_UHF_Permalock(byte ActionField,bool Secured,string AccessPassword) ;
		[DllImport("AT_UHF.dll",SetLastError=true)]		
		internal static extern bool AT_UHF_Permalock_TagSelect(byte ActionField,bool Secured,string AccessPassword,string EPC) ;
		[DllImport("AT_UHF.dll",SetLastError=true)]		
		internal static extern void AT_UHF_BankSelectRead_TagSelect(byte MemBank,uint start,uint length,string EPC,string AccessPWD) ;
		[DllImport("AT_UHF.dll",SetLastError=true)]		
		internal static extern bool AT_UHF_BankSelectWrite_TagSelect(byte MemBank,uint start,string strWriteData,string EPC,string AccessPWD) ;
		
		[DllImport("AT_UHF.dll",SetLastError=true)]
		internal static extern void AT_UHF_ReadUID_TagSelect(byte bCode,string EPC) ;

		[DllImport("AT_UHF.dll",SetLastError=true)]		
		internal static extern bool AT_UHF_PowerOnInit() ;

		[DllImport("AT_UHF.dll",SetLastError=true)]		
		internal static extern void AT_UHF_GetLibVersion(string szCtrlValue) ;

		[DllImport("AT_UHF.dll",SetLastError=true)]		
		internal static extern bool AT_UHF_HITACHI_Read_Lock(bool EPC,bool TID,bool USER,string AccessPWD) ;
		[DllImport("AT_UHF.dll",SetLastError=true)]		
		internal static extern bool AT_UHF_HITACHI_Read_UnLock(bool EPC,bool TID,bool USER,string AccessPWD) ;

		/// <summary>
		/// These "_Done" imports return AccessResult directly, so the native integer return value
		/// is read as that enum.
		/// </summary>
		[DllImport("AT_UHF.dll",SetLastError=true)]		
		internal static extern AccessResult AT_UHF_InventoryOnce_TagSelect_Done(string Result,string EPC) ;
		[DllImport("AT_UHF.dll",SetLastError=true)]		
		internal static extern AccessResult AT_UHF_BankSelectRead_TagSelect_Done(string Result,byte MemBank,uint start,uint length,string EPC,string AccessPWD) ;
		[DllImport("AT_UHF.dll",SetLastError=true)]		
		internal static extern AccessResult AT_UHF_BankSelectWrite_TagSelect_Done(byte MemBank,uint start,string strWriteData,string EPC,string AccessPWD) ;
		[DllImport("AT_UHF.dll",SetLastError=true)]		
		internal static extern AccessResult AT_UHF_Lock_TagSelect_Done(bool kill_pwd,bool access_pwd,bool epc,bool tid,bool user,string AccessPassword,string EPC) ;
		[DllImport("AT_UHF.dll",SetLastError=true)]		
		internal static extern AccessResult AT_UHF_UnLock_TagSelect_Done(bool kill_pwd,bool access_pwd,bool epc,bool tid,bool user,string AccessPassword,string EPC) ;
		[DllImport("AT_UHF.dll",SetLastError=true)]		
		internal static extern AccessResult AT_UHF_Permalock_TagSelect_Done(byte ActionField,bool Secured,string AccessPassword,string EPC) ;
		[DllImport("AT_UHF.dll",SetLastError=true)]		
		internal static extern AccessResult AT_UHF_TagKill_TagSelect_Done(string KillPassword,string EPC) ;

		
		[DllImport("AT_UHF.dll",SetLastError=true)]		
		internal static extern void AT_UHF_HWND_EX(IntPtr handle,ReportMode report_mode_set,ReportMode report_mode_reset) ;
		
		[DllImport("AT_UHF.dll",SetLastError=true)]		
		internal static extern void AT_UHF_GET_EPC(string szResult) ;
		[DllImport("AT_UHF.dll",SetLastError=true)]		
		internal static extern void AT_UHF_GET_DATA(string szResult) ;

		[DllImport("AT_UHF.dll",SetLastError=true)]		
		internal static extern IntPtr AT_UHF_GET_LAST_ERROR() ;
		[DllImport("AT_UHF.dll",SetLastError=true)]		
		internal static extern void AT_UHF_GET_RESULT_MESSAGE(string szResult,uint msg,uint wParam,long lParam) ;

		
		[DllImport("AT_UHF.dll",SetLastError=true)]		
		internal static extern void AT_UHF_GetFirmwareVersion(string szValue) ;


		#endregion
		/// <summary>
		/// Created in every constructor; its Hwnd is what Open and SET_ReportMode register with the
		/// native library as the target for reader messages.
		/// </summary>
		internal UHFMsgWnd uhfmsgwnd ;
		/// <summary>
		/// Receiver of every callback; when it is null the read methods below fetch nothing and the
		/// message is dropped.
		/// </summary>
		internal IUHFHost actForm ;		
		/// <summary>
		/// Flag values for the coredll PlaySound call; the sound methods below combine
		/// SND_FILENAME, SND_ASYNC and SND_NOSTOP, giving 0x20000 | 0x1 | 0x10 = 0x20011.
		/// </summary>
		private enum PlaySoundFlags:int
		{
			SND_SYNC=0x0000,
			SND_ASYNC=0x0001,
			SND_NODEFAULT=0x0002,
			SND_MEMORY=0x0004,
			SND_LOOP=0x0008,
			SND_NOSTOP=0x0010,
			SND_NOWAIT=0x00002000,
			SND_ALIAS=0x00010000,
			SND_ALIAS_ID=0x00110000,
			SND_FILENAME=0x00020000,
			SND_RESOURCE=0x00040004
		}
		[DllImport("coredll.dll")] 
		private static extern int PlaySound(string szSound,IntPtr hModule,int flags); 
		#region private member functions
		/// <summary>
		/// Called from WndProc when a memory-data message arrives with WParam 4. It allocates a
		/// 1024-character buffer (WM_USER reused as a length) and forwards the text before the
		/// first null. An empty result (null at index 0) or a buffer with no null at all (IndexOf
		/// returns -1) fails the &gt; 0 test, so nothing is forwarded.
		/// </summary>
		private void ReadEPC()
		{
			if(actForm!=null)
			{
				string sEPC=new string('\0',WM_USER) ;
				AT_UHF_GET_RESULT(sEPC) ;
				if(sEPC.IndexOf('\0')>0)
				{
					actForm.GetAccessEPC(sEPC.Substring(0, sEPC.IndexOf('\0'))) ;
				}
			}
		}
		
		
				
		/// <summary>
		/// Handles WParam 0 of the memory-data message with the same fetch-and-trim steps as
		/// ReadEPC, but with an 8192-character buffer.
		/// </summary>
		private void ReadMemoryData()
		{
			if(actForm!=null)
			{
				string sMemData=new string('\0',8192) ;
				AT_UHF_GET_RESULT(sMemData) ;
				if(sMemData.IndexOf('\0')>0)
				{
					actForm.GetMemoryData(sMemData.Substring(0, sMemData.IndexOf('\0'))) ;
				}
			}
		}
		/// <summary>
		/// Handles WM_UHF_GET_REPLY with a 1024-character buffer; as in ReadEPC, empty text or text
		/// without a terminating null is not passed to GetReply.
		/// </summary>
		private void ReadReply()
		{
			if(actForm!=null)
			{
				string sResult=new string('\0',WM_USER) ;
				AT_UHF_GET_RESULT(sResult) ;
				if(sResult.IndexOf('\0')>0)
				{
					actForm.GetReply(sResult.Substring(0, sResult.IndexOf('\0'))) ;
				}
			}

			
		}

		#endregion
		#region Public Member Functions
		#region Constructor
		/// <summary>
		/// Creating the message window first means a handle exists before Open registers it; a Form
		/// that does not implement IUHFHost makes the ActivatedForm cast throw
		/// InvalidCastException.
		/// </summary>
		public CUHFHost(object Form)
		{
			uhfmsgwnd=new UHFMsgWnd(this);
			this.ActivatedForm = Form ;
		}
		/// <summary>
		/// Leaves actForm null, so callbacks are ignored until ActivatedForm is set.
		/// </summary>
		public CUHFHost()
		{
			uhfmsgwnd=new UHFMsgWnd(this);
		}
		#endregion
		#region Properties
		/// <summary>
		/// Write-only; assigning null is allowed and simply stops forwarding of results.
		/// </summary>
		public object ActivatedForm
		{ 
			set
			{
				actForm=(IUHFHost)value ;
			}
		}
		#endregion		
		#region  Implement std AT_UHF_Lib
		public void PowerON()
		{
			AT_UHF_PowerON();
		}
		public void PowerOFF()
		{
			AT_UHF_PowerOFF();
		}
		public bool Open()
		{
			// The handle has to be registered before AT_UHF_Open; otherwise the library has no
			// window to post results to and WndProc never runs.
			AT_UHF_HWND(uhfmsgwnd.Hwnd);	//set the message window handle to libaray
			return AT_UHF_Open() ;			
		}
		public bool IsOpen()
		{
			return AT_UHF_IsOpen() ;			
		}

		/// <summary>
		/// Returns the whole 50-character buffer, trailing nulls included; LibVersion below returns
		/// the trimmed text.
		/// </summary>
		public string GetLibVersion()
		{
			string sVer=new string('\0',50) ;

			AT_UHF_GetLibVersion(sVer) ;

			return sVer ;
		}
		/// <summary>
		/// Trims at the first null; if the native text filled all 50 characters, IndexOf returns -1
		/// and Substring throws ArgumentOutOfRangeException.
		/// </summary>
		public string LibVersion
		{
			get
			{
				string sVer=new string('\0',50) ;

				AT_UHF_GetLibVersion(sVer) ;

				return sVer.Substring(0,sVer.IndexOf('\0')) ;
			}
		}

		/// <summary>
		/// Same 50-character fetch-and-trim as LibVersion, including the throw when no null is
		/// found.
		/// </summary>
		public string FirmwareVersion
		{
			get
			{
				string sValue=new string('\0',50) ;

				AT_UHF_GetFirmwareVersion(sValue) ;

				return sValue.Substring(0,sValue.IndexOf('\0')) ;
			}

		}
		public void Stop()
		{
			AT_UHF_Stop();
		}
		public void Close()
		{
			AT_UHF_Close();
		}
		
		/// <summary>
		/// The enum is narrowed to a byte for the native call, so only its low eight bits reach the
		/// library.
		/// </summary>
		public void ReadUID(UIDREAD_CODE code)
		{
			AT_UHF_ReadUID((byte)code) ;
		}
		public void ReadUID_TagSelect(UIDREAD_CODE code,string EPC)
		{
			AT_UHF_ReadUID_TagSelect((byte)code,EPC) ;
		}

		/// <summary>
		/// Overloads without a password send null as AccessPWD, and those without an EPC send null
		/// as EPC; the native side receives exactly those nulls.
		/// </summary>
		public void BankSelectRead(MEMBANK_CODE MemBank,uint start,uint length)
		{
			AT_UHF_BankSelectRead((byte)MemBank,start,length,null) ;
		}
		public void BankSelectRead(MEMBANK_CODE MemBank,uint start,uint length,string AccessPWD)
		{
			AT_UHF_BankSelectRead((byte)MemBank,start,length,AccessPWD) ;
		}
		public void BankSelectRead_TagSelect(MEMBANK_CODE MemBank,uint start,uint length,string EPC)
		{
			AT_UHF_BankSelectRead_TagSelect((byte)MemBank,start,length,EPC,null) ;
		}
		public void BankSelectRead_TagSelect(MEMBANK_CODE MemBank,uint start,uint length,string EPC,string AccessPWD)
		{
			AT_UHF_BankSelectRead_TagSelect((byte)MemBank,start,length,EPC,AccessPWD) ;
		}
		public bool BankSelectWrite(MEMBANK_CODE MemBank,uint start,string strWriteData)
		{
			return AT_UHF_BankSelectWrite((byte)MemBank,start,strWriteData,null) ;
		}
		
		public bool BankSelectWrite(MEMBANK_CODE MemBank,uint start,string strWriteData,string AccessPWD)
		{
			return AT_UHF_BankSelectWrite((byte)MemBank,start,strWriteData,AccessPWD) ;
		}
		public bool BankSelectWrite_TagSelect(MEMBANK_CODE MemBank,uint start,string strWriteData,string EPC)
		{
			return AT_UHF_BankSelectWrite_TagSelect((byte)MemBank,start,strWriteData,EPC,null) ;
		}
		public bool BankSelectWrite_TagSelect(MEMBANK_CODE MemBank,uint start,string strWriteData,string EPC,string AccessPWD)
		{
			return AT_UHF_BankSelectWrite_TagSelect((byte)MemBank,start,strWriteData,EPC,AccessPWD) ;
		}
		/// <summary>
		/// Results arrive later through WndProc rather than as a return value.
		/// </summary>
		public void ReadEPC_Continuous()
		{
			AT_UHF_ReadEPC_Continuous() ;
		}
		/// <summary>
		/// Lock, UnLock, TagKill and Permalock pass their flags and passwords through unchanged and
		/// return the native call's bool.
		/// </summary>
		public bool Lock(bool kill_pwd,bool access_pwd,bool epc,bool tid,bool user,string AccessPWD)
		{
			return AT_UHF_Lock(kill_pwd,access_pwd,epc,tid,user,AccessPWD) ;
		}
		public bool Lock_TagSelect(bool kill_pwd,bool access_pwd,bool epc,bool tid,bool user,string AccessPWD,string EPC)
		{
			return AT_UHF_Lock_TagSelect(kill_pwd,access_pwd,epc,tid,user,AccessPWD,EPC) ;
		}
		public bool UnLock(bool kill_pwd,bool access_pwd,bool epc,bool tid,bool user,string AccessPWD)
		{
			return AT_UHF_UnLock(kill_pwd,access_pwd,epc,tid,user,AccessPWD) ;
		}
		public bool UnLock_TagSelect(bool kill_pwd,bool access_pwd,bool epc,bool tid,bool user,string AccessPWD,string EPC)
		{
			return AT_UHF_UnLock_TagSelect(kill_pwd,access_pwd,epc,tid,user,AccessPWD,EPC) ;
		}
		public bool TagKill(string KillPWD)
		{
			return AT_UHF_TagKill(KillPWD) ;
		}
		public bool TagKill_TagSelect(string KillPWD,string EPC)
		{
			return AT_UHF_TagKill_TagSelect(KillPWD,EPC) ;
		}
		public bool Permalock(ActField ActionField,bool Secured,string AccessPWD)
		{
			return AT_UHF_Permalock((byte)ActionField,Secured,AccessPWD) ;
		}
		public bool Permalock_TagSelect(ActField ActionField,bool Secured,string AccessPWD,string EPC)
		{
			return AT_UHF_Permalock_TagSelect((byte)ActionField,Secured,AccessPWD,EPC) ;
		}
		

		/// <summary>
		/// The chosen mode goes in the "set" argument when Set is true and in the "reset" argument
		/// otherwise, with 0 in the other slot, so other report modes are left as they were.
		/// Example: SET_ReportMode(ACCESS_EPC, false) clears AccEPC and sends (hwnd, 0,
		/// ACCESS_EPC).
		/// </summary>
		public void SET_ReportMode(ReportMode mode,bool Set)
		{
			if(mode==ReportMode.ACCESS_EPC)
				this.AccEPC=Set ;
	
			if(Set==true)
			{
				AT_UHF_HWND_EX(uhfmsgwnd.Hwnd,mode,(ReportMode)0) ;
			}
			else
			{
				AT_UHF_HWND_EX(uhfmsgwnd.Hwnd,(ReportMode)0,mode) ;  
			}
		}
		#region Control APIs

		/// <summary>
		/// One flag per channel; Parse_CH_State and SET_LBT_CHState map CH1 through CH10 to bits 0
		/// through 9.
		/// </summary>
		public struct CH_STATE
		{
			public bool CH1 ;
			public bool CH2 ;
			public bool CH3 ;
			public bool CH4 ;
			public bool CH5 ;
			public bool CH6 ;
			public bool CH7 ;
			public bool CH8 ;
			public bool CH9 ;
			public bool CH10 ;
			
		}
		/// <summary>
		/// Filled by GET_ControlValue; any field whose letter is missing from the reader's reply
		/// keeps its default (0, false, or null for Version).
		/// </summary>
		public struct CONTROL_VALUE
		{
			public string Version ;
			public int Power ;
			public int Qvalue ;
			public int Timeout ;
			public int SessionValue ;
			public bool ContinueMode ;
			public HOPPING_CODE Hopping ;
			public bool Buzzer ;
			public CH_STATE ChState ;
			public bool HoppingOn ;
			public int CHNumber ;
			public int LBT_Time ;			
		}
		/// <summary>
		/// Each mask-and-divide yields 0 or 1 for one bit. Example: 5 (binary 101) sets CH1 and CH3
		/// and leaves the rest false; bits above 0x200 are ignored.
		/// </summary>
		private CH_STATE Parse_CH_State(int ch_state)
		{
			CH_STATE rt=new CH_STATE() ;
		
			rt.CH1=System.Convert.ToBoolean((System.Convert.ToInt64(ch_state)& 0x01)/0x01) ;
			rt.CH2=System.Convert.ToBoolean((System.Convert.ToInt64(ch_state)& 0x02)/0x02) ;
			rt.CH3=System.Convert.ToBoolean((System.Convert.ToInt64(ch_state)& 0x04)/0x04) ;
			rt.CH4=System.Convert.ToBoolean((System.Convert.ToInt64(ch_state)& 0x08)/0x08) ;
			rt.CH5=System.Convert.ToBoolean((System.Convert.ToInt64(ch_state)& 0x10)/0x10) ;
			rt.CH6=System.Convert.ToBoolean((System.Convert.ToInt64(ch_state)& 0x20)/0x20) ;
			rt.CH7=System.Convert.ToBoolean((System.Convert.ToInt64(ch_state)& 0x40)/0x40) ;
			rt.CH8=System.Convert.ToBoolean((System.Convert.ToInt64(ch_state)& 0x80)/0x80) ;
			rt.CH9=System.Convert.ToBoolean((System.Convert.ToInt64(ch_state)& 0x100)/0x100) ;
			rt.CH10=System.Convert.ToBoolean((System.Convert.ToInt64(ch_state)& 0x200)/0x200) ;

			return rt ;
		}
			

		/// <summary>
		/// Requests every control value at once and splits the reply into tokens, each a letter
		/// followed by all characters up to the next letter. Example: "p30q4c1" gives "p30", "q4"
		/// and "c1", so Power = 30, Qvalue = 4 and ContinueMode = true. Characters before the first
		/// letter are dropped.
		/// </summary>
		public CONTROL_VALUE GET_ControlValue()
		{
			string szControlValue=new string(new char[4096]) ;
			
			AT_UHF_GET_ControlValue((byte)CONTROL_CODE.CTL_ALL,szControlValue);
			
			// If the 4096-character buffer comes back with no null, IndexOf returns -1 and
			// Substring throws.
			string szGetControlValue = szControlValue.Substring(0,szControlValue.IndexOf('\0'));

			CONTROL_VALUE cv=new CONTROL_VALUE() ;

			System.Collections.ArrayList		arrCharIndex=new System.Collections.ArrayList() ;	
			// The position of each letter is recorded as the loop reaches it, so a letter that
			// appears more than once gets one entry for each occurrence.
			int pos=0 ;
			foreach(char ch in szGetControlValue)
			{				
				if(System.Char.IsLetter(ch))
				{
					arrCharIndex.Add(pos);
				}
				pos++ ;
			}

			// The last letter's token runs to the end of the string; every other token stops just
			// before the next letter's position.
			System.Collections.ArrayList arrCtrlValues=new System.Collections.ArrayList() ;
			for(int i=0 ; i < arrCharIndex.Count;i++)
			{
				if(i==arrCharIndex.Count-1)
				{				
					arrCtrlValues.Add(szGetControlValue.Substring((int)arrCharIndex[i],szGetControlValue.Length-(int)arrCharIndex[i]));
				}
				else
				{
					arrCtrlValues.Add(szGetControlValue.Substring((int)arrCharIndex[i],(int)arrCharIndex[i+1]-(int)arrCharIndex[i]));
				}
			}

			// A letter inside a value starts a new token, so a Version containing letters is cut
			// at its first letter. Letters with no case below, uppercase included, are skipped; a
			// repeated letter overwrites the earlier value.
			foreach(string str in arrCtrlValues)
			{

				switch(str.Substring(0,1))
				{						
					case "v":
						cv.Version=str.Substring(1,str.Length-1) ;
						break ;
					case "p":						
						// Convert.ToInt32 throws FormatException on an empty or non-numeric value,
						// which escapes GET_ControlValue for p, q, t, n and g.
						cv.Power=System.Convert.ToInt32(str.Substring(1,str.Length-1)) ;
						break ;
					case "q":
						cv.Qvalue=System.Convert.ToInt32(str.Substring(1,str.Length-1)) ;
						break ;
					// A value that fails to parse leaves ChState at all-false and sets CHNumber to
					// 0; an "n" token later in the reply would still overwrite CHNumber.
					case "r":
						try
						{
							cv.ChState=Parse_CH_State(System.Convert.ToInt32(str.Substring(1,str.Length-1))) ;
						}
						catch(Exception)
						{
							cv.CHNumber=0 ;
						}
						break ;
					case "t":
						cv.Timeout=System.Convert.ToInt32(str.Substring(1,str.Length-1)) ;
						break ;
					// Only the exact value "1" turns the flag on; any other value, including an
					// empty one, turns it off.
					case "c":
						if(str.Substring(1,str.Length-1).Equals("1"))
							cv.ContinueMode=true ;
						else
							cv.ContinueMode=false ;
						break ;
					// Codes with no case here (for example "5") leave Hopping at its default.
					case "f":
						string setvalue=str.Substring(1,str.Length-1) ;
						switch(setvalue)
						{
							case "0":
								cv.Hopping=HOPPING_CODE.KOREA_FHSS ;
								break ;
							case "1":
								cv.Hopping=HOPPING_CODE.KOREA_LBT ;
								break ;
							case "2":
								cv.Hopping=HOPPING_CODE.JAPAN_LBT ;
								break ;
							case "3":
								cv.Hopping=HOPPING_CODE.EURO_LBT ;
								break ;
							case "4":
								cv.Hopping=HOPPING_CODE.USA_FHSS ;
								break ;
							case "6":
								cv.Hopping=HOPPING_CODE.CHINA_FHSS ;
								break ;
							default:
								break ;
						}
						break ;
					case "b":
						if(str.Substring(1,str.Length-1).Equals("1"))
							cv.Buzzer=true ;
						else 
							cv.Buzzer=false ;
						break ;
					// "1" maps to 1; otherwise any value ending in "2" maps to 2, and everything
					// else, including an empty value, maps to 0.
					case "s":
						if(str.Substring(1,str.Length-1).Equals("1"))
							cv.SessionValue=1 ;
						else if(str.Substring(1,str.Length-1).EndsWith("2"))
							cv.SessionValue=2 ;
						else
							cv.SessionValue=0 ;
						break ;
					case"o":
						if(str.Substring(1,str.Length-1).Equals("1"))
							cv.HoppingOn=true ;
						else
							cv.HoppingOn=false ;
						break ;
					case "n":
						cv.CHNumber=System.Convert.ToInt32(str.Substring(1,str.Length-1)) ;
						break ;
					case "g":
						cv.LBT_Time=System.Convert.ToInt32(str.Substring(1,str.Length-1)) ;
						break ;
				}
			}

			return cv ;
		}
		public bool SET_QValue(uint QValue) 
		{
			return AT_UHF_SET_QValue(QValue) ;			
		}
		public bool SET_TimeOut(uint Timeout) 
		{
			return AT_UHF_SET_TimeOut(Timeout) ;
		}
		/// <summary>
		/// Sends its argument through the same native call as SET_TimeOut.
		/// </summary>
		public bool SET_ScanTime(uint Timeout) 
		{
			return AT_UHF_SET_TimeOut(Timeout) ;
		}
		public bool SET_PowerControl(uint PowerValue) 
		{
			return AT_UHF_SET_PowerControl(PowerValue) ;
		}
		public bool SET_BuzzerOnOff(bool bCode)
		{
			return AT_UHF_SET_BuzzerOnOff(bCode) ;
		}
		public bool SET_ContinueModeONOff(bool bCode) 
		{
			return AT_UHF_SET_ContinueModeONOff(bCode) ;
		}
		/// <summary>
		/// Sends the ASCII digit rather than the number: 1 becomes '1' (0x31) and 2 becomes '2'
		/// (0x32). Any other value returns false without calling the library.
		/// </summary>
		public bool SET_Session(uint SessionValue) 
		{
			byte bValue=0x00 ;
			if(SessionValue==1)
			{
				bValue=(byte)'1' ;
			}
			else if(SessionValue==2)
			{
				bValue=(byte)'2' ;
			}
			else
				return false ;
			 

			return AT_UHF_SET_Session(bValue) ;
		}

		/// <summary>
		/// Inverse of Parse_CH_State. Example: CH1 and CH3 set gives 1 + 4 = 5; all ten channels
		/// give 1023.
		/// </summary>
		public bool SET_LBT_CHState(CH_STATE State)
		{
			int iState=0x00 ;
			if(State.CH1) iState=iState+1 ;
			if(State.CH2) iState=iState+2 ;
			if(State.CH3) iState=iState+4 ;
			if(State.CH4) iState=iState+8 ;
			if(State.CH5) iState=iState+16 ;
			if(State.CH6) iState=iState+32 ;
			if(State.CH7) iState=iState+64 ;
			if(State.CH8) iState=iState+128 ;
			if(State.CH9) iState=iState+256 ;
			if(State.CH10) iState=iState+512 ;

			return AT_UHF_SET_LBT_CHState((uint)iState) ;
		}
		public bool SET_LBT_Time(uint LBT_Time) 
		{
			return AT_UHF_SET_LBT_Time(LBT_Time) ;
		}

		public bool SET_Default() 
		{
			return AT_UHF_SET_Default() ;
		}

		public bool PowerOnInit()
		{
			return AT_UHF_PowerOnInit() ;
		}
		public bool SET_CHNumber(uint CHNumber)
		{
			return AT_UHF_SET_CHNumber(CHNumber) ;					
		}
		public bool SET_HoppingONOFF(bool bCode)
		{
			return AT_UHF_SET_HoppingONOFF(bCode) ;			
		}
		#endregion

		#endregion

		#region "Sound"
		/// <summary>
		/// Resolves to the three-argument coredll import by argument count. The sound is
		/// asynchronous, so this returns immediately.
		/// </summary>
		public static void PlaySound(string fileName)
		{
			CUHFHost.PlaySound(fileName,IntPtr.Zero,(int)PlaySoundFlags.SND_FILENAME | (int)PlaySoundFlags.SND_ASYNC | (int)PlaySoundFlags.SND_NOSTOP); 
		}
		/// <summary>
		/// Plays the file at this fixed device path with the same asynchronous flags.
		/// </summary>
		public static void PlaySuccess()
		{
			CUHFHost.PlaySound("\\Windows\\Success.wav",IntPtr.Zero,(int)PlaySoundFlags.SND_FILENAME | (int)PlaySoundFlags.SND_ASYNC | (int)PlaySoundFlags.SND_NOSTOP); 			
		}
		public static void PlayFail()
		{
			CUHFHost.PlaySound("\\Windows\\fail.wav",IntPtr.Zero,(int)PlaySoundFlags.SND_FILENAME | (int)PlaySoundFlags.SND_ASYNC | (int)PlaySoundFlags.SND_NOSTOP); 				
		}
		#endregion
		#region "Control Done"

		/// <summary>
		/// Untargeted form of the call: null is passed for EPC. The caller's Result string goes to
		/// the native call unchanged, in the same way the other methods here pass a string for the
		/// library to fill.
		/// </summary>
		public AccessResult InventoryOnce_Done(string Result)
		{
			return AT_UHF_InventoryOnce_TagSelect_Done(Result,null) ;
		}
		public AccessResult InventoryOnce_TagSelect_Done(string Result,string EPC)
		{
			return AT_UHF_InventoryOnce_TagSelect_Done(Result,EPC) ;
		}

		/// <summary>
		/// Untargeted and password-less reads share the TagSelect_Done import, with null filled in
		/// for whichever of EPC and AccessPWD the overload omits.
		/// </summary>
		public AccessResult BankSelectRead_Done(string Result,MEMBANK_CODE MemBank,uint start,uint length)
		{
			return AT_UHF_BankSelectRead_TagSelect_Done(Result,(byte)MemBank,start,length,null,null) ;
		}
		public AccessResult BankSelectRead_Done(string Result,MEMBANK_CODE MemBank,uint start,uint length,string AccessPWD)
		{
			return AT_UHF_BankSelectRead_TagSelect_Done(Result,(byte)MemBank,start,length,null,AccessPWD) ;
		}
		public AccessResult BankSelectRead_TagSelect_Done(string Result, MEMBANK_CODE MemBank,uint start,uint length,string EPC)
		{
			return AT_UHF_BankSelectRead_TagSelect_Done(Result,(byte)MemBank,start,length,EPC,null) ;
		}
		public AccessResult BankSelectRead_TagSelect_Done(string Result, MEMBANK_CODE MemBank,uint start,uint length,string EPC,string AccessPWD)
		{
			return AT_UHF_BankSelectRead_TagSelect_Done(Result,(byte)MemBank,start,length,EPC,AccessPWD) ;
		}

		/// <summary>
		/// The write overloads follow the same pattern: null EPC for untargeted writes and null
		/// AccessPWD where no password is given.
		/// </summary>
		public AccessResult BankSelectWrite_Done(MEMBANK_CODE MemBank,uint start,string strWriteData)
		{
			return AT_UHF_BankSelectWrite_TagSelect_Done((byte)MemBank,start,strWriteData,null,null) ;
		}
		public AccessResult BankSelectWrite_Done(MEMBANK_CODE MemBank,uint start,string strWriteData,string AccessPWD)
		{
			return AT_UHF_BankSelectWrite_TagSelect_Done((byte)MemBank,start,strWriteData,null,AccessPWD) ;
		}
		public AccessResult BankSelectWrite_TagSelect_Done(MEMBANK_CODE MemBank,uint start,string strWriteData,string EPC)
		{
			return AT_UHF_BankSelectWrite_TagSelect_Done((byte)MemBank,start,strWriteData,EPC,null) ;
		}
		public AccessResult BankSelectWrite_TagSelect_Done(MEMBANK_CODE MemBank,uint start,string strWriteData,string EPC,string AccessPWD)
		{
			return AT_UHF_BankSelectWrite_TagSelect_Done((byte)MemBank,start,strWriteData,EPC,AccessPWD) ;
		}


		/// <summary>
		/// The lock, unlock, permalock and kill "_Done" forms below all use their TagSelect import
		/// with a null EPC when no tag is named.
		/// </summary>
		public AccessResult Lock_Done(bool kill_pwd,bool access_pwd,bool epc,bool tid,bool user,string AccessPassword)
		{
			return AT_UHF_Lock_TagSelect_Done(kill_pwd,access_pwd,epc,tid,user,AccessPassword,null) ;
		}
		public AccessResult Lock_TagSelect_Done(bool kill_pwd,bool access_pwd,bool epc,bool tid,bool user,string AccessPassword,string EPC)
		{
			return AT_UHF_Lock_TagSelect_Done(kill_pwd,access_pwd,epc,tid,user,AccessPassword,EPC) ;
		}
		public AccessResult UnLock_Done(bool kill_pwd,bool access_pwd,bool epc,bool tid,bool user,string AccessPassword)
		{
			return AT_UHF_UnLock_TagSelect_Done(kill_pwd,access_pwd,epc,tid,user,AccessPassword,null) ;
		}
		public AccessResult UnLock_TagSelect_Done(bool kill_pwd,bool access_pwd,bool epc,bool tid,bool user,string AccessPassword,string EPC)
		{
			return AT_UHF_UnLock_TagSelect_Done(kill_pwd,access_pwd,epc,tid,user,AccessPassword,EPC) ;
		}


		public AccessResult Permalock_Done(ActField ActionField,bool Secured,string AccessPassword)
		{
			return AT_UHF_Permalock_TagSelect_Done((byte)ActionField,Secured,AccessPassword,null) ;
		}
		public AccessResult Permalock_TagSelect_Done(ActField ActionField,bool Secured,string AccessPassword,string EPC)
		{
			return AT_UHF_Permalock_TagSelect_Done((byte)ActionField,Secured,AccessPassword,EPC) ;
		}

		public AccessResult TagKill_Done(string KillPassword)
		{
			return AT_UHF_TagKill_TagSelect_Done(KillPassword,null) ;
		}
		public AccessResult TagKill_TagSelect_Done(string KillPassword,string EPC)
		{
			return AT_UHF_TagKill_TagSelect_Done(KillPassword,EPC) ;
		}

		#region "Status Flag"
		/// <summary>
		/// Reads a null-terminated UTF-16 string at the pointer the library returns; nothing here
		/// frees that memory.
		/// </summary>
		public string GET_LAST_ERROR()
		{
			IntPtr pszError=AT_UHF_GET_LAST_ERROR() ;
			
			return Marshal.PtrToStringUni(pszError) ;
		}
		#endregion

		#endregion
		#endregion

		#region Messag Window calss
		/// <summary>
		/// Hidden CE message window that turns the library's posted messages into calls on the
		/// owning CUHFHost.
		/// </summary>
		internal class UHFMsgWnd:MessageWindow
		{
			private CUHFHost _uhf=null ;
			public UHFMsgWnd(CUHFHost uhf) 
			{
				_uhf=uhf ;
			}		
			/// <summary>
			/// Memory-data messages are split by WParam: 4 goes to ReadEPC, 0 to ReadMemoryData,
			/// and any other value is ignored. base.WndProc runs for every message, handled or not.
			/// </summary>
			protected override void WndProc(ref Message m)
			{
				//handle messages
				switch(m.Msg)
				{
					case CUHFHost.WM_UHF_GET_MEMORY_DATA:
						if(m.WParam.ToInt32()==4)
						{
							_uhf.ReadEPC() ;
						}
						else if(m.WParam.ToInt32()==0)
						{
							_uhf.ReadMemoryData() ;
						}
						break ;
					case CUHFHost.WM_UHF_GET_REPLY:
						_uhf.ReadReply() ;
						break;
				}		
				base.WndProc(ref m);
			}
		}		
		#endregion
	}
}
