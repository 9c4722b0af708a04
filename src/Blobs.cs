/*
 * Fetches a stored blob by its UID, either as a binary Blob or as text; both methods call the same
 * address.
 */
using Mosaik.Helpers;
using System.Threading.Tasks;
using UID;

namespace Mosaik.API
{
    public static class Blobs
    {
        public static Task<H5.Core.dom.Blob> GetAsync(UID128 uid)
        {
            var req = REQ.New("blob", uid);

            return req.GetBlobAsync();
        }

        public static Task<string> GetStringAsync(UID128 uid)
        {
            var req = REQ.New("blob", uid);

            return req.GetAsync();
        }
    }
}
