/*
 * Carries a server call state and a collection of devices to event handlers;
 * VirtualMeterActiveService passes null for the collection whenever its call fails or is refused.
 */
using System;
using belbeNex.Enumerations;
using belbeNex.Containers;
using System.Collections.Generic;

namespace belbeNex.Events
{
    public class GetMetersDataEventArgs:EventArgs
    {
        public GetMetersDataEventArgs(ServerCallbackEnum state, ICollection<ApiDevice> devices)
        {
            State = state;
            Devices = devices;
        }

        public ServerCallbackEnum State { get; set; }

        public ICollection<ApiDevice> Devices { get; set; }
    }
}
