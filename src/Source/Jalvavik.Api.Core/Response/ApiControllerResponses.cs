/*
 * Shortcuts that put a message in a 400 Bad Request or 404 Not Found action result, with the
 * message as the response body.
 */
using Microsoft.AspNetCore.Mvc;

namespace Jalvavik.Api.Core.Response
{
    public static class ApiControllerResponses
    {
        public static IActionResult BadRequestResponse(string message)
        {
            return new BadRequestObjectResult(message);
        }

        public static IActionResult NotFoundResponse(string message)
        {
            return new NotFoundObjectResult(message);
        }
    }
}
