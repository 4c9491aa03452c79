/*
 * Defines the base display item: a serializable bag of playback settings such as duration, size,
 * colors, bar codes, variables, URL and workflow state. Most setters go through ProcessChange,
 * ProcessListChange or ProcessDictionaryChange with a readable label. Many values exist twice: a
 * typed property marked XmlIgnore, and a serializable form as an XML array or dictionary, raw
 * ticks, or a JSON string for the database. Key-to-content-id references live in a dictionary that
 * is built lazily from a database set of GuidPair, and that set is brought back in line with the
 * dictionary whenever it is read. Assign copies every field from another Content, cloning
 * reference members when Cloning is set.
 */
namespace ContentManager.DataModel;

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Xml.Serialization;
using ContentManager.DataModel.Apps;
using ContentManager.Util;
using ZalvaTro.Contracts.Contents;
using static Logging;

/// <summary>
/// Content is the highest base class for all display items.
/// </summary>
[Serializable]
[XmlInclude (typeof (ChartContent))]
[XmlInclude (typeof (ClockContent))]
[XmlInclude (typeof (ContentCategory))]
[XmlInclude (typeof (DetailEventListContent))]
[XmlInclude (typeof (DocumentContent))]
[XmlInclude (typeof (EventListContent))]
[XmlInclude (typeof (ExcelContent))]
[XmlInclude (typeof (FlashContent))]
[XmlInclude (typeof (FormatTemplate))]
[XmlInclude (typeof (GoogleEarthContent))]
[XmlInclude (typeof (HtmlContent))]
[XmlInclude (typeof (ImageContent))]
[XmlInclude (typeof (MapContent))]
[XmlInclude (typeof (MixerContent))]
[XmlInclude (typeof (PdfContent))]
[XmlInclude (typeof (PowerPointContent))]
[XmlInclude (typeof (QuickTimeContent))]
[XmlInclude (typeof (SignApp))]
[XmlInclude (typeof (SlotTopperContent))]
[XmlInclude (typeof (SystemContent))]
[XmlInclude (typeof (TextContent))]
[XmlInclude (typeof (TvContent))]
[XmlInclude (typeof (VideoContent))]
[XmlInclude (typeof (VirtualEarthContent))]
[XmlInclude (typeof (YahooWeatherContent))]
public class Content : ExternallyReferencedLevel, IContent, IComparable <Content>, IWorkflowItem
{
  public static readonly TimeSpan MinimumUpdateInterval = TimeSpan.Zero;
  /// <summary>
  /// Returned by GetDefaultUpdateInterval, which the constructor calls; a subclass overrides that
  /// method to get a different starting interval.
  /// </summary>
  public static readonly TimeSpan ContentDefaultUpdateInterval = TimeSpan.FromHours (1);

  /// <summary>
  /// Joins and splits BarCodesText; for example the codes "A" and "B" become "A;B".
  /// </summary>
  private const string BarCodeSeparator = ";";

