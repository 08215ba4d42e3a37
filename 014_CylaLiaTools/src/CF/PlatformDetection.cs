/*
 * Reports an emulator only when the OEM info exactly matches the emulator text.
 */
namespace CylaLia.Tools.CF
{
  public class PlatformDetection
  {
    private const string MicrosoftEmulatorOemValue = "Microsoft DeviceEmulator";

    public static bool IsEmulator ()
    {
      return PInvoke.GetOemInfo () == MicrosoftEmulatorOemValue;
    }
  }
}
