namespace ZalvaTro.GenericMonitorControl
{
    /// <summary>
    /// The exchange of a set message and the exchange of the query that checked it. Either may be
    /// the default Exchange when that step did not happen.
    /// </summary>
    public struct SetAndGetExchangePair
    {
        public Exchange SetExchange { get; }
        public Exchange GetExchange { get; }

        public SetAndGetExchangePair(Exchange setExchange, Exchange getExchange)
        {
            SetExchange = setExchange;
            GetExchange = getExchange;
        }
    }
}
