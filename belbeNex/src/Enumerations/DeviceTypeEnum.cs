/*
 * Device platform kinds: UNKNOWN is 0, then ANDROID 1 and IOS 2.
 */
namespace belbeNex.Enumerations
{
  public enum DeviceTypeEnum
  {
    UNKNOWN = 0,
    ANDROID,
    IOS,
  }
}
