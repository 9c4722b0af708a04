/*
 * Wraps the AI search preferences and indexing status endpoints as tasks. It also pairs the
 * preferences getter and setter into a SettingSaver, so a settings view can load and save the same
 * object through one helper.
 */
using H5;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using UID;
using Mosaik.Schema;
using Mosaik.Core;
using Mosaik.Core.Shared;
using Mosaik.Helpers;

namespace Mosaik.API
{
    public static class AISearch
    {
        public static Task<AISearchPreferences> GetAISearchPreferences()
        {
            return REQ.New("aisearch", "preferences").GetAsync<AISearchPreferences>();
        }

        public static Task SetAISearchPreferences(AISearchPreferences preferences)
        {
            return Helpers.REQ.New("aisearch", "preferences")
                .WithBody(preferences)
                .PostAsync();
        }

        public static Task<AISearchStatus> GetAIIndexingStatus()
        {
            return REQ.New("aisearch", "get-ai-status").GetAsync<AISearchStatus>();
        }

        /// <summary>
        /// Passes the two methods as delegates, so the saver reads and writes through the same
        /// "preferences" segments.
        /// </summary>
        public static SettingSaver<AISearchPreferences> SettingSaver()
        {
            return new SettingSaver<AISearchPreferences>(
                GetAISearchPreferences,
                SetAISearchPreferences);
        }
    }
}
