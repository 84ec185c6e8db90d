/*
 * Passes a server call state and its matching additional device information to event handlers;
 * both properties stay settable after construction, so handlers can replace them.
 */
using System;
using belbeNex.Enumerations;
using belbeNex.Containers;

namespace belbeNex.Events
{
    public class GetAdditionalDeviceInformationEventArgs:EventArgs
    {
        public GetAdditionalDeviceInformationEventArgs(ServerCallbackEnum state, AdditionalDeviceInformation additionalDeviceInformation)
        {
            State = state;
            AdditionalDeviceInformation = additionalDeviceInformation;
        }

        public ServerCallbackEnum State { get; set; }

        public AdditionalDeviceInformation AdditionalDeviceInformation { get; set; }
    }
}
