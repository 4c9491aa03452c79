/*
 * Strategy kinds. Any is 0, the default, and StrategyInfo treats it as a wildcard.
 */
namespace ZalvaTro.Download.Cache
{
    public enum StrategyType
    {
        Any,
        App,
        AppConfiguration,
        Content,
        FileList,
        File,
        HtmlApp,
        Image,
        LiveData,
        Text,
        Xml
    }
}
