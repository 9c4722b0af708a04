// Mosaik.Schema: files, previews, transcripts, folders and notes.
namespace Mosaik.Schema
{
    /// <summary>
    /// No typed members; all fields stay in the inherited Fields dictionary.
    /// </summary>
    public class FileInfo : PlainObject
    {
    }

    public class AudioTranscript : PlainObject
    {
    }

    public enum PreviewType
    {
        /// <summary>
        /// The single member has the value 0, so a default PreviewType is None.
        /// </summary>
        None
    }

    public class FilePagesResponse : PlainObject
    {
    }

    public class Folder : PlainObject
    {
    }

    public class FoldersResponse : PlainObject
    {
    }

    /// <summary>
    /// Four typed fields; anything else in a note stays in Fields.
    /// </summary>
    public class NoteData : PlainObject
    {
        public UID128 UID { get; set; }
        public string Title { get; set; }
        public string HTML { get; set; }
        public string Icon { get; set; }
    }
}
