// Mosaik.Schema: files, previews, transcripts, folders and notes.
namespace Mosaik.Schema
{
    public class FileInfo
    {
    }

    public class AudioTranscript
    {
    }

    public enum PreviewType
    {
        None
    }

    public class FilePagesResponse
    {
    }

    public class Folder
    {
    }

    public class FoldersResponse
    {
    }

    public class NoteData
    {
        public UID128 UID { get; set; }
        public string Title { get; set; }
        public string HTML { get; set; }
    }
}
