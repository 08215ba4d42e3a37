// Stand-in for NurApiDotNet.NurApiDll, the native call layer of the NUR RFID reader API (not available
// here). Only the call 016 NurApiException makes: the text for an error code. Written from that caller,
// which uses 16 for an error that carries no code of its own.
namespace NurApiDotNet
{
    public static class NurApiDll
    {
        public static string NurApiGetErrorMessage(int error)
        {
            switch (error)
            {
                case 0:
                    return "No error";
                case 16:
                    return "General error";
                default:
                    return "Unknown error";
            }
        }
    }
}
