namespace ContentManager.DataModel
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Drawing;
    using System.Linq;
    using System.Xml;
    using System.Xml.Schema;
    using System.Xml.Serialization;
    using ContentManager.Util;
    using static Logging;

    /// <summary>  A format template (type of content). </summary>
    [Serializable]
    [XmlInclude(typeof(FormatTemplateRegion))]
    public class FormatTemplate : Content, ICategoryChild // It doesn't really belong to the ICategoryChild interface, but it fits well enough.
    {
        private const string NameTemplate = "Template {0}";

        /// <summary>
        /// Default constructor.
        /// </summary>
        public FormatTemplate()
        {
        }

        /// <summary>  Constructor. </summary>
        /// <remarks>  For producing a default template provided by ContentManager. </remarks>
        /// <param name="backColor">   The back color. </param>
        protected FormatTemplate(Color backColor) : base(backColor)
        {
        }

        /// <summary>Initializes whatever values this instance will need for the future</summary>
        /// <param name="dataHelper">Used to count the existing templates.</param>
        /// <param name="nameTemplate">
        ///     The name to use for the template. Expected to have one number format place-holder, for
        ///     including a sequence number.
        /// </param>
        public virtual void Initialize(IDataLookupHelper dataHelper, string nameTemplate)
        {
            // A null template falls back to "Template {0}". An empty string is kept as given and
            // yields an empty name.
            if (nameTemplate == null)
            {
                nameTemplate = NameTemplate;
            }

            // Counts only the templates the lookup helper currently returns, so with three
            // existing templates the new one is numbered 4. Deleting a template can make a later
            // name repeat an existing one.
            int sequence = 1 + dataHelper.FindTemplateItems().Count;
            // The template must hold a format place-holder such as {0}; a malformed format string
            // makes string.Format throw a FormatException.
            this.Name = string.Format(nameTemplate, sequence);

            SuggestedRecurrence = new Recurrence();
            // New templates always start at 1920 by 1080, whatever size the base set before.
            this.Width = 1920;
            this.Height = 1080;
        }

        /// <summary>
        /// A new instance is built on every read, so callers never share or mutate one default;
        /// comparisons against it rely on value equality rather than reference equality.
        /// </summary>
        private static DynamicUrl DefaultUrl
        {
            get { return new DynamicUrl(DeploymentBehavior.CopySource); }
        }

        #region Shadowed overridable external properties

        /// <summary>
        /// This property does not make sense for the type of content, but it is required by the
        /// base.
        /// </summary>
        [XmlIgnore]
        public override string BarCodesText
        {
            get { return base.BarCodesText; }
            set { base.BarCodesText = value; }
        }

        /// <summary>
        /// This property does not make sense for the type of content, but it is required by the
        /// base.
        /// </summary>
        public override bool IsBarCodeRegularExpression
        {
            get { return base.IsBarCodeRegularExpression; }
            set { base.IsBarCodeRegularExpression = value; }
        }

        /// <summary>
        /// This property does not make sense for the type of content, but it is required by the base.
        /// </summary>
        [XmlIgnore]
        public override bool IsLogged
        {
            get { return base.IsLogged; }
            set { base.IsLogged = value; }
        }

        /// <summary>
        /// This property does not make sense for the type of content, but it is required by the
        /// base.
        /// </summary>
        [XmlIgnore]
        public override string CategoryTag
        {
            get { return base.CategoryTag; }
            set { base.CategoryTag = value; }
        }

        /// <summary>
        /// This property indicates the html representation of the default background color for
        /// regions. Note that the region's background color will completely replace this color if
        /// it is not transparent.
        /// </summary>
        [ExternalProperty("property_backgroundColor", ExternalPropertyAttribute.TabType.General, false, 110, "background", false, false, false)]
        public override string BackColorHtml
        {
            get { return base.BackColorHtml; }
            set { base.BackColorHtml = value; }
        }

        /// <summary>
        /// This property indicates the background color that will be used in situations where no
        /// elements including the background image are rendered.
        /// </summary>
        [XmlIgnore]
        public virtual Color PlayerBackColor
        {
            get
            {
                // Black is the fallback when the stored text cannot be parsed, so this getter
                // never throws and only logs a warning.
                Color convertedValue = Color.Black;

                try
                {
                    convertedValue = Util.Forms.ColorFromText(PlayerBackColorHtml);
                }
                catch
                {
                    Logging.Logger.WarnFormat( "Failure parsing player background color from '{0}'", PlayerBackColorHtml );
                }

                return convertedValue;
            }
            set { PlayerBackColorHtml = Util.Forms.ColorToText(value); }
        }

        /// <summary>
        /// HTML-formatted indication of the color that will be used in situations where no elements
        /// including the background image are rendered.
        /// </summary>
        [ExternalProperty("property_playerBackgroundColor", ExternalPropertyAttribute.TabType.General, false, 100, "background", false, false, false)]
        public virtual string PlayerBackColorHtml
        {
            get
            {
                return _playerBackColorHtml;
            }

            set
            {
                // Null is normalised to an empty string so the change tracker never compares
                // against null.
                string usableValue = String.IsNullOrEmpty(value) ? "" : value;
                ProcessChange<string>(ref _playerBackColorHtml, usableValue, "Player background color" );
            }
        }

        /// <summary>
        /// This property does not make sense for the type of content, but it is required by the base.
        /// </summary>
        [XmlIgnore]
        public override DynamicUrl DynamicUrl
        {
            get { return base.DynamicUrl; }
            set { base.DynamicUrl = value; }
        }

        /// <summary>
        /// This property does not make sense for the type of content, but it is required by the base.
        /// </summary>
        [XmlIgnore]
        public override IEnumerable<DynamicUrl> AdditionalResources
        {
            get { return base.AdditionalResources; }
            set { base.AdditionalResources = value; }
        }

        /// <summary>
        /// This property does not make sense for the type of content, but it is required by the base.
        /// </summary>
        [XmlIgnore]
        public override TimeSpan Duration
        {
            // Templates have no running time of their own, so reads always give zero and writes
            // are discarded.
            get { return TimeSpan.Zero; }
            set { }
        }

        /// <summary>
        /// This property does not make sense for the type of content, but it is required by the base.
        /// </summary>
        [XmlIgnore]
        [Browsable(false)]
        public override long DurationTicks
        {
            // Derived from Duration, so this always reports 0 ticks, and writes are ignored for
            // the same reason.
            get { return Duration.Ticks; }
            set { }
        }

        /// <summary>
        /// This property does not make sense for the type of content, but it is required by the base.
        /// </summary>
        [XmlIgnore]
        public override bool UseExactDuration
        {
            get { return base.UseExactDuration; }
            // The setter deliberately drops the value, so the base value cannot be changed through
            // a template.
            set { }
        }

        /// <summary>
        /// This property does not make sense for the type of content, but it is required by the base.
        /// </summary>
        [XmlIgnore]
        public override string DurationVariableName
        {
            get { return base.DurationVariableName; }
            set { base.DurationVariableName = value; }
        }

        #endregion

        /// <summary>
        /// This property does not make sense for the type of content, but it is required by the
        /// base.
        /// </summary>
        public override bool WorkflowStatusSpecified { get { return false; } }

        /// <summary>
        /// This property does not make sense for the type of content, but it is required by the
        /// base.
        /// </summary>
        public override bool IsOriginalItemSpecified { get { return true; } }

        /// <summary>
        /// This property does not make sense for the type of content, but it is required by the
        /// base.
        /// </summary>
        public override bool RelatedItemIdSpecified { get { return true; } }

        /// <summary>
        /// This property does not make sense for the type of content, but it is required by the
        /// base.
        /// </summary>
        public override bool WorkflowInfoSpecified { get { return true; } }

        /// <summary>
        /// Location of the background image of the template.
        /// </summary>
        [ExternalProperty("property_backgroundLocation", ExternalPropertyAttribute.TabType.General, false, 120, "background", false, false, false)]
        public virtual DynamicUrl BackgroundUrl
        {
            get
            {
                return _backgroundUrl;
            }
            set
            {
                ProcessChange( ref _backgroundUrl, value, "Background", BaseLevel.Changed );
            }
        }

        /// <summary>
        /// Gets the format template regions. This collection should not be modified, because we are
        /// used to detect changes. Use AddRegion and DeleteRegion instead.
        /// </summary>
        /// <value> The format tempalte's regions. </value>
        [XmlIgnore]
        public virtual IEnumerable<FormatTemplateRegion> FormatTemplateRegions 
        {
            get 
            {
                return _formatTemplateRegions;
            }
            protected internal set
            {
                // Goes through the shared replace helper rather than assigning the field, so the
                // list instance stays the one that change tracking watches.
                ReplaceMineWithTheirs( _formatTemplateRegions, value );
            }
        }

        /// <summary>Get the children in an unmodifiable list</summary>
        /// <returns>The unmodifiable list</returns>
        [XmlIgnore]
        public override IList<ILevel> Nodes
        {
            get
            {
                List<ILevel> retList = new List<ILevel>();
                foreach (ILevel item in FormatTemplateRegions)
                {
                    retList.Add(item);
                }
                // A copy is wrapped read-only, so callers cannot reorder or remove regions behind
                // the change tracking.
                return retList.AsReadOnly();
            }
        }

        /// <summary>Retrieves a list of the Regions in this template. </summary>
        public virtual FormatTemplateRegion[] Regions
        {
            get
            {
                List<FormatTemplateRegion> retList = new List<FormatTemplateRegion>(FormatTemplateRegions);
                return retList.ToArray();
            }
            set
            {
                // Clearing the list directly records no change for the removals, and it leaves
                // SequenceRegionId untouched even when that region is gone.
                _formatTemplateRegions.Clear();
                if (value != null)
                {
                    foreach (FormatTemplateRegion regionInLinq in value)
                    {
                        // Each region goes through AddRegion so scrolling subtypes are converted
                        // and the region's Template back-reference is set.
                        AddRegion(regionInLinq); // This will tell us about the internal region in the list.
                    }
                }
            }
        }

        /// <summary> Adds the specified format template region. </summary>
        /// <param name="region"> The region. </param>
        public virtual void AddRegion(FormatTemplateRegion region)
        {
            AddRegion(_formatTemplateRegions.Count, region);
        }

        /// <summary> Adds the specified format template region. </summary>
        /// <param name="index">Where to insert the region</param>
        /// <param name="region">The region. </param>
        public virtual void AddRegion(int index, FormatTemplateRegion region)
        {
            if (region != null)
            {
                // The result replaces the argument, so a scrolling region is stored as a plain
                // copy and the caller's object is not the one that ends up in the list.
                region = DisallowScrollingSubtype( region );

                if (Add(index, region, _formatTemplateRegions, "Regions"))
                {
                    // The back-reference is only set when Add reports the region was actually
                    // inserted, so a rejected region keeps its old Template.
                    region.Template = this;
                }
            }
        }

        /// <summary>
        /// Gets the zero-based index of the region with the specified id. 
        /// </summary>
        /// <param name="regionId">
        /// Which region's index to retrieve. Not allowed to be null or empty.
        /// </param>
        /// <returns>
        /// The region's index. If the region does not exist in this template, returns -1.
        /// </returns>
        public virtual int IndexOfRegion(Guid regionId)
        {
            int result = -1;
            for (int i = 0; i < _formatTemplateRegions.Count; i++)
            {
                if (_formatTemplateRegions[i].UniqueId == regionId)
                {
                    result = i;
                    break;
                }
            }
            return result;
        }

        /// <summary>
        /// Retrieves a region by the specified id.
        /// </summary>
        /// <param name="regionId">
        /// Which region to retrieve. Not allowed to be null or empty.
        /// </param>
        /// <returns>
        /// The region, or null if the region could not be found.
        /// </returns>
        public virtual FormatTemplateRegion RegionById(Guid regionId)
        {
            FormatTemplateRegion result = null;
            foreach (FormatTemplateRegion r in FormatTemplateRegions)
            {
                if (r.UniqueId == regionId)
                {
                    result = r;
                    break;
                }
            }
            return result;
        }

        /// <summary>
        /// Retrieves the region at the specified position.
        /// </summary>
        /// <param name="index">
        /// Which region to retrieve.
        /// </param>
        /// <returns>
        /// The region at the specified position.
        /// </returns>
        public virtual FormatTemplateRegion RegionByIndex(int index)
        {
            // No bounds check, so an index outside 0..Count-1 throws ArgumentOutOfRangeException.
            return _formatTemplateRegions[index];
        }

        public virtual FormatTemplateRegion RegionByName( string name )
        {
            // Matching uses current-culture, case-insensitive comparison, and only the first
            // region with that name is returned when names repeat.
            return FormatTemplateRegions.FirstOrDefault( ftr => string.Equals( ftr.Name, name, StringComparison.CurrentCultureIgnoreCase ) );
        }

        /// <summary>
        /// (Probably temporary) Method to ensure the region is not a scrolling region subtype. The
        /// load template plug-in page does not serialize the new objects representing the scrolling
        /// region, so those will load as if they just weren't there, so we say there must not be
        /// scrolling regions after all. If the user wants scrolling regions, he or she will have to
        /// load the format content differently.
        /// </summary>
        /// <param name="maybeScrollingSubtype"> A format template region to be added. </param>
        /// <returns>
        /// The format template region given, or a base format template region containing the same
        /// information but without any scrolling region subtype.
        /// </returns>
        public static FormatTemplateRegion DisallowScrollingSubtype(FormatTemplateRegion maybeScrollingSubtype)
        {
            FormatTemplateRegion result = maybeScrollingSubtype;
            ScrollingFormatTemplateRegion ftrs = result as ScrollingFormatTemplateRegion;
            if (ftrs != null)
            {
                // The copy is built from the scrolling region, so it keeps the shared base data
                // but is a different object from the one passed in.
                result = new FormatTemplateRegion(ftrs);
            }
            return result;
        }

        /// <summary>  Deletes a region. </summary>
        /// <param name="region">  The region. </param>
        public virtual void DeleteRegion(FormatTemplateRegion region)
        {
            ICollection<FormatTemplateRegion> regions = _formatTemplateRegions;
            if (regions != null && regions.Contains( region ))
            {
                regions.Remove( region );

                // Clearing the sequence region here keeps SequenceRegionId from pointing at a
                // region that is no longer in the list.
                if (region != null && SequenceRegionId == region.UniqueId)
                {
                    SequenceRegionId = Guid.Empty;
                }

                // Only removals that actually happened mark the template changed; removing an
                // unknown or null region does nothing.
                MarkChanged( "Regions" );
            }
        }

        /// <summary>
        /// This item is the region that sequence regions will use to put their items when
        /// rendering. If the region does not exist in this template, this will default to
        /// Guid.Empty. Adding/removing regions with this UUID to/from this template will not
        /// change this value.
        /// </summary>
        [XmlIgnore]
        [ExternalProperty( "property_sequenceRegion" )]
        public virtual Guid SequenceRegionId
        {
            get { return _sequenceRegionId; }
            set
            {
                if (value != _sequenceRegionId)
                {
                    _sequenceRegionId = value;
                    // The name lookup needs the region to exist already; an id not in the list
                    // gives index -1 and the indexer throws. The field is assigned first, so the
                    // new id stays set even when that throws.
                    string newRegionName = ( value == Guid.Empty ) ? "(none)" : _formatTemplateRegions[ IndexOfRegion( value ) ].Name;
                    MarkChanged("Sequence region", newRegionName );
                }
            }
        }

        /// <summary>
        /// Represents the SequenceRegionId as a string. This format is what is used by the XML,
        /// database, and webservice serializers. Because setting SequenceRegionId can raise
        /// exceptions, this setter will not.
        /// </summary>
        /// <value>The string representation of the id of the sequence region.</value>
        [XmlElement("SequenceRegionId")]
        public virtual string SerializableSequenceRegionId
        {
            get
            {
                string result = string.Empty;
                // Guid.Empty is written as an empty string rather than all zeros, so "no sequence
                // region" round-trips as empty text.
                if (this.SequenceRegionId != Guid.Empty)
                {
                    result = this.SequenceRegionId.ToString();
                }
                return result;
            }
            set
            {
                Guid result;
                // A null or unparsable value leaves result as Guid.Empty, so bad input clears the
                // sequence region instead of throwing. A well-formed id that names no region still
                // reaches the throwing setter.
                Guid.TryParse( value, out result );
                this.SequenceRegionId = result;
            }
        }

        [XmlIgnore]
        [ExternalProperty( "property_size" )]
        public override Size Size
        {
            get { return base.Size; }
            set { base.Size = value; }
        }

		public override void UpdateReferences( IEntityLookupHelper data, bool clearDirty = true )
		{
			base.UpdateReferences( data, clearDirty );
            // Parent is restored before each child updates its own references, so children loaded
            // by a serializer point back at this template.
            foreach (FormatTemplateRegion child in FormatTemplateRegions)
            {
                child.Parent = this;
                child.UpdateReferences( data, clearDirty );
            }
        }

        #region ILevel Members

        /// <summary>Add a ILevel at the specified location.</summary>
        /// <param name="child">The child to add</param>
        /// <param name="nextSiblingId">The Id of the node to insert before, or null to add at the end.</param>
        public override void AddChildLevel(ILevel child, Guid nextSiblingId)
        {
            if (child != null)
            {
                FormatTemplateRegion childAsRegion = child as FormatTemplateRegion;
                if (childAsRegion != null)
                {
                    // The position is taken from the given sibling id, and the region is then
                    // inserted there through AddRegion.
                    int index = BaseLevel.IndexOfId( nextSiblingId, _formatTemplateRegions );
                    this.AddRegion( index, childAsRegion );
                }
            }
        }

        /// <summary>Add a ILevel at the specified location.</summary>
        /// <param name="child">The child to add</param>
        /// <param name="index">The zero-based index to insert this node under this level at.</param>
        public override void AddChildLevel(ILevel child, int index)
        {
            if (child != null)
            {
                FormatTemplateRegion childAsRegion = child as FormatTemplateRegion;
                if (childAsRegion != null)
                {
                    this.AddRegion(index, childAsRegion);
                }
            }
        }

        /// <summary>Delete a ILevel that is a direct child of this node.</summary>
        /// <param name="child">The child to delete</param>
        public override void DeleteChildLevel(ILevel child)
        {
            if (child != null)
            {
                FormatTemplateRegion childAsRegion = child as FormatTemplateRegion;
                if (childAsRegion != null)
                {
                    this.DeleteRegion(childAsRegion);
                }
            }
        }

        /// <summary>Replace the specified node in the tree with this node. Will detect location based on unique Id field</summary>
        /// <param name="child">The child to add</param>
        public override void ReplaceChildLevel(ILevel child)
        {
            FormatTemplateRegion childAsRegion = child as FormatTemplateRegion;
            if (childAsRegion != null)
            {
                // Replacement goes through the base helper with "Regions" as the change name. No
                // scrolling-subtype conversion or Template back-reference is applied, unlike
                // AddRegion.
                this.Replace( childAsRegion, _formatTemplateRegions, "Regions" );
            }
        }

        #endregion

        /// <summary>  Assigns. </summary>
        /// <param name="source">  Source for the. </param>
        public override void Assign(object source)
        {
            if (this != source)
            {
                // Throws InvalidCastException when the source is not a FormatTemplate.
                FormatTemplate template = (FormatTemplate)source;

                PlayerBackColor = template.PlayerBackColor;

                // While cloning, the background URL is a separate copy; otherwise both templates
                // share the same URL object.
                if (Cloning)
                {
                    BackgroundUrl = Clone( template.BackgroundUrl );
                }
                else
                {
                    BackgroundUrl = template.BackgroundUrl;
                }
                if (Cloning)
                {
                    FormatTemplateRegions = CloneEnumerable( template.FormatTemplateRegions );
                }
                else
                {
                    // Merging in place keeps existing region objects that compare equal, so
                    // references to them held elsewhere stay valid.
                    MakeMineLikeTheirs( _formatTemplateRegions, template.FormatTemplateRegions, "Regions" );
                }

                // When cloning, the sequence region is carried over by position, not by id, because
                // cloned regions may carry new ids. For example, if theirs is region 2, ours becomes
                // whatever region now sits at index 2. Otherwise it is the region in our merged list
                // that equals theirs.
                int indexOfTheirs = Cloning
                    ? template.IndexOfRegion( template.SequenceRegionId )
                    : _formatTemplateRegions.IndexOf( template.RegionById( template.SequenceRegionId ) );
                SequenceRegionId = (indexOfTheirs < 0) ? Guid.Empty : _formatTemplateRegions[ indexOfTheirs ].UniqueId;

                // The base assignment runs last, after regions and the sequence region are in
                // place.
                base.Assign( source );
            }
        }

        /// <summary>
        /// Fixes the item. The BackgroundImage property is deprecated. If the xml being loaded
        /// contains a value for BackgroundImage, and BackgroundUrl is not set, fix that.
        /// </summary>
        /// <value>
        /// Location of the background image.
        /// </value>
        public virtual string BackgroundImage
        {
            get
            {
                // Always reads as null, so the serializer writes nothing back and the old element
                // disappears on the next save.
                return null;
            }
            set
            {
                // The legacy value is applied only while the background is still the default, so a
                // BackgroundUrl already read from the same XML wins.
                if (!string.IsNullOrEmpty( value ) && ZalvaTro.Base.EqualsHelpers.ObjectEquals( BackgroundUrl, DefaultUrl ))
                {
                    this.BackgroundUrl = new DynamicUrl( value );
                }
            }
        }

        /// <summary>
        /// Matches properties related to drawing.
        /// </summary>
        /// <param name="template">
        /// Which item to compare against. null is accepted and returns false.
        /// </param>
        /// <returns>
        /// True if the two templates are of the same type and match in all ways related to visual
        /// display.
        /// </returns>
        public virtual bool Matches(FormatTemplate template)
        {
            bool matches = template != null;
            matches = matches && GetType() == template.GetType();
            // Together with the next line, a null background matches only another null background.
            matches = matches && !((BackgroundUrl == null) && (template.BackgroundUrl != null));
            matches = matches && !((BackgroundUrl != null) && !BackgroundUrl.Equals(template.BackgroundUrl));
            matches = matches && Description == template.Description;
            matches = matches && !((SuggestedRecurrence == null) && (template.SuggestedRecurrence != null));
            matches = matches && !((SuggestedRecurrence != null) && (SuggestedRecurrence.Equals(template.SuggestedRecurrence) == false));
            matches = matches && BackColor.Equals(template.BackColor);
            matches = matches && Opacity == template.Opacity;
            matches = matches && PlayerBackColor.Equals(template.PlayerBackColor);
            matches = matches && Width == template.Width;
            matches = matches && Height == template.Height;
            // Regions are compared pairwise by position, so the same regions in a different order
            // do not match.
            matches = matches && FormatTemplateRegions.Count() == template.FormatTemplateRegions.Count();
            if (matches)
            {
                for (int i = 0; i < FormatTemplateRegions.Count(); i++)
                {
                    matches = matches && FormatTemplateRegions.ElementAt(i).Matches(template.FormatTemplateRegions.ElementAt(i));
                }
            }
            // The sequence region is compared by position; two templates with no sequence region
            // both give -1 and match.
            matches = matches && (IndexOfRegion(this.SequenceRegionId) == template.IndexOfRegion(template.SequenceRegionId));
            return matches;
        }

        /// <summary>
        /// Gets this level's dynamic urls, including the background url.
        /// </summary>
        /// <value> The collection of URLs. </value>
        public override ICollection<DynamicUrl> Urls
        {
            get
            {
                // The background URL is added to whatever collection the base returns, so it
                // appears in the same list as the inherited URLs.
                ICollection<DynamicUrl> urls = base.Urls;                
                if (this.BackgroundUrl != null)
                {
                    urls.Add( this.BackgroundUrl );
                }
                return urls;
            }
        }

        /// <summary>
        /// Intended to convey that this is, among other things, a container for items, and that
        /// therefore scheduled items are allowed to go into this content.
        /// </summary>
        /// <value>True.</value>
        public override bool IsContainerForScheduledItems
        {
            get { return true; }
        }

        /// <summary> Gets the dependent serializable items. </summary>
        /// <value> The dependent serializable items. </value>
        protected override IList<ILevel> DependentPersistentItems
        {
            get
            {
                List<ILevel> result = new List<ILevel>(base.DependentPersistentItems);
                if (this.BackgroundUrl != null)
                {
                    result.Add( this.BackgroundUrl );
                }
                result.AddRange( this.FormatTemplateRegions );
                return result;
            }
        }

        /// <summary>
        /// Changes the desired collection of formatTemplateRegions - removes any items that are not
        /// in the desired collection. Applies changes and Assign to items that are common to the
        /// two lists. Added items that were in the new collection (with no matching items in the
        /// old collection)
        /// </summary>
        /// <typeparam name="T">Type of this level</typeparam>
        /// <param name="myItems">My items, will be changed</param>
        /// <param name="theirItems">Their items, will not be changed</param>
        /// <param name="propName">The property name to report when there are changes</param>
        private void MakeMineLikeTheirs<T>( IList<T> myItems, IEnumerable<T> theirItems, string propName ) where T : BaseLevel
        {
            // A null source clears every region, and a change is recorded only when there was
            // something to clear.
            if (theirItems == null)
            {
                if (myItems.Count > 0)
                {
                    MarkChanged( propName );
                    myItems.Clear();
                }
            }
            else
            {
                IList<T> unmatchedThings = new List<T>();
                foreach (T thing in myItems)
                {
                    // Membership uses the region's Equals, so which regions count as the same
                    // depends on that type's equality.
                    if (!theirItems.Contains( thing ))
                    {
                        unmatchedThings.Add( thing );
                    }
                }
                foreach (T thing in unmatchedThings)
                {
                    myItems.Remove( thing );
                }
                if (unmatchedThings.Any())
                {
                    MarkChanged( propName );
                }

                // renew, reload the new result set
                foreach (T thing in theirItems)
                {
                    if (myItems.Contains( thing ))
                    {
                        // Every equal item in the list is assigned from the source item, not just
                        // the first one found.
                        foreach (T item in myItems)
                        {
                            if (item.Equals( thing ))
                            {
                                item.Assign( thing );
                            }
                        }
                    }
                    else
                    {
                        // Regions with no equal counterpart are appended, so new regions end up
                        // after all kept ones, in source order.
                        Add( myItems.Count, thing, myItems, propName );
                    }
                }
            }
        }

        /// <summary>
        /// Backing field for sequence region ID. Defaults to Guid.Empty, in case we forget to give
        /// it a real value.
        /// </summary>
        private Guid _sequenceRegionId = Guid.Empty;
        /// <summary>
        /// New templates start with the default copy-source URL. BackgroundImage depends on this
        /// default to tell an unset background apart.
        /// </summary>
        private DynamicUrl _backgroundUrl = DefaultUrl;
        /// <summary>
        /// Defaults to black, the same fallback PlayerBackColor uses when parsing fails.
        /// </summary>
        private string _playerBackColorHtml = ContentManager.Util.Forms.ColorToText( Color.Black );
        private IList<FormatTemplateRegion> _formatTemplateRegions = new List<FormatTemplateRegion>();
    }
}
