/*
 * Stores uploaded form files on disk and reads or deletes them, each at the folder's configured
 * root, then the folder, then the file id. Every save passes one validation step that checks
 * folder, size and extension, fixes the id and returns metadata with the target path and URL
 * before anything is written. Batch saves validate all files before writing any.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Options;
using Jalvavik.Api.Core.Enums;

namespace Jalvavik.Api.Files;

internal sealed class FileService : IFileService
{
    private readonly ApiFilesOptions _options;

    public FileService(IOptions<ApiFilesOptions> options)
    {
        this._options = options.Value;
    }

    public async Task<(ResponseErrorCode, string, ApiFileMetaData)> SaveFileAsync(IFormFile file,
        string folder, string[] allowedExtensions)
    {
        // When validation fails nothing is written, and the validation message is passed back
        // unchanged.
        var (validation, validationMessage, metaData) =
            this.ValidateFileForSave(file, allowedExtensions, folder);

        if (!validation || metaData == null)
        {
            return (ResponseErrorCode.BadRequest, validationMessage, null);
        }

        // FileMode.Create makes a new file or truncates an existing one at the same path.
        await using var stream = new FileStream(metaData.FilePath, FileMode.Create);
        await file.CopyToAsync(stream);

        return (ResponseErrorCode.Success, "Success", metaData);
    }

    public async Task<(ResponseErrorCode, string, ApiFileMetaData[])> SaveFilesAsync(IList<IFormFile> files,
        string folder, string[] allowedExtensions)
    {
        var filesMetaData = new List<ApiFileMetaData>();
        var filesToSave = new List<(ApiFileMetaData, IFormFile)>();

        if (files is not { Count: > 0 })
        {
            return (ResponseErrorCode.BadRequest, "No file was uploaded.", Array.Empty<ApiFileMetaData>());
        }

        // This pass only validates. Returning on the first failure keeps every upload's content
        // off disk unless all files pass.
        foreach (var file in files)
        {
            var (validation, validationMessage, metaData) =
                this.ValidateFileForSave(file, allowedExtensions, folder);

            if (!validation || metaData == null)
            {
                return (ResponseErrorCode.BadRequest, validationMessage, Array.Empty<ApiFileMetaData>());
            }

            filesMetaData.Add(metaData);
            filesToSave.Add((metaData, file));
        }

        foreach (var (metaData, file) in filesToSave)
        {
            // Each stream is disposed at the end of its iteration, so only one target file is open
            // at a time.
            await using var stream = new FileStream(metaData.FilePath, FileMode.Create);
            await file.CopyToAsync(stream);
        }

        return (ResponseErrorCode.Success, "Success", filesMetaData.ToArray());
    }

    public async Task<(ResponseErrorCode, string, ApiFileMetaData)> UpdateFileAsync(string fileId,
        IFormFile file, string folder, string[] allowedExtensions)
    {
        // Passing the existing id makes validation reuse it instead of generating a new one, so
        // the path points at the stored file.
        var (validation, validationMessage, metaData) =
            this.ValidateFileForSave(file, allowedExtensions, folder, fileId);

        if (!validation || metaData == null)
        {
            return (ResponseErrorCode.BadRequest, validationMessage, null);
        }

        if (!File.Exists(metaData.FilePath))
        {
            return (ResponseErrorCode.NotFound, "File not found.", null);
        }

        await using var stream = new FileStream(metaData.FilePath, FileMode.Create);
        await file.CopyToAsync(stream);

        return (ResponseErrorCode.Success, "Success", metaData);
    }

    /// <summary>
    /// Returns null for a rejected folder or a missing file. Otherwise the caller owns the stream,
    /// which is opened for shared reading.
    /// </summary>
    public FileStream GetFile(string fileId, string folder)
    {
        if (!this._options.IsValidFolder(folder))
        {
            return null;
        }

        var path = this._options.GetRootPath(folder);

        // Uses the same layout as FilePath from validation. For example, root /data, folder docs
        // and id abc give /data/docs/abc, with no extension added.
        var file = Path.Combine(path, folder, fileId);

        return !File.Exists(file) ? null : new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.Read);
    }

    /// <summary>
    /// A missing file still counts as Success, so deleting twice gives the same result. Only an
    /// invalid folder fails.
    /// </summary>
    public (ResponseErrorCode, string) DeleteFile(string fileId, string folder)
    {
        if (!this._options.IsValidFolder(folder))
        {
            return (ResponseErrorCode.ServerError, "Invalid folder, check configuration!");
        }

        var path = this._options.GetRootPath(folder);

        var file = Path.Combine(path, folder, fileId);

        if (File.Exists(file))
        {
            File.Delete(file);
        }

        return (ResponseErrorCode.Success, "Success");
    }

    public (ResponseErrorCode, string) DeleteFile(ApiFileMetaData file, string folder)
    {
        return this.DeleteFile(file.FileId, folder);
    }

    /// <summary>
    /// Stops at the first failed delete. An empty array returns Success.
    /// </summary>
    public (ResponseErrorCode, string) DeleteFiles(ApiFileMetaData[] files, string folder)
    {
        foreach (var file in files)
        {
            var result = this.DeleteFile(file, folder);

            if (result.Item1 != ResponseErrorCode.Success)
            {
                return result;
            }
        }

        return (ResponseErrorCode.Success, "Success");
    }

    private (bool, string, ApiFileMetaData) ValidateFileForSave(IFormFile file,
        string[] allowedExtensions, string folder, string fileId = null)
    {
        if (!this._options.IsValidFolder(folder))
        {
            return (false, "Invalid folder, check configuration!", null);
        }

        if (file == null || file.Length == 0)
        {
            return (false, "Empty files are not allowed.", null);
        }

        // The limit is in megabytes, so a setting of 5 allows up to 5 * 1024 * 1024 = 5242880
        // bytes, and exactly that size is still accepted.
        if (file.Length > this._options.MaxInputFileSizeMb * 1024 * 1024)
        {
            return (false, $"File too big max is {this._options.MaxInputFileSizeMb} mb.",
                null);
        }

        // Path.GetExtension keeps the leading dot, so Photo.JPG yields .jpg. Allowed extensions
        // must be given in that lowercase dotted form to match.
        var fileExt = Path.GetExtension(file.FileName).ToLower();

        if (!allowedExtensions.Contains(fileExt))
        {
            return (false, "Extension not allowed for file " + file.FileName + ".", null);
        }

        fileId ??= Guid.NewGuid().ToString();

        var path = this._options.GetRootPath(folder);

        var folderPath = Path.Combine(path, folder);

        if (!Directory.Exists(folderPath))
        {
            Directory.CreateDirectory(folderPath);
        }

        // FilePath is the id alone with no extension, while the URL template gets the folder, the
        // id and the dotted extension substituted in.
        return (true, "Success", new ApiFileMetaData
        {
            FileId = fileId,
            FileExt = fileExt,
            FilePath = Path.Combine(folderPath, fileId),
            FileUrl = ApiFilePathHelper.CStandardFolderUrlPath.Replace("{folder}", folder).Replace("{fileId}", fileId).Replace("{fileExt}", fileExt),
            Size = file.Length
        });
    }
}
