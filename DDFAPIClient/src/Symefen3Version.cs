namespace DDFAPIClient.jsonModels
{
    /// <summary>
    /// Element type of DDFClient.Symefen3Versions; nothing fills or reads that list, so it has no members.
    /// </summary>
    public class Symefen3Version
    {
    }
}
