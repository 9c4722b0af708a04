namespace Mosaik
{
    /// <summary>
    /// The signed-in user, set by the host page after sign-in.
    /// </summary>
    public static class CurrentUser
    {
        public static UID128 UID { get; set; }

        public static string BearerToken { get; set; }

        public static bool IsAdmin { get; set; }
    }
}
