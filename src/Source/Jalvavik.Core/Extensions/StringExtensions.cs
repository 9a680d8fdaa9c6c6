/*
 * String helpers: a non-blank check, and a lookup of a file extension's MIME type in one
 * static-file mapping table that all calls share.
 */
using Microsoft.AspNetCore.StaticFiles;

namespace Jalvavik.Core.Extensions
{
    public static class StringExtensions
    {
        private static readonly FileExtensionContentTypeProvider _contentTypes = new FileExtensionContentTypeProvider();

        public static bool IsValidStr(this string value)
        {
            return string.IsNullOrWhiteSpace(value) == false;
        }

        public static bool TryAsContentType(this string fileExt, out string contentType)
        {
            contentType = null;

            if (IsValidStr(fileExt) == false)
            {
                return false;
            }

            // The mapping keys start with a dot, so "txt" becomes ".txt". The default provider
            // matches keys case-insensitively.
            string lExtension = fileExt.StartsWith('.') ? fileExt : "." + fileExt;

            return _contentTypes.Mappings.TryGetValue(lExtension, out contentType);
        }
    }
}
