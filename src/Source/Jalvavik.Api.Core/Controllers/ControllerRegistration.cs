/*
 * Adds MVC controller services and the assembly of TController as an application part, so
 * MapControllers finds that library's controllers.
 */
using Microsoft.Extensions.DependencyInjection;

namespace Jalvavik.Api.Core.Controllers
{
    public static class ControllerRegistration
    {
        public static IServiceCollection RegisterController<TController>(this IServiceCollection services)
        {
            services.AddControllers().AddApplicationPart(typeof(TController).Assembly);

            return services;
        }
    }
}
