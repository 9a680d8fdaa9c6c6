/*
 * Integration tests for IApiFileService on the test host. They cover saving, upserting, deleting
 * and building metadata for files stored at root/folder/fileId, and serving them through the
 * apiFiles/{folder}/{id}/{ext} route. Each test gets a fresh host and temporary root from the base
 * class, because xUnit creates a new class instance for every test.
 */
using System;
using System.Net;
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;
using Jalvavik.Api.Core.Enums;
using Jalvavik.Api.Files.Dependency;
using Xunit;

namespace Jalvavik.Api.Files.Tests
{
    public class ApiFileServiceTests : ApiFilesTestBase
    {
        /// <summary>
        /// The allowed extensions list, with .exe left out so the refusal case can be tested.
        /// </summary>
        private static readonly string[] CAllowed = { ".txt", ".png" };

        /// <summary>
        /// Resolved from the host's container on each access.
        /// </summary>
        private IApiFileService Service => Get<IApiFileService>();

        [Fact]
        public async Task GetFile_ServesStoredFile_AndRejectsBadRequests()
        {
            var lSaved = await Service.SaveFileAsync(Upload("a.txt", "hello"), "docs", CAllowed);

            // FileUrl is relative, for example apiFiles/docs/{id}/.txt, and the test client's base
            // address resolves it.
            var lResponse = await Client.GetAsync(lSaved.MetaData.FileUrl);
            Assert.Equal(HttpStatusCode.OK, lResponse.StatusCode);
            // For the .txt segment the test expects text/plain.
            Assert.Equal("text/plain", lResponse.Content.Headers.ContentType.MediaType);
            Assert.Equal("hello", await lResponse.Content.ReadAsStringAsync());

            // The stored file exists, so only the unknown extension can cause this 400.
            var lUnknownExt = await Client.GetAsync($"apiFiles/docs/{lSaved.MetaData.FileId}/.zzz");
            Assert.Equal(HttpStatusCode.BadRequest, lUnknownExt.StatusCode);
            Assert.Equal("Extension .zzz not supported", await lUnknownExt.Content.ReadAsStringAsync());

            // A non-Guid id gives 400, while a well-formed but unknown Guid gives 404.
            Assert.Equal(HttpStatusCode.BadRequest, (await Client.GetAsync("apiFiles/docs/not-a-uuid/.txt")).StatusCode);
            Assert.Equal(HttpStatusCode.NotFound, (await Client.GetAsync($"apiFiles/docs/{Guid.NewGuid()}/.txt")).StatusCode);
        }

        [Fact]
        public async Task SaveFileAsync_WritesUnderNewId_AndRejectsInvalidUploads()
        {
            // The upper-case name "a.TXT" is accepted, and the URL carries the extension
            // lower-cased as .txt.
            var lSaved = await Service.SaveFileAsync(Upload("a.TXT", "hello"), "docs", CAllowed);

            Assert.Equal(ResponseErrorCode.Ok, lSaved.ErrorCode);
            Assert.True(Guid.TryParse(lSaved.MetaData.FileId, out _));
            Assert.Equal($"apiFiles/docs/{lSaved.MetaData.FileId}/.txt", lSaved.MetaData.FileUrl);
            // The content is stored under the bare Guid with no extension, at root/docs/{id}.
            Assert.Equal("hello", StoredText("docs", lSaved.MetaData.FileId));

            var lEmpty = await Service.SaveFileAsync(Upload("a.txt", ""), "docs", CAllowed);
            Assert.Equal((ResponseErrorCode.ValidationFailed, "Empty files are not allowed."), (lEmpty.ErrorCode, lEmpty.ErrorMessage));
            // MaxInputFileSizeMb is 1 in the base class, so 1024*1024+1 bytes is one byte over the
            // limit.
            Assert.Equal(ResponseErrorCode.ValidationFailed, (await Service.SaveFileAsync(Upload("a.txt", new byte[1024 * 1024 + 1]), "docs", CAllowed)).ErrorCode);
            Assert.Equal(ResponseErrorCode.ValidationFailed, (await Service.SaveFileAsync(Upload("a.exe", "x"), "docs", CAllowed)).ErrorCode);
            // The base class's IsValidFolder refuses "secret", and save reports that as
            // ValidationFailed.
            Assert.Equal(ResponseErrorCode.ValidationFailed, (await Service.SaveFileAsync(Upload("a.txt", "x"), CRefusedFolder, CAllowed)).ErrorCode);
            // Only the first save wrote a file, and none of the four refused uploads added
            // another.
            Assert.Single(System.IO.Directory.GetFiles(System.IO.Path.Combine(RootPath, "docs")));
        }

