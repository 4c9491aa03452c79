using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using ContentManager.Util;

namespace ContentManager.DataModel.Apps
{
   [Serializable]
    public class ScheduledSignApp : ScheduledContent
    {
        private SignAppConfiguration? _configuration;
        private DynamicUrl? _configurationUrl;
        private TimeSpan _configurationUpdateInterval;

        /// <summary>
        /// Starts with an approved default configuration, which is also the instance the parameter
        /// setters compare against.
        /// </summary>
        public ScheduledSignApp()
        {
           // Start with the default.. that's the denormalized way to do this thing! But, it
           // means that a match on the values doesn't mean a match on content (a bad thing, because
           // a schedule would never be added), so we track the default instance too and check
           // for it accordingly.
           DefaultConfiguration = new SignAppConfiguration { WorkflowStatus = ApprovalStatus.Approved };

           // Configuration starts as the DefaultConfiguration instance itself, not a copy.
           InitializeConfiguration(DefaultConfiguration);
        }

      [XmlIgnore]
      public virtual SignApp? App
      {
         // Null when Content is missing or isn't a SignApp.
         get => Content as SignApp;
      }

        protected override void AssignContentFromId(IEntityLookupHelper data, Guid id)
        {
            Content = data.FindApp(id);
        }
        

        /// <summary>
        /// Parent should either be playlist or a channel within a schedule. In the case of a channel we connect to the
        /// playlist within that channel.
        /// </summary>
        [XmlIgnore]
        public override ILevel? Parent
        {
            get { return base.Parent; }
            set
            {
                // A Channel is replaced by its Playlist. Playlist and
                // ScheduledFormatTemplateRegion are stored as is. Any other value, null included,
                // is ignored and leaves Parent unchanged.
                if(value is Channel c)
                {
                    base.Parent = c.Playlist;
                }
                else if (value is Playlist || value is ScheduledFormatTemplateRegion)
                {
                    base.Parent = value;
                }
            }
        }

        /// <summary>
        /// Name as displayed to users (uses either the 'Name' property within configuration, mostly for legacy schedules,
        /// or the Name property of the scheduled content).
        /// </summary>
        [XmlIgnore]
        public override string Name
        {
            get
            {
                // Overrides the base because this needs to be dynamic (meaning that changes to the save needs to
                // be reflected immediately in the eraser and elsewhere)
                if(!string.IsNullOrWhiteSpace(Configuration!.DisplayName))
                {
                    return Configuration.DisplayName!;
                }
                return base.Name;
            }
            set
            {
                base.Name = value;
            }
        }

        [XmlElement("Configuration")]
        [ExternalProperty("property_appConfiguration")]
        public virtual SignAppConfiguration SerializableConfiguration
        {
            get { return _configuration!; }
            // Null falls back to the default. The given object is kept, not copied, and gets this
            // item as its Parent.
            set { InitializeConfiguration(value ?? DefaultConfiguration); }
        }

       /// <summary>
       /// The deserialized configuration (not serializable, so it's ignored). Never null.
       /// </summary>
       [XmlIgnore]
       public virtual SignAppConfiguration Configuration => _configuration!;

      /// <summary>
       /// Handles serializing the Parameters property, whose type cannot be serialized via XML.
       /// </summary>
       public virtual SerializableDictionary<string, string>? SerializableParameters
       {
          // The getter returns null, so this is never written out; only reading uses it.
          get { return null;}
          set
          {
             // Parameters apply only while the configuration still equals the default. If a
             // Configuration element already replaced it, these values are dropped.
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
             // Same rule as SerializableParameters: blank strings and non-default configurations
             // are ignored.
             if (!string.IsNullOrWhiteSpace(value) && Configuration.Equals(DefaultConfiguration))
             {
                Configuration.SetDbSerializableParameters(value);
             }
          }
       }

        /// <summary>
        /// URL to view to configure the application (optional). This URL receives information
        /// as defined by the ConfigurationMessageDelegate property.
        /// </summary>
        public virtual DynamicUrl? ConfigurationUrl
        {
            get { return _configurationUrl!; }
            set
            {
                ProcessChange(ref _configurationUrl, value, "Config URL", Changed);
            }
        }

