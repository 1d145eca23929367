/*
 * The kinds of activity that UserAuditing.Update is called for.
 */
namespace Welririx.Core.License.Audit
{
    public enum AuditType
    {
        UpdateOnUserActivity
    }
}
