/*
 * Plain IContentItem holding an attachment's category, file location, id, name and content type.
 */
namespace Pelrolia.Field.Core.Execution.Content;
public class ContentItem : IContentItem
{
    public string Category { get; set; }

    public string FilePath { get; set; }

    public string FileId { get; set; }

    public string FileName { get; set; }

    public string ContentType { get; set; }
}
