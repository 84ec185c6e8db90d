/*
 * Carries a server call state and, through the second constructor, a user object to event
 * handlers; the state-only constructor leaves User null.
 */
using System;
using belbeNex.Enumerations;
using belbeNex.Containers;

namespace belbeNex.Events
{
    public class GetUserEventArgs:EventArgs
    {
        public GetUserEventArgs(ServerCallbackEnum state)
        {
            State = state;
        }

        public GetUserEventArgs(ServerCallbackEnum state, User user)
        {
            State = state;
            User = user;
        }

        public ServerCallbackEnum State { get; set; }

        public User User { get; set; }
    }
}
