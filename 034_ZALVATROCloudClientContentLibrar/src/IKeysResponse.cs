/*
 * Temporary storage credentials with bucket, region and expiry, fetched from the drive keys
 * endpoint and passed to the uploader.
 */
namespace ZALVATRO.CloudClient.ContentLibrary
{
    public interface IKeysResponse
    {
        string AccessKeyId { get; }

        string Bucket { get; }

        DateTime Expiration { get; }

        string Region { get; }

        string SecretAccessKey { get; }

        string SessionToken { get; }

        string S3Key { get; }
    }
}
