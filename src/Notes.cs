using static H5.Core.dom;
using Mosaik.Helpers;
using Mosaik.Schema;
using System.Threading.Tasks;
using UID;

namespace Mosaik.API
{
    public static class Notes
    {
        /// <summary>
        /// Adds a blank note, returns the uid of the note.
        /// </summary>
        /// <param name="relatedToUid"></param>
        public static Task<UID128> NewAsync(UID128 relatedToUid = null)
        {
            // No related note is sent as an empty relatedUID parameter.
            return REQ.New("notes", "new")
                       .WithParameter("relatedUID", relatedToUid is null ? "" : (string)relatedToUid)
                       .PutAsync<UID128>();
        }

        /// <summary>
        /// Deletes a note from the system, you also need to add it to the notes/recentlydeleted list for it to be removed.
        /// </summary>
        /// <param name="uid"></param>
        public static Task DeleteAsync(UID128 uid)
        {
            return REQ.New("notes", "delete")
                       .WithParameter("uid", uid)
                       .DeleteAsync();
        }

        /// <summary>
        /// Updates the title and content of a note.
        /// </summary>
        /// <param name="uid"></param>
        public static Task UpdateAsync(UID128 uid, string title, string html, string icon)
        {
            return REQ.New("notes", "update")
                       .WithBody(new NoteData
                       {
                           UID = uid,
                           Title = title,
                           HTML = html,
                           Icon = icon,
                       }).PostAsync();
        }

    }
}
