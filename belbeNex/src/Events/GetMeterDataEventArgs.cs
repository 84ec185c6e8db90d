/*
 * Carries a server call state and one device to event handlers; VirtualMeterActiveService passes a
 * null device whenever its call does not succeed.
 */
using System;
using belbeNex.Enumerations;
using belbeNex.Containers;

namespace belbeNex.Events
{
    public class GetMeterDataEventArgs:EventArgs
    {
        public GetMeterDataEventArgs(ServerCallbackEnum state, ApiDevice device)
        {
            State = state;
            Device = device;
        }

        public ServerCallbackEnum State { get; set; }

        public ApiDevice Device { get; set; }
    }
}
