using System;
using System.Collections.Generic;
using System.Xml;

namespace Signage.Rss
{
    /// <summary>
    /// Reads a syndicated feed document (RSS 0.9x/2.0, RSS 1.0 RDF or Atom) into an
    /// <see cref="RssFeed"/>. Feed-level text fields are never null; an item's fields are null
    /// when the item lacks them. A document of no known format gives no items and an ErrorMessage.
    /// </summary>
    public class RssReader
    {
        private const string RdfNamespace = "http://www.w3.org/1999/02/22-rdf-syntax-ns#";
        private const string Rss10Namespace = "http://purl.org/rss/1.0/";
        private const string AtomNamespace = "http://www.w3.org/2005/Atom";
        private const string DublinCoreNamespace = "http://purl.org/dc/elements/1.1/";

        public RssFeed Retrieve(XmlDocument document)
        {
            var feed = new RssFeed
            {
                Title = string.Empty, Description = string.Empty, Link = string.Empty, Language = string.Empty,
                Copyright = string.Empty, Webmaster = string.Empty, PubDate = string.Empty, LastBuildDate = string.Empty,
                Category = string.Empty, Generator = string.Empty, Ttl = string.Empty, Rating = string.Empty,
                Skiphours = string.Empty, Skipdays = string.Empty, ManagingEditor = string.Empty,
                Items = new List<RssItem>()
            };

            var root = document?.DocumentElement;
            if (root == null)
            {
                feed.ErrorMessage = "The feed document is empty.";
                return feed;
            }

            var ns = new XmlNamespaceManager(document.NameTable);
            ns.AddNamespace("rdf", RdfNamespace);
            ns.AddNamespace("rss1", Rss10Namespace);
            ns.AddNamespace("atom", AtomNamespace);
            ns.AddNamespace("dc", DublinCoreNamespace);

            FeedType? type = TypeOf(root);
            switch (type)
            {
                case FeedType.Rss:
                    ReadChannel(root.SelectSingleNode("channel"), ref feed, null, ns);
                    foreach (XmlNode item in root.SelectNodes("channel/item"))
                        feed.Items.Add(ReadItem(item, null, ns));
                    break;

                case FeedType.Rdf:
                    ReadChannel(root.SelectSingleNode("rss1:channel"), ref feed, "rss1:", ns);
                    foreach (XmlNode item in root.SelectNodes("rss1:item", ns))
                        feed.Items.Add(ReadItem(item, "rss1:", ns));
                    break;

                case FeedType.Atom:
                    ReadAtom(root, ref feed, ns);
                    break;

                default:
                    feed.ErrorMessage = "Unknown feed format: root element \"" + root.Name + "\".";
                    break;
            }

            return feed;
        }

        private static FeedType? TypeOf(XmlElement root)
        {
            if (root.LocalName == "rss")
                return FeedType.Rss;
            if (root.LocalName == "RDF" && root.NamespaceURI == RdfNamespace)
                return FeedType.Rdf;
            if (root.LocalName == "feed" && root.NamespaceURI == AtomNamespace)
                return FeedType.Atom;
            return null;
        }

        private static void ReadChannel(XmlNode channel, ref RssFeed feed, string prefix, XmlNamespaceManager ns)
        {
            if (channel == null)
                return;

            feed.Title = Text(channel, prefix + "title", ns) ?? string.Empty;
            feed.Description = Text(channel, prefix + "description", ns) ?? string.Empty;
            feed.Link = Text(channel, prefix + "link", ns) ?? string.Empty;
            feed.Language = Text(channel, "language", ns) ?? Text(channel, "dc:language", ns) ?? string.Empty;
            feed.Copyright = Text(channel, "copyright", ns) ?? Text(channel, "dc:rights", ns) ?? string.Empty;
            feed.Webmaster = Text(channel, "webMaster", ns) ?? string.Empty;
            feed.PubDate = Text(channel, "pubDate", ns) ?? Text(channel, "dc:date", ns) ?? string.Empty;
            feed.LastBuildDate = Text(channel, "lastBuildDate", ns) ?? string.Empty;
            feed.Category = Text(channel, "category", ns) ?? string.Empty;
            feed.Generator = Text(channel, "generator", ns) ?? string.Empty;
            feed.Ttl = Text(channel, "ttl", ns) ?? string.Empty;
            feed.Rating = Text(channel, "rating", ns) ?? string.Empty;
            feed.Skiphours = Text(channel, "skipHours", ns) ?? string.Empty;
            feed.Skipdays = Text(channel, "skipDays", ns) ?? string.Empty;
            feed.ManagingEditor = Text(channel, "managingEditor", ns) ?? string.Empty;
        }

        private static RssItem ReadItem(XmlNode item, string prefix, XmlNamespaceManager ns)
        {
            return new RssItem
            {
                Title = Text(item, prefix + "title", ns),
                Description = Text(item, prefix + "description", ns),
                Link = Text(item, prefix + "link", ns),
                Author = Text(item, "author", ns) ?? Text(item, "dc:creator", ns),
                Comments = Text(item, "comments", ns),
                Pubdate = Text(item, "pubDate", ns) ?? Text(item, "dc:date", ns),
                Guid = Text(item, "guid", ns)
            };
        }

        private static void ReadAtom(XmlElement root, ref RssFeed feed, XmlNamespaceManager ns)
        {
            feed.Title = Text(root, "atom:title", ns) ?? string.Empty;
            feed.Description = Text(root, "atom:subtitle", ns) ?? string.Empty;
            feed.Link = AtomLink(root, ns) ?? string.Empty;
            feed.Copyright = Text(root, "atom:rights", ns) ?? string.Empty;
            feed.PubDate = Text(root, "atom:updated", ns) ?? string.Empty;
            feed.LastBuildDate = feed.PubDate;
            feed.Generator = Text(root, "atom:generator", ns) ?? string.Empty;

            foreach (XmlNode entry in root.SelectNodes("atom:entry", ns))
            {
                feed.Items.Add(new RssItem
                {
                    Title = Text(entry, "atom:title", ns),
                    Description = Text(entry, "atom:summary", ns) ?? Text(entry, "atom:content", ns),
                    Link = AtomLink(entry, ns),
                    Author = Text(entry, "atom:author/atom:name", ns),
                    Pubdate = Text(entry, "atom:published", ns) ?? Text(entry, "atom:updated", ns),
                    Guid = Text(entry, "atom:id", ns)
                });
            }
        }

        private static string AtomLink(XmlNode node, XmlNamespaceManager ns)
        {
            var link = node.SelectSingleNode("atom:link[@rel='alternate' or not(@rel)]/@href", ns);
            return link?.Value;
        }

        private static string Text(XmlNode node, string path, XmlNamespaceManager ns)
        {
            return node.SelectSingleNode(path, ns)?.InnerText;
        }
    }
}
