/*
 * Holds the recognised placeholders as constant strings, each a name wrapped in braces.
 */
namespace ContentManager.DataModel
{
    /// <summary>
    /// Defines supported workflow message template tokens.
    /// </summary>
    public static class WorkflowMessageTemplateTokens
    {
        /// <summary>
        /// Being const, these values are compiled into callers, so changing one needs callers
        /// rebuilt.
        /// </summary>
        public const string ItemName = "{ItemName}";
        public const string SubmitterName = "{SubmitterName}";
        public const string ApproverName = "{ApproverName}";
        public const string NextApproverName = "{NextApproverName}";
        public const string Comments = "{Comments}";
    }
}
