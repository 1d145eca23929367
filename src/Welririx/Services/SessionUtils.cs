using System.Web.SessionState;
using Welririx.Core.AccessControl;

namespace Welririx.Services
{
    /// <summary>Values that a session keeps in the user's database (table SessionValues).</summary>
    public static class SessionUtils
    {
        public static int DeleteAllDatabaseSessionValues(HttpSessionState session, IAccessUser user)
        {
            return user.UsersDefaultProvider.Execute("DELETE FROM SessionValues WHERE SessionId = @p0", session.SessionID);
        }
    }
}
