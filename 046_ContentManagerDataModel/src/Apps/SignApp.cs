using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using ContentManager.Util;

namespace ContentManager.DataModel.Apps
{
    /// <summary>
    /// Sign applications replace the old "movie" and "liveURL" media paradigm. Each applicatoin
    /// has a manifest describing the application and the paramters that can be configured for it.
    ///
    /// Within the DataModel namespace Sign Apps are named after presentation, rather than
    /// their class name, so you'll see "Content" and other bits here.. just be aware of it.
    /// </summary>
   [Serializable]
   public class SignApp : Content, ICategoryChild
   {
      private SignAppManifest? _manifest;
      private SignAppConfiguration? _configuration;

      // Each app may have its own store so we need to store the
      // store information with the instance.
      private DynamicUrl? _storeUrl;

      /// <summary>
      /// Creates an instance
      /// </summary>
      public SignApp() : base(DeploymentBehavior.CopySource)
      {
         // Start with the default.. that's the denormalized way to do this thing! But, it
         // means that a match on the values doesn't mean a match on content (a bad thing, because
         // a schedule would never be added), so we track the default instance too and check
         // for it accordingly.
         DefaultConfiguration = new SignAppConfiguration();

         InitializeConfiguration(DefaultConfiguration);
      }

       [ExternalProperty("property_name", ExternalPropertyAttribute.TabType.General, rank: 0, readOnly: true)]
       public override string Name
       {
          // Name comes only from the manifest. The setter discards its value, and the getter
          // returns null when there is no manifest.
          get { return _manifest?.Name!; }
          set { }
       }

       [ExternalProperty("property_description", ExternalPropertyAttribute.TabType.General, rank: 10, readOnly: true)]
       public override string? Description
       {
          // Same as Name: it comes from the manifest, and the setter discards its value.
          get { return _manifest?.Description; }
          set {}
       }

       [XmlIgnore]
       [ExternalProperty("property_updateInterval", ExternalPropertyAttribute.TabType.General, rank: 120, mode:"text")]
       public override TimeSpan UpdateInterval 
       {
          get
          {
             return base.UpdateInterval;
          }
          set
          {
             base.UpdateInterval = value;
          }
       }

       [XmlIgnore]
       public override TimeSpan DefaultDuration => TimeSpan.Zero;

      [ExternalProperty("property_appVersion", ExternalPropertyAttribute.TabType.General, rank: 20, readOnly: true)]
       public virtual string? Version
      {
         get
         {
            return _manifest?.Version;
         }
      }


      [XmlIgnore]
      [ExternalProperty("property_tags", ExternalPropertyAttribute.TabType.General, rank: 40, readOnly: true)]
       public virtual string []? Tags
      {
         get
         {
            return _manifest?.Tags;
         }
      }

      [XmlIgnore]
       [ExternalProperty("property_supportedResolutions", ExternalPropertyAttribute.TabType.General, rank: 50, readOnly: true)]
       public virtual SupportedResolution[]? SupportedResolutions
      {
         get
         {
            return _manifest?.SupportedResolutions;
         }
      }

      [XmlIgnore]
      [ExternalProperty("property_supportedAspectRatios", ExternalPropertyAttribute.TabType.General, rank: 60, readOnly: true)]
       public virtual SupportedAspectRatio[]? SupportedAspectRatios
     {
        get
        {
           return _manifest?.SupportedAspectRatios;
        }
     }
      [XmlIgnore]
     [ExternalProperty("property_supportedHardware", ExternalPropertyAttribute.TabType.General, rank: 70, readOnly: true)]
       public virtual string[]? SupportedHardware
     {
        get
        {
           return _manifest?.SupportedHardware;
        }
     }
      [XmlIgnore]
     [ExternalProperty("property_supportedPlatforms", ExternalPropertyAttribute.TabType.General, rank: 80, readOnly: true)]
       public virtual string[]? SupportedPlatforms
     {
        get
        {
           return _manifest?.SupportedPlatforms;
        }
     }

