/*
 * Stores, opens and deletes uploaded files under per-folder roots supplied by ApiFilesOptions.
 * Both save methods and ConstructFileMetadata go through ValidateFileForSave. It checks the
 * folder, emptiness, size and extension, picks the id, and confirms with IsInsideFolder that
 * root/folder/id stays inside the folder. It then creates the folder and returns metadata, and the
 * save methods write the form file to that path. GetFile and DeleteFile rebuild the same path and
 * apply the same containment check before touching disk. Files sit on disk under their bare id;
 * the extension appears only in metadata and the URL.
 */
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Options;
using Jalvavik.Api.Core.Enums;

namespace Jalvavik.Api.Files
{
    internal sealed class ApiFileService : IApiFileService
    {
        private readonly ApiFilesOptions _options;

        public ApiFileService(IOptions<ApiFilesOptions> options)
        {
            _options = options.Value;
        }

        public async Task<(ResponseErrorCode ErrorCode, string ErrorMessage, ApiFileMetaData MetaData)> SaveFileAsync(IFormFile file, string folder, string[] allowedExtensions)
        {
            // No fileId is passed, so validation generates a new Guid id and applies the
            // configured size limit.
            var lValidation = ValidateFileForSave(file, _options.MaxInputFileSizeMb, allowedExtensions, folder);

            if (lValidation.IsValid == false || lValidation.MetaData == null)
            {
                return (ResponseErrorCode.ValidationFailed, lValidation.ErrorMessage, null);
            }

            // Refuses to overwrite a file already present at the generated path.
            if (System.IO.File.Exists(lValidation.MetaData.FilePath))
            {
                return (ResponseErrorCode.ValidationFailed, "File already exists", null);
            }

            using (var stream = new System.IO.FileStream(lValidation.MetaData.FilePath, System.IO.FileMode.Create))
            {
                await file.CopyToAsync(stream);
            }

            return (ResponseErrorCode.Ok, "Success", lValidation.MetaData);
        }

        public async Task<(ResponseErrorCode ErrorCode, string ErrorMessage, ApiFileMetaData MetaData)> UpsertFileAsync(string fileId, IFormFile file, string folder, string[] allowedExtensions)
        {
            // A null file means removal. DeleteFile's code and message are passed through, and no
            // metadata is returned.
            if (file == null)
            {
                var result = DeleteFile(fileId, folder);

                return (result.ErrorCode, result.ErrorMessage, null);
            }

            // The caller's id is reused, so the path matches the file being replaced.
            var lValidation = ValidateFileForSave(file, _options.MaxInputFileSizeMb, allowedExtensions, folder, fileId);

            if (lValidation.IsValid == false || lValidation.MetaData == null)
            {
                return (ResponseErrorCode.ValidationFailed, lValidation.ErrorMessage, null);
            }

            // FileMode.Create truncates any existing file, so an upsert overwrites the stored
            // content in place.
            using (var stream = new System.IO.FileStream(lValidation.MetaData.FilePath, System.IO.FileMode.Create))
            {
                await file.CopyToAsync(stream);
            }

            return (ResponseErrorCode.Ok, "Success", lValidation.MetaData);
        }

        public System.IO.FileStream GetFile(string fileId, string folder)
        {
            // Null here reaches the controller as a not-found response.
            if (_options.IsValidFolder(folder) == false)
            {
                return null;
            }

            string lRootPath = _options.GetRootPath(folder);
            string lFolderPath = System.IO.Path.Combine(lRootPath, folder);
            string lFilePath = System.IO.Path.Combine(lFolderPath, fileId);

            // Rejects folders or ids that resolve elsewhere. With root "/data" and folder "docs",
            // the id "../x" gives "/data/docs/../x". GetFullPath turns that into "/data/x", which
            // is not under "/data/docs/".
            if (IsInsideFolder(lRootPath, lFolderPath) == false || IsInsideFolder(lFolderPath, lFilePath) == false)
            {
                return null;
            }

            if (System.IO.File.Exists(lFilePath))
            {
                // The stream opens read-only with shared read, so several readers can open the
                // same file. The caller owns the stream.
                return new System.IO.FileStream(lFilePath, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.Read);
            }

            return null;
        }

