using ContentManager.DataModel;
using ZalvaTro.Download.Context;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Xml;

namespace ZalvaTro.Download.Parsers
{
   public class RssDataParser : XmlDataParser
   {

      public RssDataParser(RssDataFormat format, IPlayerContext context)
         : base(format, context, null)
      {
      }



      public override async Task<List<Event>> ParsedDataAsync(XmlDocument doc)
      {
         // Check if the document contains an RSS item node
         // Note that if more than one channel exists, we'll just use the first anyway in
         //  NameSpaceManagerFromNode.  So checking for XPath "//channel/item" wouldn't reall
         //  do us any good.  This single check should suffice here.
         if (doc.DocumentElement.SelectSingleNode("//channel/item") == null)
         {
            // Try Atom format
            var wellKnownNamesSpaceManager = new XmlNamespaceManager(new NameTable());
            wellKnownNamesSpaceManager.AddNamespace("atom", "http://www.w3.org/2005/Atom");
            if (doc.DocumentElement.SelectSingleNode("atom:entry", wellKnownNamesSpaceManager) != null)
            {
               _format = new RssDataFormat("atom:entry");
               NamespaceManager = wellKnownNamesSpaceManager;
            }
            else
            {
               // Try RDF format
               wellKnownNamesSpaceManager = new XmlNamespaceManager(new NameTable());
               wellKnownNamesSpaceManager.AddNamespace("rdf", "http://purl.org/rss/1.0/");
               if (doc.DocumentElement.SelectSingleNode("//rdf:item", wellKnownNamesSpaceManager) != null)
               {
                  _format = new RssDataFormat("//rdf:item");
                  NamespaceManager = wellKnownNamesSpaceManager;
               }
            }
         }

         return await base.ParsedDataAsync(doc);
      }

      protected override void PopulateEventFromChildNodes(System.Xml.XmlNode node, Event ev)
      {

         var htmlStripper = new HtmlStripper();

         foreach (XmlNode child in node.ChildNodes)
         {
            var value = child.InnerText;

            // special rule for descriptions....
            if (child.Name == "description")
            {
               // The raw HTML is kept under its own key before stripping. If stripping throws,
               // "description" also keeps the raw text.
               ev.SetValue("description-html", value);
               try
               {
                  value = htmlStripper.Process(value);
               }
               catch (Exception ex)
               {
                  Logging.Logger.Error("Unexpected exception while stripping HTML.", ex);
               }
            }

            if (_format.UseAttributes)
            {
               // Child attributes are stored as "child@attribute".
               PopulateEventFromAttributes(child.Name + "@", child, ev);
            }

            ev.SetValue(child.Name, value);

         }
      }
   }
}
