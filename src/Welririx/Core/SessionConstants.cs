namespace Welririx.Core
{
    /// <summary>Names of the values kept in the user's session.</summary>
    public static class SessionConstants
    {
        public const string CurrentUser = "CurrentUser";
        public const string SessionInitResult = "SessionInitResult";
        public const string LastRequestDateTime = "LastRequestDateTime";
        public const string LastRequestWindowID = "LastRequestWindowID";
        public const string LastPingWindowID = "LastPingWindowID";
    }
}
