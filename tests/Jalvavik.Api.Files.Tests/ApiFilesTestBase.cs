/*
 * Starts an in-memory ASP.NET Core host for each test instance, with file support bound to a
 * unique temporary root. It exposes the host's HTTP client and services, plus helpers that build
 * uploads and read stored files back. Dispose stops the host and deletes the root.
 */
using System;
using System.Net.Http;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.TestHost;
using Microsoft.Extensions.DependencyInjection;
using Jalvavik.Api.Files.Dependency;

namespace Jalvavik.Api.Files.Tests
{
    // A host joined as the example host joins the library: AddApiFileSupport, MapControllers, a temporary root folder.
    public abstract class ApiFilesTestBase : IDisposable
    {
        /// <summary>
        /// The only folder name that IsValidFolder refuses.
        /// </summary>
        protected const string CRefusedFolder = "secret";

        private readonly WebApplication _app;

        protected ApiFilesTestBase()
        {
            // A new Guid for each instance keeps tests from sharing stored files.
            RootPath = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "apifiles-" + Guid.NewGuid());

            var lBuilder = WebApplication.CreateBuilder();
            // Swaps Kestrel for the in-memory TestServer, so GetTestClient works and no port is
            // opened.
            lBuilder.WebHost.UseTestServer();
            lBuilder.Services.AddApiFileSupport(options =>
            {
                options.GetRootPath = folder => RootPath;
                options.IsValidFolder = folder => folder != CRefusedFolder;
                options.MaxInputFileSizeMb = 1;
            });

            _app = lBuilder.Build();
            _app.MapControllers();
            // The host must be started before GetTestClient is used. The wait is synchronous
            // because a constructor cannot await.
            _app.StartAsync().GetAwaiter().GetResult();
            Client = _app.GetTestClient();
        }

        protected string RootPath { get; }

        protected HttpClient Client { get; }

        protected T Get<T>()
        {
            return _app.Services.GetRequiredService<T>();
        }

        protected static IFormFile Upload(string fileName, string content)
        {
            return Upload(fileName, System.Text.Encoding.UTF8.GetBytes(content));
        }

        protected static IFormFile Upload(string fileName, byte[] content)
        {
            // The stream starts at offset 0 and spans the whole array, so an empty array gives a
            // zero-length upload.
            return new FormFile(new System.IO.MemoryStream(content), 0, content.Length, "file", fileName);
        }

        protected string StoredText(string folder, string fileId)
        {
            string lFilePath = System.IO.Path.Combine(RootPath, folder, fileId);

            // Null means no stored file, which is what the delete tests check for.
            return System.IO.File.Exists(lFilePath) ? System.IO.File.ReadAllText(lFilePath) : null;
        }

        public void Dispose()
        {
            // The host is disposed first, and then the whole root tree is removed recursively.
            _app.DisposeAsync().AsTask().GetAwaiter().GetResult();

            if (System.IO.Directory.Exists(RootPath))
            {
                System.IO.Directory.Delete(RootPath, true);
            }
        }
    }
}
