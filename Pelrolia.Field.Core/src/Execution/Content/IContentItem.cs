/*
 * Describes one piece of content by its category, local file path, file id, name and content type.
 */
namespace Pelrolia.Field.Core.Execution.Content
{
    public interface IContentItem
    {
        string Category { get; set; }
        string FilePath { get; set; }
        string FileId { get; set; }
        string FileName { get; set; }
        string ContentType { get; set; }
    }
}
