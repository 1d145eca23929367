/*
 * Writes the current time, in sortable "s" format, to the UserSessions row matching the current
 * user's name and this HTTP session, through the user's default provider; it needs both a current
 * user and a session.
 */
using System;
using System.Web;
using Welririx.Core.License.Audit;
using Welririx.Core.Security;

namespace Welririx.Core
{
    /// <summary>Records the current user's activity on the user's session row.</summary>
    public static class UserAuditing
    {
        public static void Update(AuditType type)
        {
            var user = UserSecurityService.CurrentUser;
            user.UsersDefaultProvider.Execute("UPDATE UserSessions SET LastActivity = @p0 WHERE UserName = @p1 AND SessionId = @p2",
                DateTime.Now.ToString("s"), user.UserName, HttpContext.Current.Session.SessionID);
        }
    }
}
