/*
 * Gives names to the byte codes for reader settings, memory banks, tag-read modes and tag fields.
 * Also defines the result codes for tag access and a callback interface. The enums and the
 * interface don't refer to one another; their connection comes from the code that uses them.
 */
using System.IO.Ports;
namespace AT_UHF_NET
{
    /// <summary>
    /// Each region code is a single byte value in the range 0x30 to 0x37.
    /// </summary>
    public enum HOPPING_CODE
    {
        KOREA_FHSS = 0x30,
        KOREA_LBT = 0x31,
        JAPAN_LBT = 0x32,
        EURO_LBT = 0x33,
        USA_FHSS = 0x34,
        CHINA_FHSS = 0x36,
        JAPAN_NO_LBT = 0x37
    }

    public enum CONTROL_CODE
    {
        CTL_ALL = 0x61,
        CTL_POWER = 0x70,/* 'p' */
        CTL_QVALUE = 0x71,/* 'q' */
        CTL_TIMEOUT = 0x74,/* 't' */
        CTL_VERSION = 0x76,/* 'v' */
        CTL_CONTINUE = 0x63,/* 'c' */
        CTL_HOPPING = 0x66,/* 'f' */
        CTL_BUZZER = 0x62,/* 'b' */
    }

    public enum MEMBANK_CODE
    {
        BANK_RESERVED = 0x30,/* '0' */
        BANK_EPC = 0x31,/* '1' */
        BANK_TID = 0x32,/* '2' */
        BANK_USER = 0x33,/* '3' */
    }

    public enum UIDREAD_CODE
    {
        EPC_GEN2_ONE_TAG = 0x65,/* 'e' */
        EPC_GEN2_MULTI_TAG = 0x66,/* 'f' */
        EPC_GEN2_ONE_TAG_SELECT = 0x6a,/* 'j' */
        EPC_GEN2_MULTI_TAG_SELECT = 0x79,/* 'y' */
    }

    /// <summary>
    /// Each member is a separate bit, so several modes can be combined with bitwise OR and tested
    /// with AND.
    /// </summary>
    public enum ReportMode
    {
        WAIT_DONE = 0x01,
        ACCESS_EPC = 0x02,
        EXTENDED_INFORMATION = 0x04,
    }   

    /// <summary>
    /// OK is zero and every failure is a distinct negative value, so a caller can detect any
    /// failure with a result below zero.
    /// </summary>
    public enum AccessResult
    {
        OK = 0,
        NOT_CONNECTED = -1,
        NOT_DETECT = -2,
        ACCESS_ERROR = -3,
        NOT_OPENED = -4,
        INVALID_PARAMETER = -5,
        COMMAND_ERROR = -6,
        LOW_BATTERY = -7,
        Unknown = -8,
        NOT_SUPPORTED = -9,
        STOPPED = -10,
        POWER_OFF = -11
    }    

    public enum ActField
    {
        KillPWD = 0x01,
        AccessPWD = 0x02,
        EPC = 0x03,
        TID = 0x04,
        USER = 0x05,
    }    


    /// <summary>
    /// Implementers receive the data as strings, with one method each for general replies, memory
    /// contents and EPC values.
    /// </summary>
    public interface IUHFHost
    {
        void GetReply(string Reply);
        void GetMemoryData(string MemoryData);
        void GetAccessEPC(string EPC);
    }
}
