// Mosaik.Schema: settings, themes, tips and AI search preferences.
namespace Mosaik.Schema
{
    public class SettingsHolder
    {
    }

    public class Setting
    {
        public bool IsReadOnly { get; set; }
    }

    public class SourceDisplaySetting
    {
    }

    public class FrontEndSettings
    {
    }

    public enum PreferredTheme
    {
    }

    public enum UserTips
    {
    }

    public class AISearchPreferences
    {
    }

    public class AISearchStatus
    {
    }
}
