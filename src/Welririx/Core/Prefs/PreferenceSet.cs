namespace Welririx.Core.Prefs
{
    /// <summary>The preferences an applet keeps for one page: by control id, the preference's type and value; as JSON text.</summary>
    public class PreferenceSet : JSONObject
    {
    }
}
