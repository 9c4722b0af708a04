/*
 * Builds and sends file requests under the files path: download URLs and content, indexed text,
 * transcripts, file info and tokens, opening files or folders on the local machine, PDF preview
 * control, and deletion. Plain-text downloads share one static semaphore so that non-priority
 * fetches queue behind each other, while priority fetches skip the queue. The preview helpers turn
 * server failures into a None or false result instead of throwing.
 */
using H5;
using static H5.Core.dom;
using Mosaik.Helpers;
using Mosaik.Schema;
using Newtonsoft.Json;
using Tesserae;

namespace Mosaik.API
{
    public static class Files
    {
        /// <summary>
        /// Shared by every non-priority DownloadString call, which waits on it before its request
        /// and releases it in a finally block.
        /// </summary>
        static readonly SingleSemaphoreSlim _fetchTextContentLimit = new SingleSemaphoreSlim();

        /// <summary>
        /// Gets the raw file URL for a file, just a simple ASP URL that can be copied and put href or whatever. 
        /// </summary>
        public static string GetDownloadURL(UID128 fileUID, UID128 userUID) { return REQ.New("files", "file", fileUID, "download", userUID).GetURL(); }

        public static Task<string> GetIndexedText(UID128 fileUID) { return REQ.New("files", "file", fileUID, "indexed-text").GetAsync<string>(); }

        /// <summary>
        /// Fetches the transcript as raw JSON and deserializes it with Newtonsoft; a null or empty
        /// response yields null instead of a deserialization call.
        /// </summary>
        public static async Task<AudioTranscript> GetTranscript(UID128 fileUID)
        {
            var json = await REQ.New("files", "file", fileUID, "content", "transcript").GetAsync();

            if (string.IsNullOrEmpty(json))
                return null;

            return JsonConvert.DeserializeObject<AudioTranscript>(json);
        }

        public static Task<string> TryOpenLocalFolder(UID128 folderUID) { return REQ.New("files", "open-folder").WithParameter("uid", folderUID).PostAsync(); }
        public static Task<string> TryOpenLocalFolder(string folder) { return REQ.New("files", "open-folder").WithParameter("path", folder).PostAsync(); }

        public static Task<string> TryOpenFile(UID128 fileUID, bool reveal = false, bool tryUseDesktopApp = false, bool openWith = false) 
        { 
            return REQ.New("files", "open-file")
                .WithParameter("uid", fileUID)
                .WithParameter("reveal", reveal.ToString())
                .WithParameter("openWith", openWith.ToString())
                .WithParameter("tryUseDesktopApp", tryUseDesktopApp.ToString())
                .PostAsync(); 
        }

        /// <summary>
        /// The server wraps the path in a JsonValue, and only its Value is returned.
        /// </summary>
        public static async Task<string> GetFilePath(UID128 fileUID)
        {
            return (await REQ.New("files", "get-file-path")
                                    .WithParameter("uid", fileUID)
                                    .GetAsync<JsonValue<string>>()).Value;
        }

        public static Task<ReadOnlyArray<UID128>> EmailsInThread(UID128 fileUID) { return REQ.New("files", "email", "thead-emails", fileUID).GetAsync<ReadOnlyArray<UID128>>(); }

        /// <summary>
        /// With priority false the call waits on the semaphore for its turn and releases it even
        /// when the request throws; priority true neither waits nor releases, so it never touches
        /// the shared count.
        /// </summary>
        public static async Task<string> DownloadString(UID128 uid, Int32 maxLength = -1, bool priority = false)
        {
            if (!priority)
                await _fetchTextContentLimit.WaitAsync();

            try
            {
                // The download path embeds the current user's UID, in the same form as the path
                // GetDownloadURL builds.
                var req = REQ.New("files", "file", uid, "download", CurrentUser.UID);

                if (maxLength > 0)
                {
                    req.WithParameter("maxLength", maxLength.ToString());
                }

                return await req
                             .GetAsync();
            }
            finally
            {
                if (!priority)
                    _fetchTextContentLimit.Release();
            }
        }

        public static Task<FileInfo> DownloadFileInfo(UID128 uid) { return REQ.New("files", "file", uid, "info").GetAsync<FileInfo>(); }

        /// <summary>
        /// A response that is not a PreviewType name, or any exception, yields PreviewType.None, so
        /// callers never see an error from this check.
        /// </summary>
        public static async Task<PreviewType> NodeHasPdfOrHtmlPreview(UID128 nodeUID)
        {
            try
            {
                return Enum.TryParse(await REQ.New("files", "file", "pdfrender", nodeUID).GetAsync(), out PreviewType pt) ? pt : PreviewType.None;
            }
            catch
            {
                return PreviewType.None;
            }
        }

        public static Task CancelLivePreviewGeneration(UID128 nodeUID) { return REQ.New("files", "file", "pdfpreview", nodeUID).DeleteAsync(); }

        /// <summary>
        /// Any failure while starting the preview is reported as false rather than thrown.
        /// </summary>
        public static async Task<bool> TryTriggerLivePdfPreviewGeneration(UID128 nodeUID)
        {
            try
            {
                return (await REQ.New("files", "file", "pdfpreview", nodeUID).PostAsync<JsonValue<bool>>()).Value;
            }
            catch
            {
                return false;
            }
        }

        public static Task<string> DeleteFile(UID128 uid) { return REQ.New("files", "file", uid).DeleteAsync(); }

        public static Task<string> GetFileToken(UID128 uid) { return REQ.New("files", "file", uid, "token").GetAsync(); }
        
        public static Task<string> OpenParentFolder(UID128 uid) { return REQ.New("files", "file", uid, "open-parent-folder").GetAsync(); }
    }
}
