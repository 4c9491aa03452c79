namespace ContentManager.DataModel
{
    /// <summary>
    /// How deployment sorts what a scheduled item references (<see cref="ScheduledContent.ContentKind"/>):
    /// library items of each kind are shipped with the deployment, templates are looked up among the
    /// templates, a template's regions and meta events ship nothing of their own.
    /// </summary>
    public enum ContentKind
    {
        Template,
        TemplateRegion,
        Image,
        Video,
        Audio,
        File,
        RSSFeed,
        LiveVideo,
        Stocks,
        Presentation,
        Widget,
        MetaEvent,
    }
}
