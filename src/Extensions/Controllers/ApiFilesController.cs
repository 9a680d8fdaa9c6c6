/*
 * Serves stored files over anonymous HTTP GET. The route supplies folder, fileId and fileExt, and
 * the extension is mapped to a content type. The injected file service then opens the stream by id
 * and folder, and the result is either a file response or a not-found response.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Jalvavik.Api.Core.Abstract;
using Jalvavik.Api.Core.Response;
using Jalvavik.Api.Core.Validation;
using Jalvavik.Core.Extensions;

namespace Jalvavik.Api.Files.Controllers
{
    public class ApiFilesController : ApiBaseController
    {
        private readonly IApiFileService _fileService;

        public ApiFilesController(IApiFileService fileService)
        {
            _fileService = fileService;
        }

        [HttpGet(ApiFilePathHelper.CStandardFolderUrlSegment)]
        [AllowAnonymous]
        public IActionResult GetFile(string folder, [Uuid] string fileId, string fileExt)
        {
            // This runs before any disk access, so an unmapped extension returns 400 without
            // calling the service. The extension only picks the content type, because files are
            // stored under their id alone.
            if(fileExt.TryAsContentType(out string lContentType) == false)
            {
                return ApiControllerResponses.BadRequestResponse($"Extension {fileExt} not supported");
            }

            var lStream = _fileService.GetFile(fileId, folder);

            if (lStream != null)
            {
                return File(lStream, lContentType);
            }

            return ApiControllerResponses.NotFoundResponse($"File {fileId} not found");
        }
    }
}
