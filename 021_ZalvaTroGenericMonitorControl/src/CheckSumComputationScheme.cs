namespace ZalvaTro.GenericMonitorControl
{
    /// <summary>
    /// How the check byte [CK] is computed over the checked bytes. The config reader stores an
    /// absent scheme as Unknown and the parser tests for NotDefined; both name the same value.
    /// </summary>
    public enum CheckSumComputationScheme
    {
        Unknown,
        NotDefined = Unknown,
        Sum,
        Xor
    }
}
