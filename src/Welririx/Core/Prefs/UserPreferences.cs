/*
 * Carries a user's interface flags and theme name as plain settable values, with no loading or
 * checks of its own.
 */
namespace Welririx.Core.Prefs
{
    /// <summary>The user's ease-of-use settings, from the Users table.</summary>
    public class UserPreferences
    {
        public bool DisableTooltips { get; set; }
        public bool HeaderHidden { get; set; }
        public bool MenuCollapse { get; set; }
        public bool OpenNewWindows { get; set; }
        public bool ShowDeveloperTools { get; set; }
        public string Theme { get; set; }
    }
}
