using System.Collections.Generic;
using System.Threading.Tasks;
using REQ = Mosaik.Helpers.REQ;
using Mosaik.Schema;
using Tesserae;

namespace Mosaik.API
{
    /// <summary>
    /// Client calls for front-end options, theme, tips and source display settings.
    /// </summary>
    public static class UI
    {
        /// <summary>
        /// Retrieves the current the front-end options.
        /// </summary>
        public static Task<SettingsHolder> GetOptions()
        {
            return
                REQ.New("ui", "options")
                .GetAsync<SettingsHolder>();
        }

        public static Task<FrontEndSettings> GetSettings()
        {
            return
                REQ.New("ui", "settings")
                .GetAsync<FrontEndSettings>();
        }

        /// <summary>
        /// Saves the current the front-end options.
        /// </summary>
        public static Task SaveOptions(SettingsHolder options)
        {
            return
                REQ.New("ui", "options")
                .WithBody(options)
                .PostAsync();
        }

        /// <summary>
        /// Sets the current theme (given by the formal name of the enum)
        /// </summary>
        public static Task SetTheme(PreferredTheme theme)
        {
            // The theme is sent by its enum name, so renaming an enum member changes the value the
            // server receives.
            return
                REQ.New("ui", "theme", "set")
                .WithParameter("theme", theme.ToString())
                .WithoutProgressBar()
                .PostAsync();
        }

        /// <summary>
        /// Gets a list of tips to display for the current user.
        /// </summary>
        public static Task<ReadOnlyArray<UserTips>> GetUserTipsToDisplay()
        {
            return
                REQ
                .New("ui", "display-tips")
                .GetAsync<ReadOnlyArray<UserTips>>();
        }

        /// <summary>
        /// Marks the specified tip as viewed.
        /// </summary>
        public static Task MarkUserTipAsViewed(UserTips tip)
        {
            // The tip is sent by its enum name, as with the theme.
            return
                REQ
                .New("ui", "display-tips", "viewed")
                .WithParameter("tip", tip.ToString())
                .PostAsync();
        }

        /// <summary>
        /// Gets a list the tips alreads shown for the current user.
        /// </summary>
        public static Task<ReadOnlyArray<UserTips>> GetUserTipsAlreadyShown()
        {
            return
                REQ
                .New("ui", "shown-tips")
                .GetAsync<ReadOnlyArray<UserTips>>();
        }

        public static Task SetWorkspaceSourcesDisplaySettings(Dictionary<string, SourceDisplaySetting> sourceDisplaySettings)
        {
            // Sends the whole dictionary in one body, keyed by source name; runs without the
            // progress bar.
            return REQ
                .New("ui", "source-display-setting", "set")
                .WithBody(sourceDisplaySettings)
                .WithoutProgressBar()
                .PostAsync();
        }
    }
}