  /// <summary>
  /// The list reference never changes; list changes and JSON deserialization rewrite its contents
  /// in place.
  /// </summary>
  private readonly IList <string>       _barCodes        = new List <string>();
  private          DateTime?            _creationTime;
  private          string               _description      = string.Empty;
  private          string               _categoryTag      = string.Empty;
  private          TimeSpan             _duration;
  private          string               _durationVariableName;
  private          bool                 _isLogged;
  private          int                  _width;
  private          int                  _height;
  private          Recurrence           _suggestedRecurrence;
  private          TimeSpan             _updateInterval;
  private          UserInput            _prePlayUserInput;
  /// <summary>
  /// Keys are matched with Event.Comparer, so lookups and duplicate-key detection follow that
  /// comparer rather than the default string equality.
  /// </summary>
  private readonly IDictionary <string, string> _variables  = new Dictionary <string, string> (Event.Comparer);
  private          BooleanValue         _condition;
  /// <summary>
  /// Stays null until the AdditionalResources getter creates it or XML deserialization assigns
  /// SerializableAdditionalResources.
  /// </summary>
  private          IList <DynamicUrl>   _additionalResources;
  private          bool                 _useExactDuration;
  private          bool                 _isBarCodeRegularExpression;
  private          ApprovalStatus       _workflowStatus;
  private          bool                 _isOriginalItem = true;
  private          Guid                 _relatedItemId  = Guid.Empty;
  private          Guid                 _advertiser     = Guid.Empty;
  private          Workflow             _workflowInfo;
  /// <summary>
  /// Authoritative only once _contentsInitialized is true; before that, the references may exist
  /// only in _dbSerializableContentsSet.
  /// </summary>
  private          IDictionary <string, Guid> _contents = new Dictionary<string, Guid>();
  /// <summary>
  /// Holds the pairs loaded from the database; the getter of DbSerializableContentsSet rewrites it
  /// from _contents once that map is initialized.
  /// </summary>
  private ISet <GuidPair> _dbSerializableContentsSet = new HashSet<GuidPair>();
  /// <summary>
  /// False means _contents must be rebuilt from the database set before use; true means _contents
  /// is the current source and the set follows it.
  /// </summary>
  private bool _contentsInitialized;
  /// <summary>
  /// Valid range is 0 to 255, enforced by the Opacity setter.
  /// </summary>
  private int _opacity                 = 255;
  private string _transparencyKeyHtml  = Forms.ColorToText (Color.Black);
  private string _backColorHtml        = Forms.ColorToText (Color.Black);
  /// <summary>
  /// Starts at -1 and is written to XML as the element Id.
  /// </summary>
  private int _legacyId                = -1;
  private DynamicUrl _dynamicUrl;

  public Content ()
  {
    // Both values come from virtual members, so a subclass override runs here before the subclass
    // constructor body. The fields are set directly, not through ProcessChange.
    _updateInterval = GetDefaultUpdateInterval();
    _duration = DefaultDuration;
  }

  public Content (DeploymentBehavior defaultBehavior) : this()
  {
    // Only this constructor creates a DynamicUrl; the others leave it null until it is assigned.
    _dynamicUrl = new DynamicUrl (defaultBehavior);
  }

  protected Content (Color backColor) : this()
  {
    // Runs after the parameterless constructor, so it replaces the black default with the given
    // color in HTML text form.
    _backColorHtml = Forms.ColorToText (backColor);
  }

  public virtual DateTime? CreationTime
  {
    get => _creationTime;
    set => _creationTime = value;
  }

  public virtual int Opacity
  {
    get => _opacity;
    set
    {
      // For example, 256 or -1 throws before ProcessChange, so the field never holds an
      // out-of-range value.
      if (value is < 0 or > 255)
      {
        throw new ArgumentException ("Opacity value must be between 0 and 255, not " + value);
      }

      ProcessChange (ref _opacity, value, "Opacity");
    }
  }

  [XmlIgnore]
  public virtual Color TransparencyKey
  {
    // Only the text form is stored and serialized; the Color is parsed again on every read.
    get => Forms.ColorFromText (TransparencyKeyHtml);
    set => TransparencyKeyHtml = Forms.ColorToText (value);
  }

  public virtual string TransparencyKeyHtml
  {
    get => _transparencyKeyHtml;
    set => ProcessChange (ref _transparencyKeyHtml, value, "Transparency key");
  }

  [XmlIgnore]
  public virtual Size Size
  {
    // Built from Width and Height each time; the setter updates them through their own setters as
    // two separate changes.
    get => new Size (Width, Height);
    set
    {
      Width  = value.Width;
      Height = value.Height;
    }
  }

  [ExternalProperty ("property_useExactDuration", ExternalPropertyAttribute.TabType.General, false, 110, "duration", false, false, false)]
  // false -> non bindable value
  public virtual bool UseExactDuration
  {
    get => _useExactDuration;
    set => ProcessChange (ref _useExactDuration, value, "Use exact duration");
  }

  protected virtual TimeSpan GetDefaultUpdateInterval()
  {
    return ContentDefaultUpdateInterval;
  }