        public (ResponseErrorCode ErrorCode, string ErrorMessage) DeleteFile(string fileId, string folder)
        {
            if (_options.IsValidFolder(folder) == false)
            {
                return (ResponseErrorCode.InvalidConfiguration, "Invalid folder, check configuration!");
            }

            string lRootPath = _options.GetRootPath(folder);
            string lFolderPath = System.IO.Path.Combine(lRootPath, folder);
            string lFilePath = System.IO.Path.Combine(lFolderPath, fileId);

            if (IsInsideFolder(lRootPath, lFolderPath) == false || IsInsideFolder(lFolderPath, lFilePath) == false)
            {
                return (ResponseErrorCode.ValidationFailed, "Invalid file path.");
            }

            // A missing file still returns Ok, so repeating a delete does not fail.
            if (System.IO.File.Exists(lFilePath))
            {
                System.IO.File.Delete(lFilePath);
            }

            return (ResponseErrorCode.Ok, "Success");
        }

        public (ResponseErrorCode ErrorCode, string ErrorMessage, ApiFileMetaData MetaData) ConstructFileMetadata(IFormFile file, string folder, int? maxSizeMb, string[] allowedExtensions, string fileId)
        {
            // A null maxSizeMb falls back to the configured limit. Nothing is written here, though
            // validation may still create the folder.
            var lValidation = ValidateFileForSave(file, maxSizeMb ?? _options.MaxInputFileSizeMb, allowedExtensions, folder, fileId);

            if (lValidation.IsValid == false || lValidation.MetaData == null)
            {
                return (ResponseErrorCode.ValidationFailed, lValidation.ErrorMessage, null);
            }

            return (ResponseErrorCode.Ok, "Success", lValidation.MetaData);
        }

        private (bool IsValid, string ErrorMessage, ApiFileMetaData MetaData) ValidateFileForSave(IFormFile file, int maxSizeMb, string[] allowedExtensions, string folder, string fileId = null)
        {
            if (_options.IsValidFolder(folder) == false)
            {
                return (false, "Invalid folder, check configuration!", null);
            }

            if (file == null || file.Length == 0)
            {
                return (false, "Empty files are not allowed.", null);
            }

            // The limit is in megabytes: with the default 2, anything over 2*1024*1024 = 2,097,152
            // bytes fails.
            if (file.Length > maxSizeMb * 1024 * 1024)
            {
                return (false, $"File too big max is {maxSizeMb} mb.", null);
            }

            // The extension keeps its dot and is lowercased, so "Report.PDF" gives ".pdf".
            // allowedExtensions entries must therefore be lowercase with the dot.
            string lFileExtension = System.IO.Path.GetExtension(file.FileName).ToLower();

            // A null list accepts any extension.
            if (allowedExtensions != null && allowedExtensions.Contains(lFileExtension) == false)
            {
                return (false, $"Extension not allowed for file {file.FileName}. Expected: ({string.Join(", ", allowedExtensions)})", null);
            }

            fileId = fileId == null ? System.Guid.NewGuid().ToString() : fileId;

            string lRootPath = _options.GetRootPath(folder);
            string lFolderPath = System.IO.Path.Combine(lRootPath, folder);

            // Containment is checked before the directory is created, so a rejected folder never
            // gets made.
            if (IsInsideFolder(lRootPath, lFolderPath) == false || IsInsideFolder(lFolderPath, System.IO.Path.Combine(lFolderPath, fileId)) == false)
            {
                return (false, "Invalid file path.", null);
            }

            if (System.IO.Directory.Exists(lFolderPath) == false)
            {
                System.IO.Directory.CreateDirectory(lFolderPath);
            }

            var lMetaData = new ApiFileMetaData
            {
                Size = file.Length,
                FileId = fileId,
                FileExt = lFileExtension,
                FilePath = System.IO.Path.Combine(lFolderPath, fileId),
                FileUrl = ApiFilePathHelper.CStandardFolderUrlPath.Replace("{folder}", folder).Replace("{fileId}", fileId).Replace("{fileExt}", lFileExtension)
            };

            return (true, "Success", lMetaData);
        }

        /// <summary>
        /// Both paths are resolved to absolute form, and the base is given a trailing separator
        /// before an ordinal prefix test. That way "/data/docs2/x" is not inside "/data/docs", and
        /// a path equal to the base itself is not inside either. Null or empty arguments resolve to
        /// the current directory.
        /// </summary>
        private static bool IsInsideFolder(string basePath, string path)
        {
            string lBase = System.IO.Path.GetFullPath(string.IsNullOrEmpty(basePath) ? "." : basePath);
            string lPath = System.IO.Path.GetFullPath(string.IsNullOrEmpty(path) ? "." : path);

            if (System.IO.Path.EndsInDirectorySeparator(lBase) == false)
            {
                lBase += System.IO.Path.DirectorySeparatorChar;
            }

            return lPath.StartsWith(lBase, System.StringComparison.Ordinal);
        }
    }
}
