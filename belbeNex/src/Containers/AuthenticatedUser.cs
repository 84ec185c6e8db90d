/*
 * Holds an authenticated user's access token as a single settable string.
 */
using System;

namespace belbeNex.Containers
{
  public class AuthenticatedUser
  {

    public String Access_Token
    {

      get;
      set;
    }


  }
}
