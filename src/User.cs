using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using static Mosaik.Helpers.REQ;
using Mosaik.Schema;
using Tesserae;
using UID;

namespace Mosaik.API
{
    /// <summary>
    /// Account calls for the current user and for users addressed by UID.
    /// </summary>
    public static class User
    {
        /// <summary>
        /// Set the languages of the current user
        /// </summary>
        /// <returns> a session token</returns>
        public static Task<string> SetPreferedLanguage(Language language)
        {
            // Returns the body as a string, documented as a new session token for the changed
            // language.
            return New("users", "language")
                .WithParameter("language", Languages.EnumToCode(language))
                .PostAsync();
        }

        /// <summary>
        /// Get available Languages 
        /// </summary>
        /// <returns>HashSet<Language></returns>
        public static HashSet<Language> GetAvailableLanguages()
        {
            // A new set is built on every call, so callers may change it without affecting others.
            return new HashSet<Language>
            {
                Language.calabresa_BR_pt,
                Language.english_GB_en,
                Language.finnish_FI_fi,
                Language.french_FR_fr,
                Language.german_DE_de,
                Language.hungarian_HU_hu,
                Language.indonesian_ID_id,
                Language.italian_IT_it,
                Language.japanese_JP_ja,
                Language.korean_KR_ko,
                Language.kurdish_Bad_ku,
                Language.lithuanian_LT_lt,
                Language.lusophone_BR_pt,
                Language.mocki_BR_mk,
                Language.portuguese_PT_pt,
                Language.russian_RU_ru,
                Language.spanish_ES_es,
                Language.turkish_TR_tr,
                Language.vietnamese_VN_vi,
                Language.klingon_KX_kx,
                Language.german_CH_de
            };
        }

        /// <summary>
        /// Creates a token, combining it with user specific callback URL, to be passed to
        /// the desktop app, so that the desktop app can generate a valid refresh token that can be used
        /// to generate session tokens.
        /// </summary>
        public static Task<string> GetDesktopRefreshToken(string serverURL)
        {
            // The server address is passed so the returned token can be combined with a
            // user-specific callback URL.
            return
                New("users", "user", "desktop-app-token")
                    .WithParameter("url", serverURL)
                    .PostAsync();
        }

        /// <summary>
        /// Returns the shareable preferences for the current user.
        /// </summary>
        public static Task<UserPreferencesShared> GetPreferences()
        {
            return New("users", "preferences")
                .GetAsync<UserPreferencesShared>();
        }

        /// <summary>
        /// Set the user preferences shared to the server.
        /// </summary>
        public static Task SetPreferences(UserPreferencesShared preferences)
        {
            return New("users", "preferences")
                .WithBody(preferences)
                .PostAsync();
        }

        public static SettingSaver<UserPreferencesShared> SettingSaverForUserPreferences()
        {
            // Ties loading and saving of shared preferences to GetPreferences and SetPreferences.
            return new SettingSaver<UserPreferencesShared>(GetPreferences, SetPreferences);
        }

        /// <summary>
        /// Make changes to the full name and email address
        /// </summary>
        public static Task UpdateUser(UID128 userUID, UserData userUpdate)
        {
            return New("users", "user", userUID)
                .WithBody(userUpdate)
                .PutAsync();
        }

        /// <summary>
        /// Makes changes to the user password.
        /// </summary>
        public static Task SetPassword(UID128 userUID, string newPassword)
        {
            // The new password is wrapped in a ProtectedPassword body rather than sent as a
            // parameter.
            return
                New("users", "user", userUID,"set", "password")
                    .WithBody(new ProtectedPassword() { NewPassword = newPassword})
                    .PutAsync();
        }

        /// <summary>
        /// Deletes a user by using its UID; requires admin privileges.
        /// </summary>
        public static Task DeleteUser(UID128 userUID)
        {
            return New("users", "user", userUID)
                .DeleteAsync();
        }

        /// <summary>
        /// Gets serialized photo of the user passed.
        /// </summary>
        public static Task<string> GetUserPhoto(UID128 uid)
        {
            return New("users", "user", uid, "photo", "public")
                .GetAsync();
        }

        public static Task SetUserPhoto(UID128 uid, H5.Core.dom.Blob blob)
        {
            return New("users", "user", uid, "photo")
                .WithBlob(blob: blob, field: "file")
                .PutAsync();
        }

        /// <summary>
        /// Updates the password for the user.
        /// </summary>
        public static async Task UpdateUserPassword(string username, string password, string newPassword)
        {
			// Current and new password travel together in an anonymous body, so the server can
			// check the old one first.
			var request = new
			{
				Username = username,
				Password = password,
				NewPassword = newPassword
			};

			await New("users", "password")
                .WithBody(request)
                .PutAsync();
        }
    }
}
