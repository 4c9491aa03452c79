/*
 * Syndication feed formats: RSS, RDF or Atom.
 */
namespace Signage.Rss {
   public enum FeedType { 
      Rss,
      Rdf,
      Atom
   }
}
