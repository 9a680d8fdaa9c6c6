/*
 * The contract used by the controller and other callers for file storage. It covers opening a file
 * by id and folder, saving under a new id, upserting or deleting by id, and building metadata
 * without writing. Results carry an error code and message, with metadata only on success.
 */
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Jalvavik.Api.Core.Enums;

namespace Jalvavik.Api.Files
{
    public interface IApiFileService
    {
        System.IO.FileStream GetFile(string fileId, string folder);
        Task<(ResponseErrorCode ErrorCode, string ErrorMessage, ApiFileMetaData MetaData)> SaveFileAsync(IFormFile file, string folder, string[] allowedExtensions);

        Task<(ResponseErrorCode ErrorCode, string ErrorMessage, ApiFileMetaData MetaData)> UpsertFileAsync(string fileId, IFormFile file, string folder, string[] allowedExtensions);

        (ResponseErrorCode ErrorCode, string ErrorMessage) DeleteFile(string fileId, string folder);

        (ResponseErrorCode ErrorCode, string ErrorMessage, ApiFileMetaData MetaData) ConstructFileMetadata(IFormFile file, string folder, int? maxSizeMb, string[] allowedExtensions, string fileId);
    }
}
