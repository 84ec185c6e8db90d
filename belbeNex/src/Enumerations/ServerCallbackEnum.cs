/*
 * Outcome of a server call: Sucessfull 0, Failed 1, NoConnection 2, Unauthorized 3.
 */
namespace belbeNex.Enumerations
{
    public enum ServerCallbackEnum
    {
        Sucessfull = 0,
        Failed,
        NoConnection,
        Unauthorized
    }
}