        /// <summary>
        /// Time between checks for Configuration data updates. If <c>TimeSpan.Zero</c>, no updates are
        /// performed. 
        /// </summary>
        [XmlIgnore]
        public virtual TimeSpan ConfigurationUpdateInterval
        {
            get { return _configurationUpdateInterval; }
            set
            {
                // Negative intervals throw; TimeSpan.Zero is allowed and turns updates off.
                if (value < TimeSpan.Zero)
                {
                    throw new ArgumentException("Invalid configuration update interval: " + value);
                }
                ProcessChange(ref _configurationUpdateInterval, value, "Config Update interval");
            }
        }

        /// <summary>
        /// Writes the field directly, so there is no negative check and no ProcessChange. Example:
        /// 10 minutes is 6,000,000,000 ticks.
        /// </summary>
        public virtual long ConfigUpdateIntervalTicks
        {
            get => _configurationUpdateInterval.Ticks;
            set => _configurationUpdateInterval = TimeSpan.FromTicks(value);
        }

        /// <summary>
        /// The effective display condition for the scheduled app is a combination of the current condition
        /// with the condition for all the apps associated with the schedule, in order to allow apps to control
        /// their visibility in a way the schedule editor can respect.
        /// </summary>
        public override BooleanValue? EffectiveCondition
        {
           get
           {
              // With both conditions the result is app AND schedule. With only one, that one is
              // used. With neither, the result is null.
              BooleanValue? result = Condition;
              if (Condition != null)
              {
                 BooleanValue? appCondition = App?.Manifest?.Condition;
                 if (appCondition != null)
                 {
                    result = new BinaryOperation { Left = appCondition, Operator = BinaryOperator.And, Right = Condition };
                 }
              }
              else
              {
                 result = App?.Manifest?.Condition;
              }

              return result;
           }
        }

        /// <summary>
        /// Includes the configuration..
        /// </summary>
        protected override IList<ILevel> DependentPersistentItems
        {
            get
            {
                var result = new List<ILevel>(base.DependentPersistentItems);
                if (Configuration != null)
                {
                    result.Add(Configuration);
                }
                if (ConfigurationUrl != null)
                {
                    result.Add(ConfigurationUrl);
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
            if(this != source)
            {
                base.Assign(source);

                var otherApp = (ScheduledSignApp)source!;
                // Copies into the existing configuration object, so references to Configuration
                // stay valid.
                AssignConfiguration(otherApp.Configuration);
                // When cloning, the URL is copied; otherwise both items share the same DynamicUrl.
                ConfigurationUrl = Cloning ? Clone(otherApp.ConfigurationUrl) : otherApp.ConfigurationUrl;
                // Goes through the setter, so a negative interval on the source throws here.
                ConfigurationUpdateInterval = otherApp.ConfigurationUpdateInterval;
            }
        }

        private void AssignConfiguration(SignAppConfiguration? otherConfiguration)
        {
            var localConfigCopy = Cloning ? Clone(otherConfiguration) : otherConfiguration;

            // Just in case we're cloning from an older server item was null.. we don't want that!
            localConfigCopy ??= DefaultConfiguration;

            // The current object may be DefaultConfiguration itself, in which case the default is
            // overwritten too.
            _configuration!.Assign(localConfigCopy);
            _configuration.Parent = this;
        }

        private SignAppConfiguration DefaultConfiguration { get; set; }

        private void InitializeConfiguration(SignAppConfiguration configuration)
        {
            // NotDeployed is rewritten to Approved on the passed object itself; other statuses are
            // kept.
            if(configuration.WorkflowStatus == ApprovalStatus.NotDeployed)
            {
               // In some cases the configuration may have been serialized without a workflow status.. should never
               // see 'not deployed', in the CMS.
                configuration.WorkflowStatus = ApprovalStatus.Approved;
            }

            _configuration = configuration;
            _configuration.Parent = this;
        }

      /// <summary>
      /// Returns whether or not the sign app configuration contains a content ID that is bound to the
      /// the content ID parameter
      /// </summary>
      public virtual bool HasContentReference(Guid contentIdToCheck)
      {
         // Meta parameters are null when there is no app or manifest; the configuration gets that
         // null as is.
         return Configuration.HasContentReference(contentIdToCheck, App?.Manifest?.MetaParameters);

      }
   }
}
