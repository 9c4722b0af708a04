/*
 * Reads folder structure from the folder path: the parent tree, the direct subfolders, and the
 * path of folders from a given folder.
 */
using Mosaik.Helpers;
using Mosaik.Schema;
using Tesserae;

namespace Mosaik.API
{
    public static class Folder
    {
        /// <summary>
        /// toRoot is added only through WithParameterIfNotEmpty, so leaving it null sends no such
        /// parameter.
        /// </summary>
        public static Task<FoldersResponse> GetFolderTree(UID128 folderUID, UID128 toRoot = null) { return REQ.New("folder", "parent", folderUID).WithParameterIfNotEmpty("toRoot", toRoot).GetAsync<FoldersResponse>(); }

        public static Task<ReadOnlyArray<Mosaik.Schema.Folder>> GetSubFolders(UID128 folderUID) { return REQ.New("folder", "sub", folderUID).GetAsync<ReadOnlyArray<Mosaik.Schema.Folder>>(); }

        public static Task<ReadOnlyArray<Mosaik.Schema.Folder>> GetFolderPath(UID128 folderUID, UID128 toRoot = null) { return REQ.New("folder", "path", folderUID).WithParameterIfNotEmpty("toRoot", toRoot).GetAsync<ReadOnlyArray<Mosaik.Schema.Folder>>(); }
    }
}
