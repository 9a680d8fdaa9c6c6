/*
 * Configures the file service. Callbacks choose each folder's root directory and whether a folder
 * name is accepted, and a size limit caps uploads in megabytes.
 */
namespace Jalvavik.Api.Files
{
    public delegate string GetFolderRootPathHandler(string folder);

    public delegate bool IsValidFolderHandler(string folder);

    public class ApiFilesOptions
    {
        private GetFolderRootPathHandler _getRootPath;
        private IsValidFolderHandler _isValidFolder;

        /// <summary>
        /// There is no default root callback, so it must be set before the service builds any path.
        /// Assigning null throws.
        /// </summary>
        public GetFolderRootPathHandler GetRootPath
        {
            get { return _getRootPath; }
            set { _getRootPath = value ?? throw new System.ArgumentNullException(nameof(GetRootPath)); }
        }

        public IsValidFolderHandler IsValidFolder
        {
            // When no check is set, every folder is accepted.
            get { return _isValidFolder ?? IsValidFolderDefault; }
            set { _isValidFolder = value ?? throw new System.ArgumentNullException(nameof(IsValidFolder)); }
        }

        private bool IsValidFolderDefault(string folder)
        {
            return true;
        }

        public int MaxInputFileSizeMb { get; set; } = 2;
    }
}
