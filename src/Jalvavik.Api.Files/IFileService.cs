/*
 * Declares the disk file operations. Saves and updates return an error code, a message and the
 * metadata of written files. Reads hand back an open stream or null, and deletes report a code
 * with a message.
 */
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Jalvavik.Api.Core.Enums;

namespace Jalvavik.Api.Files;

public interface IFileService
{
    Task<(ResponseErrorCode, string, ApiFileMetaData)> SaveFileAsync(IFormFile file, string folder,
        string[] allowedExtensions);

    Task<(ResponseErrorCode, string, ApiFileMetaData[])> SaveFilesAsync(IList<IFormFile> files, string folder,
        string[] allowedExtensions);

    Task<(ResponseErrorCode, string, ApiFileMetaData)> UpdateFileAsync(string fileId, IFormFile file,
        string folder, string[] allowedExtensions);

    FileStream GetFile(string fileId, string folder);

    (ResponseErrorCode, string) DeleteFile(string fileId, string folder);

    (ResponseErrorCode, string) DeleteFile(ApiFileMetaData file, string folder);

    (ResponseErrorCode, string) DeleteFiles(ApiFileMetaData[] files, string folder);
}
