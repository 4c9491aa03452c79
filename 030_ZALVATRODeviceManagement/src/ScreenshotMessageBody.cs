/*
 * Holds the credential fields carried in a screenshot message's upload or alternative body, in two
 * wire formats. The abstract base keeps the key, policy, security token and signature that both
 * formats share. ScreenshotMessageBodyV1 adds an access key id, and ScreenshotMessageBodyV2 adds
 * algorithm, bucket, credential and date. Each subclass's FromJson reads every field with
 * JsonUtil.GetNonEmptyString, and ScreenshotMessage picks the subclass from the message version.
 */
using ContentManager.Util;
using System.Net.Http;
using System.Text.Json;

#nullable enable

namespace ZALVATRO.DeviceManagement
{
    public abstract class ScreenshotMessageBody
    {
        protected ScreenshotMessageBody(string key, string policy, string securityToken, string signature)
        {
            Key = key;
            Policy = policy;
            SecurityToken = securityToken;
            Signature = signature;
        }

        public string Key { get; }

        public string Policy { get; }

        public string SecurityToken { get; }

        public string Signature { get; }
    }

    public class ScreenshotMessageBodyV1 : ScreenshotMessageBody
    {
        /// <summary>
        /// This constructor takes signature before securityToken, the reverse of the base order,
        /// and swaps them back in the base call. FromJson passes them in this constructor's order.
        /// </summary>
        private ScreenshotMessageBodyV1(string key, string policy, string signature, string securityToken, string awsAccessKeyId)
            : base(key, policy, securityToken, signature)
        {
            AwsAccessKeyId = awsAccessKeyId;
        }

        public string AwsAccessKeyId { get; }

        internal static ScreenshotMessageBodyV1 FromJson(JsonElement element)
        {

            // The V1 keys are lower case or dashed lower case, except "AWSAccessKeyId".
            string key = JsonUtil.GetNonEmptyString(element, "key");
            string policy = JsonUtil.GetNonEmptyString(element, "policy");
            string xAmzSecurityToken = JsonUtil.GetNonEmptyString(element, "x-amz-security-token");
            string signature = JsonUtil.GetNonEmptyString(element, "signature");
            string awsAccessKeyId = JsonUtil.GetNonEmptyString(element, "AWSAccessKeyId");

            return new ScreenshotMessageBodyV1(key, policy, signature, xAmzSecurityToken, awsAccessKeyId);
        }
    }

    public class ScreenshotMessageBodyV2 : ScreenshotMessageBody
    {
        private ScreenshotMessageBodyV2(string key, string policy, string securityToken, string signature, string bucket, string algorithm, string credential, string date)
            : base(key, policy, securityToken, signature)
        {
            Algorithm = algorithm;
            Bucket = bucket;
            Credential = credential;
            Date = date;
        }

        public string Algorithm { get; }

        public string Bucket { get; }

        public string Credential { get; }

        public string Date { get; }

        internal static ScreenshotMessageBodyV2 FromJson(JsonElement element)
        {
            string key = JsonUtil.GetNonEmptyString(element, "key");
            // The V2 keys for the shared fields differ from V1: "Policy", "X-Amz-Security-Token"
            // and "X-Amz-Signature" replace "policy", "x-amz-security-token" and "signature". Only
            // "key" is spelled the same in both formats.
            string policy = JsonUtil.GetNonEmptyString(element, "Policy");
            string xAmzSecurityToken = JsonUtil.GetNonEmptyString(element, "X-Amz-Security-Token");
            string signature = JsonUtil.GetNonEmptyString(element, "X-Amz-Signature");
            string algorithm = JsonUtil.GetNonEmptyString(element, "X-Amz-Algorithm");
            string bucket = JsonUtil.GetNonEmptyString(element, "bucket");
            string credential = JsonUtil.GetNonEmptyString(element, "X-Amz-Credential");
            string date = JsonUtil.GetNonEmptyString(element, "X-Amz-Date");

            // Arguments follow the V2 constructor order, which keeps the base order of
            // securityToken before signature.
            return new ScreenshotMessageBodyV2(key, policy, xAmzSecurityToken, signature, bucket, algorithm, credential, date);
        }
    }
}
