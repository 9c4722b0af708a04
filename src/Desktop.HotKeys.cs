/*
 * Reads hotkey settings with GET from desktop/hotkeys and writes them with POST to the same path,
 * where the write returns a HotkeyStatus.
 */
using Mosaik.Helpers;
using Mosaik.Schema;
using System.Threading.Tasks;

namespace Mosaik.API
{
    public static partial class Desktop
    {
        public static Task<HotKeys> GetHotkeySettings()
        {
            return REQ.New("desktop", "hotkeys")
                .GetAsync<HotKeys>();
        }

        public static Task<HotkeyStatus> SetHotkeySettings(HotKeys hotkeys)
        {
            return REQ.New("desktop", "hotkeys")
                .WithBody(hotkeys)
                .PostAsync<HotkeyStatus>();
        }
    }
}
