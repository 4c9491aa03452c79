namespace ZalvaTro.Deploy.DeploymentProblems
{
    /// <summary>
    /// Named levels of <see cref="DeploymentProblem.Severity"/>, which runs from 0 to 10.
    /// </summary>
    public static class DeploymentProblemSeverity
    {
        /// <summary>
        /// The top severity: problems at this level stop the whole deployment.
        /// </summary>
        public const int Severe = 10;
    }
}