  [ExternalProperty ("property_isBarCodeRegularExpression", ExternalPropertyAttribute.TabType.Advanced, 110, "barCode")]
  public virtual bool IsBarCodeRegularExpression
  {
    get => _isBarCodeRegularExpression;
    set => ProcessChange (ref _isBarCodeRegularExpression, value, "Bar code is regular expression");
  }

  [XmlIgnore]
  [ExternalProperty ("property_additionalResources", ExternalPropertyAttribute.TabType.Advanced)]
  public virtual IEnumerable <DynamicUrl> AdditionalResources
  {
    get
    {
      // Reading the property allocates the list on first use, so the getter never returns null.
      return _additionalResources ??= new List<DynamicUrl>();
    }
    set
    {
      // Create the collection, if not already created
      _ = AdditionalResources;
      // Receives the backing list, which the line above guarantees is not null, together with the
      // new sequence.
      ProcessListChange (_additionalResources, value, "Additional resources");
    }
  }

  [XmlArray ("AdditionalResources")]
  public virtual DynamicUrl [] SerializableAdditionalResources
  {
    get
    {
      // Create the collection, if not already created
      _ = AdditionalResources;
      // Returns a new array, so changes made to it do not reach the backing list.
      return AdditionalResources.ToArray();
    }
    // XML deserialization replaces the list with a copy of the array directly, without
    // ProcessListChange.
    set => _additionalResources = new List<DynamicUrl>(value);
  }

  public virtual UserInput PrePlayUserInput
  {
    get => _prePlayUserInput;
    set => ProcessChange (ref _prePlayUserInput, value, "Pre-play user input");
  }

  [XmlIgnore]
  public virtual TimeSpan UpdateInterval
  {
    get => _updateInterval;
    set
    {
      // Zero is accepted and only negative intervals throw.
      if (value < TimeSpan.Zero)
      {
        throw new ArgumentException ("Invalid update interval: " + value);
      }

      ProcessChange (ref _updateInterval, value, "Update interval");
    }
  }

  public virtual long UpdateIntervalTicks
  {
    get => UpdateInterval.Ticks;
    // Writes the field directly instead of going through UpdateInterval, so restoring from ticks
    // does not call ProcessChange.
    set => _updateInterval = new TimeSpan(value);
  }

  public virtual BooleanValue Condition
  {
    get => _condition;
    set => ProcessChange (ref _condition, value, "Condition");
  }

  [XmlIgnore]
  [ExternalProperty ("property_variables")]
  public virtual IDictionary <string, string> Variables
  {
    get => _variables;
    // The dictionary instance is fixed; ProcessDictionaryChange updates its entries in place.
    set => ProcessDictionaryChange (_variables, value, "Variables");
  }

  [XmlIgnore]
  public virtual string DbSerializableVariables
  {
    // JSON text form for database storage; deserialization fills the existing dictionary.
    get => JsonDictionarySerializer.Serialize (_variables);
    set => JsonDictionarySerializer.Deserialize (value, _variables);
  }

  public virtual SerializableDictionary <string, string> SerializableVariables
  {
    // Each read builds a new copy, so changes to the returned object do not reach _variables.
    get => new SerializableDictionary <string, string> (Variables);
    set
    {
      // Clearing first makes a null value produce an empty set of variables. Add throws if two
      // keys are equal under Event.Comparer.
      _variables.Clear();
      if (value == null)
      {
        return;
      }

      foreach (var (key, value1) in value)
      {
        _variables.Add (key, value1);
      }
    }
  }

  protected override string DefaultName()
  {
    // The default name comes from the location, through DynamicUrl.ToFileName.
    return DynamicUrl.ToFileName (DynamicUrl);
  }

