/*
 * Runs a web host that stores uploads under one configured root folder, exposes an upload endpoint
 * that returns the save result as JSON, and maps any controllers registered by the file library.
 */
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;
using Jalvavik.Api.Files;
using Jalvavik.Api.Files.Dependency;

var lBuilder = WebApplication.CreateBuilder(args);

// Setting FilesRoot (or the environment variable FilesRoot): where the uploads are stored.
string lRootPath = lBuilder.Configuration["FilesRoot"] ?? System.IO.Path.Combine(System.IO.Directory.GetCurrentDirectory(), "files");

// The lambda ignores its folder argument and gives every folder the same root.
lBuilder.Services.AddApiFileSupport(options => options.GetRootPath = folder => lRootPath);

var lApp = lBuilder.Build();

lApp.MapPost("upload/{folder}", async (string folder, IFormFile file, IApiFileService fileService) =>
{
    var lResult = await fileService.SaveFileAsync(file, folder, new[] { ".txt", ".png" });

    // ErrorCode is sent as its enum name, such as "Ok", not as a number.
    return Results.Json(new { ErrorCode = lResult.ErrorCode.ToString(), lResult.ErrorMessage, lResult.MetaData });
}).DisableAntiforgery();

lApp.MapControllers();

lApp.Run();
