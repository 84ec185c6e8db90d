/*
 * Reports a server call state and, when the second constructor is used, a token key; the
 * state-only constructor leaves TokenKey as Guid.Empty.
 */
using System;
using belbeNex.Enumerations;

namespace belbeNex.Events
{
    public class GetAccessTokenEventArgs:EventArgs
    {
        public GetAccessTokenEventArgs(ServerCallbackEnum state)
        {
            State = state;
        }

        public GetAccessTokenEventArgs(ServerCallbackEnum state, Guid tokenKey)
        {
            State = state;
            TokenKey = tokenKey;
        }

        public Guid TokenKey { get; set; }

        public ServerCallbackEnum State { get; set; }
    }
}