  [XmlIgnore]
  [ExternalProperty ("property_barCodes", ExternalPropertyAttribute.TabType.Advanced, 100, "barCode")]
  public virtual string BarCodesText
  {
    get => string.Join (BarCodeSeparator, BarCodes);
    set
    {
      List <string> barCodes = new List <string>();

      // Splits, trims, then drops blanks; for example " A; ;B;" gives " A", " ", "B", which trim
      // to "A", "", "B" and end as "A" and "B".
      foreach (string code in value.Split (new [] {BarCodeSeparator}, StringSplitOptions.RemoveEmptyEntries))
      {
        string barCode = code.Trim();
        if (!string.IsNullOrEmpty (barCode))
        {
          barCodes.Add (barCode);
        }
      }

      // Assigned through BarCodes so the change goes through ProcessListChange.
      BarCodes = barCodes;
    }
  }

  [XmlIgnore]
  public virtual IEnumerable <string> BarCodes
  {
    get => _barCodes;
    set => ProcessListChange (_barCodes, value, "Bar codes");
  }

  [XmlIgnore]
  public virtual string DbSerializableBarCodes
  {
    get => JsonListSerializer.Serialize (_barCodes);
    set => JsonListSerializer.Deserialize (value, _barCodes);
  }

  [XmlArray ("BarCodes")]
  public virtual string [] SerializableBarCodes
  {
    // Returns a copy; the setter copies the array before passing it to the BarCodes setter.
    get => new List <string>(BarCodes).ToArray();
    set => BarCodes = new List <string>(value);
  }

  [XmlIgnore]
  public virtual IDictionary <string, Guid> Contents
  {
    get
    {
      // Builds the map lazily from the database set the first time it is read after construction
      // or after a new set is assigned.
      if (!_contentsInitialized)
      {
        InitializeContentsMap();
      }

      return _contents;
    }

    set
    {
      // The entries of the existing _contents are replaced in place without first loading them
      // from the database set.
      ProcessDictionaryChange (_contents, value, "Content Ids");

      // don't want to save the _contents map when the following is called on a new Content object that
      // has values to read from the _dbSerializableContentsSet
      _contentsInitialized = true;
    }
  }

  [XmlIgnore]
  public virtual ISet <GuidPair> DbSerializableContentsSet
  {
    get
    {
      // Once the map is initialized, the set is updated in place. For example, set {(a,X),(b,Y)}
      // and map {a→X, b→Z, c→W} drop (b,Y) and add (b,Z) and (c,W).
      ISet <GuidPair> contentsSet = _dbSerializableContentsSet;

      if (_contentsInitialized)
      {
        IDictionary <string, Guid> contentsMap = _contents;

        // Pairs to remove are gathered first because a set cannot be changed while it is being
        // enumerated.
        List <GuidPair> removed = new List <GuidPair>();
        foreach (GuidPair pair in contentsSet)
        {
          if (!contentsMap.ContainsKey (pair.Key) || Contents[pair.Key] != pair.Value)
          {
            removed.Add (pair);
          }
        }

        foreach (GuidPair pair in removed)
        {
          contentsSet.Remove (pair);
        }

        foreach (KeyValuePair <string, Guid> keyValuePair in contentsMap)
        {
          GuidPair pair = new GuidPair (keyValuePair.Key, keyValuePair.Value);
          if (!contentsSet.Contains (pair))
          {
            contentsSet.Add (pair);
          }
        }
      }

      return contentsSet;
    }

    set
    {
      // A null value is ignored and the previous set is kept.
      if (value == null)
      {
        return;
      }

      _dbSerializableContentsSet = value;
      // Clearing the flag makes the next read of Contents rebuild the map from this set and
      // discard the map's earlier entries.
      _contentsInitialized = false;
    }
  }

