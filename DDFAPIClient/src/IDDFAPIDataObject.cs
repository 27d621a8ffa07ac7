/*
 * Shared shape of API records: an id, three timestamp strings kept unparsed, and a write-only base
 * URL setter.
 */
namespace DDFAPIClient.jsonModels
{
    public interface IDDFAPIDataObject
    {

        int Id { get; set; }

        string CreatedAt { get; set; }

        string UpdatedAt { get; set; }

        string DeletedAt { get; set; }
        string SourceUrl { set; }
    }
}
