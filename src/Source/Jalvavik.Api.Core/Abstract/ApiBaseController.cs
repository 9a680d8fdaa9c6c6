/*
 * Base for API controllers, each routed at its name minus "Controller".
 */
using Microsoft.AspNetCore.Mvc;

namespace Jalvavik.Api.Core.Abstract
{
    [ApiController]
    [Route("[controller]")]
    public abstract class ApiBaseController : ControllerBase
    {
    }
}