  [XmlElement ("Contents")]
  public virtual SerializableDictionary <string, string> SerializableContents
  {
    get
    {
      SerializableDictionary <string, string> dict = new SerializableDictionary <string, string>();

      // needs the conversion from Guid to string
      foreach (KeyValuePair <string, Guid> keyValuePair in Contents)
      {
        dict.Add (keyValuePair.Key, keyValuePair.Value.ToString());
      }

      return dict;
    }

    set
    {
      // Reading Contents first runs any pending initialization, so the clear that follows leaves
      // only the XML entries.
      _contents = Contents;
      _contents.Clear();

      // needs the conversion from string to Guid
      if (value == null)
      {
        return;
      }

      foreach (KeyValuePair <string, string> keyValuePair in value)
      {
        // A null or empty string becomes Guid.Empty; any other text is parsed by new Guid, which
        // throws FormatException on text that is not a Guid.
        _contents.Add (keyValuePair.Key, string.IsNullOrEmpty (keyValuePair.Value) ? Guid.Empty : new Guid (keyValuePair.Value));
      }

      _contentsInitialized = true;
    }
  }

  public virtual void MarkParentChanged()
  {
    MarkCollectionItemChangedForMove();
  }

  protected void SetContent (string key, Guid contentId, string contentChangeValue)
  {
    // Uses the key itself as the change key.
    SetContent (key, contentId, key, contentChangeValue);
  }

  protected void SetContent (string key, Guid contentId, string contentChangeKey, string contentChangeValue)
  {
    IDictionary <string, Guid> contentsMap = Contents;
    // The update runs when the key is not Guid text, or when the id is not yet among the values.
    // For example, key "logo" is always updated, but a Guid-text key whose id is already stored
    // under any key is skipped with no change recorded.
    if (!Guid.TryParse (key, out _) || ! contentsMap.Values.Contains (contentId))
    {
      if (Guid.Empty == contentId)
      {
        // Guid.Empty removes the reference instead of storing an empty id.
        contentsMap.Remove (key);
      }
      else
      {
        contentsMap [key] = contentId;
      }

      // When no change text is given, the id text is recorded instead.
      string value = string.IsNullOrEmpty (contentChangeValue) ? contentId.ToString() : contentChangeValue;
      MarkChanged (contentChangeKey, value);
    }
  }

  public virtual bool RemoveContentReferences (Content sourceContent)
  {
    bool result = false;

    if (sourceContent != null)
    {
      IDictionary <string, Guid> contentsMap = Contents;
      if (contentsMap != null)
      {
        Guid sourceContentId = sourceContent.UniqueId;

        // ToList takes a snapshot so entries can be removed from the map while looping.
        List <KeyValuePair <string, Guid>> list = contentsMap.Where (kv => kv.Value == sourceContentId).ToList();
        // True only when at least one entry pointed to the source content's UniqueId.
        result = list.Any();

        foreach (KeyValuePair <string, Guid> keyValuePair in list)
        {
          MarkChanged (keyValuePair.Key, "Removed reference.");
          // Removing a KeyValuePair removes the entry only when both key and value match.
          contentsMap.Remove (keyValuePair);
        }
      }
    }

    return result;
  }

  protected Guid FindContent (string key)
  {
    IDictionary <string, Guid> contentsMap = Contents;
    Guid                       itemId      = Guid.Empty;

    // A missing key leaves itemId at Guid.Empty, which callers get back as "no reference".
    contentsMap?.TryGetValue (key, out itemId);

    return itemId;
  }

  [XmlIgnore]
  public virtual TimeSpan DefaultDuration => TimeSpan.FromSeconds (30);

  [ExternalProperty ("property_description", 3)]
  public virtual string Description
  {
    get => _description;
    set => ProcessChange (ref _description, value, "Description");
  }

  [ExternalProperty ("property_categoryTag", ExternalPropertyAttribute.TabType.Advanced)]
  public virtual string CategoryTag
  {
    get => _categoryTag;
    set => ProcessChange (ref _categoryTag, value, "Category tag");
  }

  [ExternalProperty ("property_label")]
  public virtual string Label
  {
    get => _label;
    set => ProcessChange (ref _label, value, "Label");
  }

  [ExternalProperty ("property_duration", ExternalPropertyAttribute.TabType.General, false, 100, "duration", false, false, false)]
  // false -> non bindable value
  [XmlIgnore]
  public virtual TimeSpan Duration
  {
    get => _duration;
    set
    {
      // Zero is accepted; only negative durations throw.
      if (value < TimeSpan.Zero)
      {
        throw new ArgumentException ("Duration value must be greater than zero, not " + value);
      }

      ProcessChange (ref _duration, value, "Duration");
    }
  }