        [Fact]
        public async Task UpsertFileAsync_RewritesFile_AndDeletesOnNullFile()
        {
            // Upsert takes an id chosen by the caller: the first call creates the file and the
            // second overwrites it.
            string lFileId = Guid.NewGuid().ToString();

            Assert.Equal(ResponseErrorCode.Ok, (await Service.UpsertFileAsync(lFileId, Upload("a.txt", "one"), "docs", CAllowed)).ErrorCode);
            Assert.Equal(ResponseErrorCode.Ok, (await Service.UpsertFileAsync(lFileId, Upload("a.txt", "two"), "docs", CAllowed)).ErrorCode);
            Assert.Equal("two", StoredText("docs", lFileId));

            // Passing a null file deletes the stored file and still reports Ok.
            Assert.Equal(ResponseErrorCode.Ok, (await Service.UpsertFileAsync(lFileId, null, "docs", CAllowed)).ErrorCode);
            Assert.Null(StoredText("docs", lFileId));
        }

        [Fact]
        public async Task DeleteFile_RemovesFile_AndRefusesBadFolderOrPath()
        {
            var lSaved = await Service.SaveFileAsync(Upload("a.txt", "hello"), "docs", CAllowed);

            Assert.Equal(ResponseErrorCode.Ok, Service.DeleteFile(lSaved.MetaData.FileId, "docs").ErrorCode);
            Assert.Null(StoredText("docs", lSaved.MetaData.FileId));

            // For delete, a refused folder gives InvalidConfiguration, unlike save, which gives
            // ValidationFailed.
            Assert.Equal(ResponseErrorCode.InvalidConfiguration, Service.DeleteFile(lSaved.MetaData.FileId, CRefusedFolder).ErrorCode);
            // An id holding a path segment such as "../x" is refused with ValidationFailed.
            Assert.Equal(ResponseErrorCode.ValidationFailed, Service.DeleteFile("../x", "docs").ErrorCode);
        }

        [Fact]
        public void ConstructFileMetadata_WritesNothing_AndMaxSizeOverridesOption()
        {
            var lUpload = Upload("a.png", new byte[1024 * 1024 + 1]);

            // With a null max size the 1 MB option applies and the upload fails. Passing 2 raises
            // the limit, so the same upload passes.
            Assert.Equal(ResponseErrorCode.ValidationFailed, Service.ConstructFileMetadata(lUpload, "images", null, CAllowed, "id1").ErrorCode);

            var lResult = Service.ConstructFileMetadata(lUpload, "images", 2, CAllowed, "id1");
            Assert.Equal(ResponseErrorCode.Ok, lResult.ErrorCode);
            Assert.Equal("apiFiles/images/id1/.png", lResult.MetaData.FileUrl);
            // The metadata, FilePath included, is computed, but no file is written.
            Assert.False(System.IO.File.Exists(lResult.MetaData.FilePath));
        }

        [Fact]
        public void GetFileIdFromStandardUrlPath_ReadsIdOfFileUrl()
        {
            // A leading slash is accepted, and the id is the segment after the folder.
            Assert.Equal("id1", ApiFilePathHelper.GetFileIdFromStandardUrlPath("/apiFiles/docs/id1/.txt"));
            // A different first segment gives null, and so does a path with no extension segment.
            Assert.Null(ApiFilePathHelper.GetFileIdFromStandardUrlPath("other/docs/id1/.txt"));
            Assert.Null(ApiFilePathHelper.GetFileIdFromStandardUrlPath("apiFiles/docs/id1"));
        }

        [Fact]
        public void AddApiFileSupport_WithoutOptions_Throws()
        {
            // Registering without an options callback throws at once.
            Assert.Throws<InvalidOperationException>(() => new ServiceCollection().AddApiFileSupport(null));
        }
    }
}
