/*
 * Integration tests for IFileService, which returns tuples of code, message and metadata. They
 * cover batch and single saves, updates of existing ids, deletes, and reading a stored file both
 * as a stream and through the Files controller route. Success is the code these tests expect, not
 * the Ok that IApiFileService reports.
 */
using System.Collections.Generic;
using System.Net;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Jalvavik.Api.Core.Enums;
using Xunit;

namespace Jalvavik.Api.Files.Tests
{
    public class FileServiceTests : ApiFilesTestBase
    {
        /// <summary>
        /// Only .txt is allowed, so d.exe makes the second batch fail.
        /// </summary>
        private static readonly string[] CAllowed = { ".txt" };

        private IFileService Service => Get<IFileService>();

        [Fact]
        public async Task SaveFilesAsync_WritesEveryFile_OrNone()
        {
            // The metadata list follows upload order: index 0 holds "one" and index 1 holds "two".
            var (lCode, _, lMetaData) = await Service.SaveFilesAsync(new List<IFormFile> { Upload("a.txt", "one"), Upload("b.txt", "two") }, "docs", CAllowed);

            Assert.Equal(ResponseErrorCode.Success, lCode);
            Assert.Equal("one", StoredText("docs", lMetaData[0].FileId));
            Assert.Equal("two", StoredText("docs", lMetaData[1].FileId));
            Assert.Equal($"apiFiles/docs/{lMetaData[1].FileId}/.txt", lMetaData[1].FileUrl);

            // One bad file refuses the whole batch, so the valid c.txt is not written either and
            // only the two earlier files remain.
            var lRefused = await Service.SaveFilesAsync(new List<IFormFile> { Upload("c.txt", "three"), Upload("d.exe", "four") }, "docs", CAllowed);
            Assert.Equal(ResponseErrorCode.BadRequest, lRefused.Item1);
            Assert.Equal(2, System.IO.Directory.GetFiles(System.IO.Path.Combine(RootPath, "docs")).Length);

            // An empty list counts as BadRequest, not as an empty success.
            Assert.Equal(ResponseErrorCode.BadRequest, (await Service.SaveFilesAsync(new List<IFormFile>(), "docs", CAllowed)).Item1);
        }

        [Fact]
        public async Task UpdateFileAsync_RewritesExistingId_MissingIdIsNotFound()
        {
            var lSaved = await Service.SaveFileAsync(Upload("a.txt", "one"), "docs", CAllowed);

            // Update keeps the same id and replaces the stored content.
            Assert.Equal(ResponseErrorCode.Success, (await Service.UpdateFileAsync(lSaved.Item3.FileId, Upload("a.txt", "two"), "docs", CAllowed)).Item1);
            Assert.Equal("two", StoredText("docs", lSaved.Item3.FileId));

            // Unlike upsert, updating an unknown id gives NotFound and creates nothing.
            Assert.Equal(ResponseErrorCode.NotFound, (await Service.UpdateFileAsync(System.Guid.NewGuid().ToString(), Upload("a.txt", "x"), "docs", CAllowed)).Item1);
        }

        [Fact]
        public async Task DeleteFileAndDeleteFiles_RemoveSavedFiles()
        {
            var (_, _, lMetaData) = await Service.SaveFilesAsync(new List<IFormFile> { Upload("a.txt", "one"), Upload("b.txt", "two"), Upload("c.txt", "three") }, "docs", CAllowed);

            // DeleteFile and DeleteFiles take metadata objects, not bare ids.
            Assert.Equal(ResponseErrorCode.Success, Service.DeleteFile(lMetaData[0], "docs").Item1);
            Assert.Null(StoredText("docs", lMetaData[0].FileId));

            Assert.Equal(ResponseErrorCode.Success, Service.DeleteFiles(new[] { lMetaData[1], lMetaData[2] }, "docs").Item1);
            Assert.Empty(System.IO.Directory.GetFiles(System.IO.Path.Combine(RootPath, "docs")));
        }

        [Fact]
        public async Task FilesController_ServesSavedFile_ReadOnly()
        {
            var lSaved = await Service.SaveFileAsync(Upload("a.txt", "hello"), "docs", CAllowed);
            // With the file marked read-only, the test checks that GetFile returns a stream that
            // cannot write.
            System.IO.File.SetAttributes(lSaved.Item3.FilePath, System.IO.FileAttributes.ReadOnly);

            using (var lStream = Service.GetFile(lSaved.Item3.FileId, "docs"))
            {
                // The stream is disposed inside the using block, before the HTTP request reads the
                // same file.
                Assert.False(lStream.CanWrite);
            }

            // This route is Files/{folder}/{id}/{ext}, with the extension given without a dot,
            // unlike the apiFiles URL.
            var lResponse = await Client.GetAsync($"Files/docs/{lSaved.Item3.FileId}/txt");

            Assert.Equal(HttpStatusCode.OK, lResponse.StatusCode);
            Assert.Equal("hello", await lResponse.Content.ReadAsStringAsync());
        }
    }
}
