/*
 * Empty body posted to the drive keys endpoint; it serializes to an empty JSON object.
 */
namespace ZALVATRO.CloudClient.ContentLibrary
{
    public class KeysRequest
    {
    }
}
