namespace belbeNex.Containers
{
    /// <summary>
    /// The user that GetUserEventArgs carries; no member of it is read yet.
    /// </summary>
    public class User
    {
    }
}