       protected override TimeSpan GetDefaultUpdateInterval()
       {
          // slightly weird, but the sign app cannot be deployed without being approved, which means
          // that all the manifests get indexed as part of every data refresh. We turn it off by default with
          // an update interval to get the performance back in line.
          return TimeSpan.FromHours(23.9);
       }

       public override bool IsApproved
       {
          get
          {
             // Approval depends only on the configuration's status, not on this item's own status.
             return Configuration.WorkflowStatus == ApprovalStatus.Approved;
          }
       }

      [ExternalProperty("property_manifest", ExternalPropertyAttribute.TabType.General, rank: 100, readOnly: true)]
      public virtual SignAppManifest? Manifest
      {
         get { return _manifest;}
         set
         {
            // Plain assignment without ProcessChange, unlike StoreUrl.
            _manifest = value;
         }
      }

      [XmlIgnore]
       public virtual string? ManifestXml
       {
          get
          {
             string? result = null;
             // Null with no manifest; otherwise the manifest as XML without the declaration
             // header.
             if (Manifest != null) // with no manifest there is no manifest XML..
             {
                var xs = new XmlSerializer<SignAppManifest>();
                result = xs.ToStringNoHeader(Manifest);
             }
             return result;
          }
          set
          {
             // Cleared first, so a null, empty or whitespace value leaves no manifest.
             _manifest = null;
             if (!string.IsNullOrWhiteSpace(value))
             {
                // The lenient reader is disposed after one parse.
                using (var xs = new LenientXmlSerializer<SignAppManifest>())
                {
                   _manifest = xs.FromString(value!);
                }
             }
          }
       }


      [ExternalProperty("property_location")]
      public override DynamicUrl? DynamicUrl 
      {
            get
            {
                return base.DynamicUrl;
            }

            set
            {
                base.DynamicUrl = value;
            }
        }

      [XmlIgnore]
      public override string? DurationVariableName
      {
         get => base.DurationVariableName;
         set => base.DurationVariableName = value;
      }

      [XmlIgnore]
      public override string? CategoryTag
      {
         get => base.CategoryTag;
         set => base.CategoryTag = value;
      }

      [XmlIgnore]
      public override IEnumerable<DynamicUrl>? AdditionalResources
      {
         get => base.AdditionalResources;
         set => base.AdditionalResources = value;
      }

      /// <summary>
      /// URL to use for the "store" for this app. If null, then the attempt is made to derive
      /// the auto update store location from the app location.. That will break if the app
      /// is in a node.js file, so make sure if you allow auto updates to enter a good
      /// store URL for an app in that configuration.
      /// </summary>
      public virtual DynamicUrl? StoreUrl
      {
         get { return _storeUrl; }
         set
         {
            // Passes Changed, so a new store URL raises the change notification.
            ProcessChange(ref _storeUrl, value, "Store URL", Changed);
         }
      }

      /// <summary>
      /// Deserialized version of the configuration (shouldn't be null even after denormalization with the 
      /// server protocol - perhaps our choice to utilize a container class that can be subclassed for
      /// specific applications differing from the "conventional" choice of container per application type).
      /// </summary>
      [XmlIgnore]
      public virtual SignAppConfiguration Configuration => _configuration!;


      /// <summary>
      /// Handles serializing the configuration, which is not itself serializable. It's stored as a string
      /// property (which is in turn, odd, wrapped within an XML envelope).
      /// </summary>
      [XmlElement("Configuration")]
      [ExternalProperty("property_appConfiguration")]
      public virtual SignAppConfiguration SerializableConfiguration
      {
         get { return _configuration!; }
         // Null falls back to the default. The object is kept, not copied, and gets this app as
         // its Parent.
         set { InitializeConfiguration(value ?? DefaultConfiguration); }
      }

