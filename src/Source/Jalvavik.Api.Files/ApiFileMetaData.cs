/*
 * Describes a validated upload: its id, lowercased dotted extension, disk path, served URL and
 * size in bytes.
 */
namespace Jalvavik.Api.Files
{
    public class ApiFileMetaData
    {
        public required string FileId { get; set; }
        public required string FileExt { get; set; }
        public required string FilePath { get; set; }
        public required string FileUrl { get; set; }
        public required long Size { get; set; }
    }
}
