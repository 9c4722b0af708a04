// Mosaik.Schema: settings, themes, tips and AI search preferences.
namespace Mosaik.Schema
{
    /// <summary>
    /// Declares no members of its own, as do SettingsHolder, SourceDisplaySetting, FrontEndSettings
    /// and both AI search types below.
    /// </summary>
    public class SettingsHolder : PlainObject
    {
    }

    public class Setting : PlainObject
    {
        public bool IsReadOnly { get; set; }
    }

    public class SourceDisplaySetting : PlainObject
    {
    }

    public class FrontEndSettings : PlainObject
    {
    }

    /// <summary>
    /// Names no values, and neither does UserTips below, so a field of either type starts at 0 and
    /// holds other numbers only by cast.
    /// </summary>
    public enum PreferredTheme
    {
    }

    public enum UserTips
    {
    }

    public class AISearchPreferences : PlainObject
    {
    }

    public class AISearchStatus : PlainObject
    {
    }
}
