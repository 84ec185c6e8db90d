/*
 * Reports the state of a server call and, through the second constructor, a text message; when
 * only the state is given, Message stays null.
 */
using belbeNex.Enumerations;
using System;

namespace belbeNex.Events
{
    public class ServerCallEventArgs:EventArgs
    {
        
        public ServerCallEventArgs(ServerCallbackEnum state)
        {
            State = state;
        }

        public ServerCallEventArgs(ServerCallbackEnum state, string message)
        {
            State = state;
            Message = message;
        }

        public ServerCallbackEnum State { get; set; }

        public string Message { get; set; }
    }
}