  [ExternalProperty ("property_durationVariable", ExternalPropertyAttribute.TabType.General, false, 120, "duration", false, false, false)]
  public virtual string DurationVariableName
  {
    get => _durationVariableName;
    set => ProcessChange (ref _durationVariableName, value, "Duration variable name");
  }

  [Browsable (false)]
  public virtual long DurationTicks
  {
    // DurationTicks is used for XML and DbDurationTicks for the database. Both share _duration and
    // set it directly, without Duration's check or ProcessChange.
    get => _duration.Ticks;
    set => _duration = TimeSpan.FromTicks (value);
  }

  [Browsable (false)]
  [XmlIgnore]
  public virtual long DbDurationTicks
  {
    get => _duration.Ticks;
    set => _duration = TimeSpan.FromTicks (value);
  }

  [ExternalProperty ("property_location", ExternalPropertyAttribute.TabType.General, true, 1, "", false, false, false)]
  public virtual DynamicUrl DynamicUrl
  {
    get { return _dynamicUrl; }
    set { ProcessChange (ref _dynamicUrl, value, "URL", Changed); }
  }

  // For backwards compatibility with content version 1.6
  public virtual string FileName
  {
    get => null;
    set
    {
      // Fills DynamicUrl only when none is set. The getter returns null, so this value is read
      // from old data but never written back.
      if (!string.IsNullOrEmpty (value) && DynamicUrl == null)
      {
        DynamicUrl = new DynamicUrl (value);
      }
    }
  }

  // For backwards compatibility
  public virtual string Url
  {
    get => null;
    set
    {
      // Same rule as FileName: older data with a Url value is turned into a DynamicUrl only when
      // none is set.
      if (!string.IsNullOrEmpty (value) && DynamicUrl == null)
      {
        DynamicUrl = new DynamicUrl (value);
      }
    }
  }

  [ExternalProperty ("property_isLogged", ExternalPropertyAttribute.TabType.Advanced, 110)]
  public virtual bool IsLogged
  {
    get => _isLogged;
    set => ProcessChange (ref _isLogged, value, "Log plays");
  }

  public virtual int Height
  {
    get => _height;
    set => ProcessChange (ref _height, value, "Height");
  }

  public virtual int Width
  {
    get => _width;
    set => ProcessChange (ref _width, value, "Width");
  }

  // allows the ContentEditor to know whether a content item will play forever (=false) or should
  // have a set duration (=true) ie, an image will always play for the same time (and is a true),
  // while a video can play for different amounts of times - so (=false)
  public virtual bool RequiresDuration()
  {
    // Base defaults for subclasses: no fixed duration, neither file-based nor URL-based, the URL
    // may reference a file, and it may not be empty.
    return false;
  }

  public virtual bool IsFileBased()
  {
    return false;
  }

  public virtual bool IsUrlBased()
  {
    return false;
  }

  public virtual bool CanUrlReferenceFile()
  {
    return true;
  }

  public virtual bool CanUrlBeEmpty()
  {
    return false;
  }

  [ExternalProperty ("property_suggestedRecurrence")]
  public virtual Recurrence SuggestedRecurrence
  {
    get => _suggestedRecurrence;
    set => ProcessChange (ref _suggestedRecurrence, value, "Suggested recurrence", Changed);
  }

  [XmlIgnore]
  public virtual Color BackColor
  {
    get
    {
      // If the stored text cannot be parsed, a warning is logged and Color.Transparent is
      // returned.
      Color backColor = Color.Transparent;
      try
      {
        backColor = Forms.ColorFromText (BackColorHtml);
      }
      catch
      {
        Logger.WarnFormat ("Failure parsing color from '{0}'", BackColorHtml);
      }
      return backColor;
    }
    set => BackColorHtml = Forms.ColorToText (value);
  }

