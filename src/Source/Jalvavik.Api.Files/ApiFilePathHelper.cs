/*
 * Holds the route pieces for served files and reads the file id back out of a served path.
 */
using Jalvavik.Core.Extensions;

namespace Jalvavik.Api.Files
{
    public static class ApiFilePathHelper
    {
        public const string CStandardUrlRoot = "apiFiles";
        public const string CStandardFolderUrlSegment = "{folder}/{fileId}/{fileExt}";
        public const string CStandardFolderUrlPath = $"{CStandardUrlRoot}/{CStandardFolderUrlSegment}";

        public static string GetFileIdFromStandardUrlPath(string path)
        {
            if (!StringExtensions.IsValidStr(path))
            {
                return null;
            }

            path = path.Replace("\\", "/").Trim('/');
            string[] lFolders = path.Split('/');

            if (lFolders.Length < 4)
            {
                return null;
            }

            if (string.Equals(lFolders[0], CStandardUrlRoot, System.StringComparison.OrdinalIgnoreCase) == false)
            {
                return null;
            }

            // Segments run root, folder, id, extension. For "\apiFiles\docs\abc\.pdf" the
            // normalised, trimmed split gives four parts and this returns "abc". Fewer than four
            // parts, or a root other than apiFiles in any letter case, returns null.
            return lFolders[2];
        }
    }
}