      /// <summary>
      /// Handles serializing the Parameters property, whose type cannot be serialized via XML.
      /// </summary>
      public virtual SerializableDictionary<string, string>? SerializableParameters
      {
         // The getter returns null, so this is never written out.
         get { return null;}
         set
         {
            // Only applied while the configuration still equals the default; a configuration read
            // earlier keeps its own parameters.
            if (value != null && Configuration.Equals(DefaultConfiguration))
            {
               Configuration.SerializableParameters = value;
            }
         }
      }

      [XmlIgnore]
      public virtual string? DbSerializableParameters
      {
         get { return null;}
         set
         {
            if (!string.IsNullOrWhiteSpace(value) && Configuration.Equals(DefaultConfiguration))
            {
               Configuration.SetDbSerializableParameters(value);
            }
         }
      }

      /// <summary>
      /// If there are any parts that are user configurable then this is true.
      /// </summary>
      public virtual bool IsConfigurable
      {
         get
         {
            bool result= false;

            if (Manifest?.MetaParameters != null)
            {
               // True when at least one meta parameter is not Hidden. No manifest or no meta
               // parameters gives false.
               result = Manifest.MetaParameters.Any(mp => mp.Control != SignAppMetaParameter.ControlType.Hidden);
            }
            return result;
         }
      }

      public virtual bool HasContentReference(Guid contentIdToCheck)
      {
         return Configuration.HasContentReference(contentIdToCheck, Manifest?.MetaParameters);
      }

      public override bool RemoveContentReferences(Content content)
      {
         // Matches on content.UniqueId and returns whatever the configuration reports.
         return Configuration.RemoveContentReference(content.UniqueId, Manifest?.MetaParameters);
      }

       /// <summary>
        /// Includes the StoreUrl.
        /// </summary>
        protected override IList<ILevel> DependentPersistentItems
        {
            get
            {
                var result = new List<ILevel>(base.DependentPersistentItems);
                if (StoreUrl != null)
                {
                    result.Add(StoreUrl);
                }
                if (Configuration != null)
                {
                   result.Add(Configuration);
                }
                return result;
            }
        }



       public override List<AuditEntry> PendingChanges(User user)
       {
          // In the .NET app we actually have to update the configuration whenever it seems necessary, other
          // apps need to maintain "IsDirty" themselves and either call MarkChanged() or save the item if
          // they want to commit the app configuration to the server.
          if (Configuration?.IsDirty == true)
          {
             MarkChanged("Configuration");
          }
          
          return base.PendingChanges(user);
       }

       public override void Assign(object? source)
        {
            if (this != source)
            {
                base.Assign(source);

                var otherApp = (SignApp)source!;
                // When cloning, manifest, configuration and store URL are copied; otherwise the
                // manifest and URL are shared with the source.
                Manifest = Cloning ? Clone(otherApp.Manifest) : otherApp.Manifest;
                AssignConfiguration(otherApp.Configuration);

                StoreUrl = Cloning ? Clone(otherApp.StoreUrl) : otherApp.StoreUrl;
            }
        }

        private void AssignConfiguration(SignAppConfiguration? otherConfiguration)
        {
            var localConfigCopy = Cloning ? Clone(otherConfiguration) : otherConfiguration;

            // Just in case we're cloning from an older server item was null.. we don't want that!
            localConfigCopy = localConfigCopy ?? DefaultConfiguration;

            // Copies into the existing configuration object, which may be the DefaultConfiguration
            // instance.
            _configuration!.Assign(localConfigCopy);
            _configuration.Parent = this;
        }

        private SignAppConfiguration DefaultConfiguration { get; set; }

        private void InitializeConfiguration(SignAppConfiguration configuration)
        {
            // Unlike ScheduledSignApp, NotDeployed is not rewritten to Approved here.
            _configuration = configuration;
            _configuration.Parent = this;
        }
    }
}
