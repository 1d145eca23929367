namespace Welririx.Core.Prefs
{
    /// <summary>The preferences an applet keeps for one page.</summary>
    public class PreferenceSet
    {
    }
}
