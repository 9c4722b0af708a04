/*
 * Wraps the clipboard endpoints under desktop/clipboard: reading and writing clipboard options,
 * copying, deleting or clearing entries, and copying images from a URL or a stored file. Each
 * method builds one request and returns its task without awaiting it.
 * SettingSaverForClipboardOptions pairs the get and set methods into one saver object.
 */
using Mosaik.Helpers;
using Mosaik.Schema;
using System.Threading.Tasks;
using UID;

namespace Mosaik.API
{
    public static partial class Desktop
    {
        /// <summary>
        /// The getter and setter are passed as method groups, so the saver loads options with GET
        /// and stores them with POST on the same clipboard path.
        /// </summary>
        public static SettingSaver<ClipboardOptions> SettingSaverForClipboardOptions()
        {
            return new SettingSaver<ClipboardOptions>(GetClipboardOptions, SetClipboardOptions);
        }

        public static Task<ClipboardOptions> GetClipboardOptions() => REQ.New("desktop", "clipboard").GetAsync<ClipboardOptions>();

        public static Task SetClipboardOptions(ClipboardOptions options)
        {
            return REQ.New("desktop", "clipboard").WithBody(options).PostAsync();
        }

        public static Task CopyToClipboard(UID128 uid)
        {
            return REQ.New("desktop", "clipboard", "copy")
                            .WithParameter("uid", uid.ToString())
                            .PostAsync();
        }

        public static Task DeleteClipboardItem(UID128 uid)
        {
            return REQ.New("desktop", "clipboard")
                            .WithParameter("uid", uid.ToString())
                            .DeleteAsync();
        }

        public static Task ClearClipboard()
        {
            return REQ.New("desktop", "clipboard", "clear").PostAsync();
        }

        public static Task CopyImageFromUrlToClipboard(string url, bool onlyAsImage = false)
        {
            // onlyAsImage is sent as bool.ToString(), so the only-image parameter carries "True"
            // or "False".
            return REQ.New("desktop", "clipboard", "copy-image-from-url")
                            .WithParameter("url", url)
                            .WithParameter("only-image", onlyAsImage.ToString())
                            .PostAsync();
        }

        public static Task CopyImageFromFileToClipboard(UID128 fileUID)
        {
            return REQ.New("desktop", "clipboard", "copy-image-from-file")
                            .WithParameter("fileUID", fileUID)
                            .PostAsync();
        }

        /// <summary>
        /// Unlike the other members, this returns the string from GetURL directly, with no Task and
        /// no await.
        /// </summary>
        public static string GetExtensionImage(string extension)
        {
            return REQ.New("desktop", "extension-icon")
                            .WithParameter("extension", extension)
                            .GetURL();
        }
    }
}
