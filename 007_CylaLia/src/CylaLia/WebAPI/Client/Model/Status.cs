/*
 * Pairs an error code, defaulting to None, with a message.
 */
namespace CylaLia.WebAPI.Client.Model
{
  using System.ComponentModel;

  public class Status
  {
    [DefaultValue(ErrorCode.None)]
    public ErrorCode Code { get; set; }

    public string Message { get; set; }
  }
}