  public virtual string BackColorHtml
  {
    get => _backColorHtml;
    set
    {
      // Null becomes an empty string, so the stored text is never null after this setter runs.
      string textVal = string.IsNullOrEmpty (value) ? "" : value;
      ProcessChange (ref _backColorHtml, textVal, "Background color");
    }
  }

  public virtual void CollectAncestorVariables (IDictionary <string, Tuple <ILevel, string>> dict, DatabaseSettings settings)
  {
    // add variables from database settings & location (if this is a sub-contents)
    if (dict == null)
    {
      throw new ArgumentNullException ("dict");
    }

    // Climbs the Content parent chain, and only the top content reads the settings. For example,
    // settings X=1, parent X=2 and this X=3 give dict X=(this,"3").
    Content parentContent = Parent as Content;
    if (parentContent != null)
    {
      parentContent.CollectAllVariables (dict, settings);
    }
    else if (settings != null)
    {
      foreach (KeyValuePair <string, string> keyValuePair in settings.Variables)
      {
        dict [keyValuePair.Key] = new Tuple <ILevel, string> (settings, keyValuePair.Value);
      }
    }
  }

  public virtual void CollectAllVariables (IDictionary <string, Tuple <ILevel, string>> dict, DatabaseSettings settings)
  {
    // add variables from database settings & location (if this is a sub-contents)
    CollectAncestorVariables (dict, settings);

    // Then variables of this content, which may override the ones in database & collection
    foreach (KeyValuePair <string, string> keyValuePair in _variables)
    {
      dict [keyValuePair.Key] = new Tuple <ILevel, string> (this, keyValuePair.Value);
    }
  }

  protected override IList <ILevel> DependentPersistentItems
  {
    get
    {
      // Extends the base list with each non-null child object and every additional resource;
      // reading AdditionalResources creates that list if needed.
      List <ILevel> list = new List <ILevel> (base.DependentPersistentItems);

      if (PrePlayUserInput != null)
      {
        list.Add (PrePlayUserInput);
      }

      if (SuggestedRecurrence != null)
      {
        list.Add (SuggestedRecurrence);
      }

      if (DynamicUrl != null)
      {
        list.Add (DynamicUrl);
      }

      if (Condition != null)
      {
        list.Add (Condition);
      }

      if (WorkflowInfo != null)
      {
        list.Add (WorkflowInfo);
      }

      list.AddRange (AdditionalResources);

      return list;
    }
  }

  public override void Assign (object source)
  {
    // Assigning an object to itself is skipped.
    if (this == source)
    {
      return;
    }

    base.Assign (source);

    // Throws InvalidCastException when the source is not a Content.
    Content content = (Content) source;

    CreationTime = content.CreationTime;
    // With Cloning set, reference members are deep-copied; otherwise the source's objects are
    // passed to the setters as they are.
    Contents = Cloning ? CloneStringToGuidDictionary (content.Contents) : content.Contents;
    DynamicUrl = Cloning ? Clone (content.DynamicUrl) : content.DynamicUrl;
    Description = content.Description;
    CategoryTag = content.CategoryTag;
    UpdateInterval = content.UpdateInterval;
    IsLogged = content.IsLogged;
    // Copied through ticks, which sets the field without the Duration check.
    DurationTicks = content.DurationTicks;
    DurationVariableName = content.DurationVariableName;
    SuggestedRecurrence = Cloning ? Clone (content.SuggestedRecurrence) : content.SuggestedRecurrence;
    _ = content.AdditionalResources;
    AdditionalResources = Cloning ? CloneEnumerable (content.AdditionalResources) : content.AdditionalResources;
    BarCodes = Cloning ? CloneEnumerable (content.BarCodes) : content.BarCodes;
    UseExactDuration = content.UseExactDuration;
    // Goes through the Color form, so a source color text that fails to parse is copied as
    // Transparent.
    BackColor = content.BackColor;
    Width = content.Width;
    Height = content.Height;
    Opacity = content.Opacity;
    LegacyId = content.LegacyId;
    PrePlayUserInput = Cloning ? Clone (content.PrePlayUserInput) : content.PrePlayUserInput;
    IsBarCodeRegularExpression = content.IsBarCodeRegularExpression;
    Variables = Cloning ? CloneDictionary (content.Variables) : content.Variables;
    Condition = Cloning ? Clone (content.Condition) : content.Condition;
    WorkflowInfo = Cloning ? Clone (content.WorkflowInfo) : content.WorkflowInfo;
    IsOriginalItem = content.IsOriginalItem;
    RelatedItemId = content.RelatedItemId;
    Advertiser = content.Advertiser;
    WorkflowStatus = content.WorkflowStatus;
    Label = content.Label;
  }

