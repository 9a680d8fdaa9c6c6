/*
 * Outcome codes that the file services return with each result.
 */
namespace Jalvavik.Api.Core.Enums
{
    public enum ResponseErrorCode
    {
        Ok,
        Success,
        ValidationFailed,
        BadRequest,
        NotFound,
        InvalidConfiguration,
        ServerError
    }
}
