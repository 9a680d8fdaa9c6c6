/*
 * Serves a stored file to any caller. The extension in the route only picks the response content
 * type, while the file itself is found through the file service by id and folder.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Jalvavik.Api.Core.Abstract;
using Jalvavik.Api.Core.Response;
using Jalvavik.Api.Core.Validation;
using Jalvavik.Core.Extensions;

namespace Jalvavik.Api.Files.Controllers;

public class FilesController : ApiBaseController
{
    private readonly IFileService _fileService;

    public FilesController(IFileService fileService)
    {
        this._fileService = fileService;
    }

    [HttpGet("{folder}/{fileId}/{fileExt}")]
    [AllowAnonymous]
    public IActionResult GetFile(string folder, [Uuid] string fileId, string fileExt)
    {
        if (!fileExt.TryAsContentType(out var contentType))
        {
            return ApiControllerResponses.BadRequestResponse("Extension " + fileExt + " not supported");
        }

        var file = this._fileService.GetFile(fileId, folder);

        // The returned stream is handed to the file result, which disposes it after writing the
        // response.
        return file != null ? this.File(file, contentType) : ApiControllerResponses.NotFoundResponse("File " + fileId + " not found");
    }
}
