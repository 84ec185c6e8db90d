/*
 * Registration start outcome: 0 means wait for action, 1 means wait for the device to connect.
 */
namespace belbeNex.Enumerations
{
    public  enum StartRegistrationResult
    {
        DeviceRegistrationStartedWaitForAction = 0,
        DeviceRegistrationFinishWaitForDeviceToConnect,
    }
}
