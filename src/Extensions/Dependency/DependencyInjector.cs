/*
 * Adds file support to a service collection. A null options callback throws before anything is
 * registered. Otherwise the callback is bound to ApiFilesOptions, IApiFileService and IFileService
 * are added as transient, and the files controller is registered.
 */
using System;
using Microsoft.Extensions.DependencyInjection;
using Jalvavik.Api.Core.Controllers;
using Jalvavik.Api.Files.Controllers;

namespace Jalvavik.Api.Files.Dependency
{
    public static class ApiInjectorExtension
    {
        public static IServiceCollection AddApiFileSupport(this IServiceCollection services, Action<ApiFilesOptions> options)
        {
            if(options == null)
            {
                throw new System.InvalidOperationException("options");
            }

            services.Configure(options);

            services.AddTransient<IApiFileService, ApiFileService>();
            services.AddTransient<IFileService, FileService>();

            var lConfig = new ApiFilesOptions();

            options(lConfig);

            services.RegisterController<ApiFilesController>();

            return services;
        }
    }
}
