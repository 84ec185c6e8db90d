/*
 * Carries the outcome state of a server call together with a result of any type for event
 * handlers.
 */
using System;
using belbeNex.Enumerations;

namespace belbeNex.Events
{
    public class ApiEventArgs<T> : EventArgs
    {
        public ApiEventArgs(ServerCallbackEnum state, T result)
        {
            State = state;
            Result = result;
        }

        public ServerCallbackEnum State { get; set; }

        public T Result { get; set; }
    }
}