  [XmlElement ("Id")]
  public virtual int LegacyId
  {
    get => _legacyId;
    set => _legacyId = value;
  }

  public virtual int CompareTo (Content content)
  {
    // Orders by Name using culture-sensitive string comparison; a null argument throws.
    return Name.CompareTo (content.Name);
  }

  public override ICollection <DynamicUrl> Urls
  {
    get
    {
      // Starts from the base collection and adds this item's own location when it is set.
      var urls = base.Urls;
      if (DynamicUrl != null)
      {
        urls.Add (DynamicUrl);
      }
      return urls;
    }
  }

  public virtual bool IsContainerForScheduledItems => false;

  public virtual void SetDirty (string propertyName)
  {
    MarkChanged (propertyName);
    // Records the property change and also marks the whole item dirty.
    IsDirty = true;
  }

  public override List <AuditEntry> PendingChanges (User user)
  {
    if (WorkflowInfo != null && WorkflowInfo.IsDirty)
    {
      // A dirty WorkflowInfo is recorded as a WorkflowStatus change before the base method builds
      // the pending audit entries.
      MarkChanged ("WorkflowStatus");
    }

    return base.PendingChanges (user);
  }

  public virtual ApprovalStatus WorkflowStatus
  {
    get => _workflowStatus;
    set => ProcessChange (ref _workflowStatus, value, "Workflow status");
  }

  public virtual bool IsOriginalItem
  {
    get => _isOriginalItem;
    set => ProcessChange (ref _isOriginalItem, value, "Is original item");
  }

  public virtual Guid RelatedItemId
  {
    get => _relatedItemId;
    set => ProcessChange (ref _relatedItemId, value, "Related item");
  }

  /// <summary>
  /// UniqueId of the Advertiser whose campaign this item belongs to; Guid.Empty when none.
  /// </summary>
  public virtual Guid Advertiser
  {
    get => _advertiser;
    set => ProcessChange (ref _advertiser, value, "Advertiser");
  }

  public virtual Workflow WorkflowInfo
  {
    get => _workflowInfo;
    set => ProcessChange (ref _workflowInfo, value, "Workflow info");
  }

  #region IWorkflowItem Members

  public override bool ParentIdSpecified  => true;

  public virtual bool WorkflowStatusSpecified => true;

  public virtual bool IsOriginalItemSpecified => true;

  public virtual bool RelatedItemIdSpecified => true;

  public virtual bool WorkflowInfoSpecified => true;

  public virtual bool IsApproved => WorkflowStatus == ApprovalStatus.Approved;

  /// <summary>
  /// True only for an original item that has a related item id.
  /// </summary>
  public virtual bool HasWorkingCopy => IsOriginalItem && (RelatedItemId != Guid.Empty);

  #endregion

  private void InitializeContentsMap()
  {
    // Clearing first keeps entries left from before a newly assigned database set out of the map.
    // Add throws if two pairs share a key.
    _contents.Clear();

    if (_dbSerializableContentsSet.Count > 0)
    {
      foreach (GuidPair pair in _dbSerializableContentsSet)
      {
        _contents.Add (pair.Key, pair.Value);
      }
    }

    _contentsInitialized = true;
  }

  /// <summary>
  /// Backing field for Label, null until set.
  /// </summary>
  private string _label;
}
