namespace Signage.Rss
{
    /// <summary>
    /// Texts the RSS players build in.
    /// </summary>
    internal static class Resources
    {
        /// <summary>
        /// The transform SyndicatedPlayer uses when the region names none: the item titles of an
        /// RSS 2.0, RSS 1.0 (RDF) or Atom feed as plain text, separated by a black circle.
        /// </summary>
        public const string DefaultRssTransform =
@"<xsl:stylesheet version=""1.0"" xmlns:xsl=""http://www.w3.org/1999/XSL/Transform""
    xmlns:rdf=""http://www.w3.org/1999/02/22-rdf-syntax-ns#""
    xmlns:rss1=""http://purl.org/rss/1.0/""
    xmlns:atom=""http://www.w3.org/2005/Atom"">
  <xsl:output method=""text"" encoding=""utf-8""/>
  <xsl:template match=""/"">
    <xsl:for-each select=""rss/channel/item | rdf:RDF/rss1:item | atom:feed/atom:entry"">
      <xsl:if test=""position() &gt; 1"">
        <xsl:text>  &#x25CF;  </xsl:text>
      </xsl:if>
      <xsl:value-of select=""normalize-space(title | rss1:title | atom:title)""/>
    </xsl:for-each>
  </xsl:template>
</xsl:stylesheet>";
    }
}
