using ContentManager.Util;
using System;
using System.Xml.Serialization;


namespace ContentManager.DataModel
{
    /// <summary>
    /// XML include to support serialization of derived classes
    /// </summary>
    [XmlInclude(typeof(SyndicatedContent))]
    [Serializable()]    
    public class HtmlAppContent : HtmlContent, IUpdatable, IAlternateContentProvider
    {

        /// <summary>
        /// The parameterless constructor, which XML serialization needs, defaults to downloading
        /// the source.
        /// </summary>
        public HtmlAppContent() 
            : this(DeploymentBehavior.DownloadSource)
        {
        }
                
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="deploymentBehavior">Specifies the method by which to deploy the html content.</param>
        public HtmlAppContent(DeploymentBehavior deploymentBehavior)
            : base(deploymentBehavior)
        {
        }
 
    }
}
