/*
 * Turns an XML document into events: each node matched by the format's XPath becomes one event,
 * filled from its child elements and attributes. ParsedDataFromStreamAsync loads the document, the
 * instance ParsedDataAsync passes the format settings and namespace manager to the static
 * overload, and that overload first applies an XSLT stylesheet when one is set. Compiled
 * stylesheets are kept for all instances in a dictionary in the default memory cache, keyed by a
 * hash of the stylesheet file and guarded by one static lock. Derived classes can replace the
 * format, set the namespace manager and override how child nodes fill an event.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Caching;
using System.Text;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Xsl;
using ContentManager.DataModel;
using ContentManager.Util;
using ZalvaTro.Download.Cache;
using ZalvaTro.Download.Context;
using ZalvaTro.Download.LiveData;
using ZalvaTro.Download.Markup;
using Newtonsoft.Json.Linq;

namespace ZalvaTro.Download.Parsers
{
   public class XmlDataParser : DataParser
   {
      /// <summary>
      /// Protected and writable so a derived class can switch to another format before the base
      /// parse runs.
      /// </summary>
      protected XmlDataFormat _format;
      private readonly IPlayerContext _context;
      private readonly IFileRetriever _fileRetriever;
      private readonly LiveDataContainer _container;

      // Since we now allow prefixed XPath expressions we have to make the
      //  NamespaceManager a member of this class so that it can be set
      //  from derived classes (particularly RssDataParser)
      private static readonly object _stylesheetLock = new object();
      private XmlNamespaceManager _xmlNsManager;

      #region Constructors

      /// <summary>
      /// Registers the code-pages encoding provider once per process, so documents declaring legacy
      /// code-page encodings can be decoded.
      /// </summary>
      static XmlDataParser()
      {
         Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
      }

      public XmlDataParser(XmlDataFormat format, IPlayerContext context, IFileRetriever fileRetriever = null)
      {
         _format = format;
         _context = context;
         _fileRetriever = fileRetriever;
         _container = new LiveDataContainer(context);
      }

      #endregion Constructors

      #region Properties

      protected XmlNamespaceManager NamespaceManager
      {
         get { return _xmlNsManager; }
         set { _xmlNsManager = value; }
      }

      #endregion Properties

      #region Private Methods

      #region XSLT Transformation

      /// <summary>
      /// Starts from the default settings and turns on the document() function and embedded
      /// scripts; the overload below uses this only for stylesheets that are files.
      /// </summary>
      public static XsltSettings CreateXsltSettings()
      {
         var settings = XsltSettings.Default;

         settings.EnableDocumentFunction = true;
         settings.EnableScript = true;

         return settings;
      }

      /// <summary>
      /// A stylesheet from a non-file location runs no scripts and no document function.
      /// </summary>
      public static XsltSettings CreateXsltSettings(bool isFile)
      {
         return isFile ? CreateXsltSettings() : XsltSettings.Default;
      }

      public static XmlResolver CreateStylesheetResolver()
      {
         return new XmlUrlResolver();
      }

      #endregion

      /// <summary>
      /// The static parse calls this through the parser instance, so an override replaces the
      /// child-node handling; the base version uses the format's attribute flag.
      /// </summary>
      protected virtual void PopulateEventFromChildNodes(XmlNode node, Event ev)
      {
         PopulateEventFromChildNodes(node, ev, _format.UseAttributes);
      }

      private static void PopulateEventFromChildNodes(XmlNode node, Event ev, bool useAttributes)
      {
         foreach (XmlNode child in node.ChildNodes)
         {
            // Each child's name maps to its full inner text, and with attributes on, its
            // attributes are stored as child name, "@", attribute name; for <title
            // lang="en">X</title> this gives title = X and title@lang = en.
            ev.SetValue(child.Name, child.InnerText);
            if (useAttributes)
            {
               PopulateEventFromAttributes(child.Name + "@", child, ev);
            }
         }
      }

      protected static void PopulateEventFromAttributes(string prefix, XmlNode node, Event ev)
      {
         if (node.Attributes != null)
         {
            foreach (XmlAttribute attr in node.Attributes)
            {
               ev.SetValue(prefix + attr.LocalName, attr.Value);
            }
         }
      }

      private static async Task<XmlDocument> TransformedDocumentAsync(XmlDocument doc, DynamicUrl originalStylesheet, IPlayerContext context, IFileRetriever fileRetriever)
      {
         XslCompiledTransform xslt = null;

         // resolve now; if there are dynamic parts to the path they will be resolved using context
         var stylesheet = DynamicUrlUtil.GetResolved(originalStylesheet, context);

         string path;

         // get hash code of xslt file to use as cache key 
         //  in case stylesheet name changes, such as in 
         //  the example of "Manage Views" where updating
         //  the view creates a new XSLT file on disk.
         bool isFile = DynamicUrlUtil.IsFile(stylesheet, context);
         // A file stylesheet is located through the context, falling back to its raw path; any
         // other location is fetched by the file retriever with a one-hour argument, so non-file
         // stylesheets need a retriever.
         if (isFile)
         {
            // path should've been found for us
            path = DynamicUrlUtil.FindFile(stylesheet, context);

            // but in case it wasn't found do the old default behavior
            if (string.IsNullOrEmpty(path))
            {
               path = stylesheet.Path;
            }
         }
         else
         {
            // non-file; use file retriever
            path = await fileRetriever.GetFileAsync(stylesheet, context, TimeSpan.FromHours(1));
         }
         string cacheKey;

         // compute key
         using (var stream = File.OpenRead(path))
         {
            // The key is a hash of the file's contents, not its name, so an edited stylesheet is
            // compiled again and identical files under different names share one compiled
            // transform.
            cacheKey = CryptNew.HashToString(CryptNew.HashValue(stream));
         }
         // The lock makes the lookup, the first creation of the shared dictionary and the
         // load-and-add one step, so two parsers never compile and add the same key at once.
         lock (_stylesheetLock)
         {
            var cache = MemoryCache.Default;
            var contents = cache["Xslts"] as IDictionary<string, XslCompiledTransform>;

            if (contents != null)
            {
               if (contents.ContainsKey(cacheKey))
               {
                  xslt = contents[cacheKey];
               }
            }
            else
            {
               contents = new Dictionary<string, XslCompiledTransform>();
               cache["Xslts"] = contents;
            }

            if (xslt == null)
            {
               xslt = new XslCompiledTransform();
               xslt.Load(path, CreateXsltSettings(isFile), CreateStylesheetResolver());
               contents.Add(cacheKey, xslt);
            }
         }

         StringBuilder transformedXml = new StringBuilder();

         using (XmlWriter writer = XmlWriter.Create(transformedXml))
         {
            // Render our final results to the string builder object...
            xslt.Transform(new XmlNodeReader(doc), writer);
         }
         // Create a new document to be returned...
         XmlDocument retVal = new XmlDocument();
         // The transform output is written as text and loaded again, so it must be a well-formed
         // XML document with one root element.
         retVal.LoadXml(transformedXml.ToString());

         return retVal;
      }

      #endregion

      #region DataParser Overrides

      public async virtual Task<List<Event>> ParsedDataAsync(XmlDocument doc)
      {
         return await ParsedDataAsync(doc, _format.Stylesheet, _format.XPath, _format.UseChildNodes, _format.UseAttributes, _context, _fileRetriever, _container, NamespaceManager, this);
      }

      public static async Task<List<Event>> ParsedDataAsync(XmlDocument doc, DynamicUrl stylesheet, string xpath, bool useChildNodes, bool useAttributes, IPlayerContext context, IFileRetriever fileRetriever, LiveDataContainer container, XmlNamespaceManager namespaceManager = null, XmlDataParser parser = null)
      {
         // Without a stylesheet the XPath runs on the document as loaded.
         if (!DynamicUrl.IsNullOrEmpty(stylesheet))
         {
            doc = await TransformedDocumentAsync(doc, stylesheet, context, fileRetriever);
         }

         var evaluator = new Evaluator();

         var events = new List<Event>();
         // The XPath is itself markup, evaluated against the container, so directives inside it
         // are replaced before selection starts at the document element.
         string injectedXpath = evaluator.Value(xpath, container);
         foreach (XmlNode node in doc.DocumentElement.SelectNodes(injectedXpath, namespaceManager))
         {
            var ev = new Event();
            if (useChildNodes)
            {
               // Without a parser instance the static child-node fill is used; with one, its
               // virtual method runs, so a derived class's handling applies.
               if (parser == null)
               {
                  PopulateEventFromChildNodes(node, ev, useAttributes);
               }
               else
               {
                  parser.PopulateEventFromChildNodes(node, ev);
               }
            }
            if (useAttributes)
            {
               // The matched node's own attributes are stored under their bare names, with no
               // prefix.
               PopulateEventFromAttributes(string.Empty, node, ev);
            }

            events.Add(ev);
         }
         return events;
      }

      public async override Task<List<Event>> ParsedDataFromStreamAsync(Stream urlStream)
      {
         // Only a seekable stream can be checked for zero length this way.
         if (urlStream.CanSeek && urlStream.Length == 0)
         {
            //no data - give back an empty list of events
            return new List<Event> { };
         }

         // With no resolver the loader fetches no external DTDs or entities.
         XmlDocument doc = new XmlDocument { XmlResolver = null };
         doc.Load(urlStream);

         return await ParsedDataAsync(doc);
      }


      #endregion DataParser Overrides
   }
}
