/*
 * Holds one static SingleSemaphoreSlim, created once and shared by internal callers.
 */
using Tesserae;

namespace Mosaik.API
{
    static class SettingsSaverLocker
    {
        internal static readonly SingleSemaphoreSlim OnlyOneSave = new SingleSemaphoreSlim();
    }
}
