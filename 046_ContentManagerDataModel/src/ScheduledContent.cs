/*
 * Models one scheduled entry in a playlist tree: a reference to a library content item, held both
 * as a loaded object and as a persisted id, name and type, plus its recurrences, interruptions,
 * behaviors, rules, transitions, condition, variables and nested scheduled children. Assigning
 * Content, directly or through UpdateReferences, keeps the id, name and type in step, and for a
 * template it rebuilds the region children. The Serializable* array properties carry the lists
 * through XML, while the plain properties route edits through change tracking. Copies are made by
 * Assign and then fixed up by PostCopy, which remaps behavior references between the source and
 * target playlists. Variable lookups and collection walk upward through parent levels, and
 * traversal helpers walk the child tree in pre-order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ContentManager.Util;
using ZalvaTro.Contracts.Contents;
using static Logging;
using Microsoft.VisualBasic;
using System.Xml.Serialization;

namespace ContentManager.DataModel;

/// <summary>
/// Lists the subclasses the XML serializer may meet in the ScheduledContents array, so derived
/// items are written with their type and read back as the same subclass.
/// </summary>
[XmlInclude(typeof(ScheduledFormatTemplate)), XmlInclude(typeof(ScheduledFormatTemplateRegion)), XmlInclude(typeof(ContentManager.DataModel.Apps.ScheduledSignApp)), XmlInclude(typeof(ScheduledCategory)), XmlInclude(typeof(ScheduledEvent))]
[Serializable]
public class ScheduledContent : ExternallyReferencedLevel, IScheduled, IScheduledContent, IScheduledAny, ICompanyItem, ITriggeredBehaviorProvider, ILevel, IAssignable, ICloneable, IVariablesProvider
{
    private Guid? _companyId;
    /// <summary>
    /// Mirror of the content's name, so Name still answers while Content is not loaded; the Content
    /// setter, the Name setter, Assign and XML all write it.
    /// </summary>
    private string _contentName = string.Empty;

    protected Content _content;
    protected IList<Recurrence> _recurrences = new List<Recurrence>();
    /// <summary>
    /// The reference never changes; every path that replaces children edits this one list in place.
    /// </summary>
    readonly IList<ScheduledContent> _scheduledContents = new List<ScheduledContent>();
    private IList<Interruption> _interruptions = new List<Interruption>();
    private IList<InteractiveClickBehavior> _clickBehaviors = new List<InteractiveClickBehavior>();
    private IList<InteractiveClickBehavior> _playBehaviors = new List<InteractiveClickBehavior>();
    private IList<TriggeredBehavior> _triggeredBehaviors = new List<TriggeredBehavior>();
    private IList<Rule> _rules = new List<Rule>();
    /// <summary>
    /// Persisted id of the referenced content and the key UpdateReferences resolves Content from;
    /// it is Guid.Empty when no content is assigned.
    /// </summary>
    protected Guid _contentUniqueId;

    private ScheduledInterval _absoluteSchedule;
    private TransitionData _inTransition;
    private TransitionData _outTransition;
    private BooleanValue _condition;

    /// <summary>
    /// Keys are compared with Event.Comparer, and the set, JSON and XML paths all fill this same
    /// instance rather than swapping it, so that comparer stays in force.
    /// </summary>
    readonly IDictionary<string, string> _variables = new Dictionary<string, string>(Event.Comparer);
    /// <summary>
    /// Held by the variable lookup and collection methods; their recursion takes each parent's lock
    /// in turn while still holding the child's.
    /// </summary>
    private readonly object _lock = new object();

    /// <summary>
    /// Always true, so under the XML serializer's Specified convention the inherited ParentId is
    /// always written out.
    /// </summary>
    public override bool ParentIdSpecified => true;

    public virtual Guid ContentUniqueId
    {
        get => _contentUniqueId;
        set => _contentUniqueId = value;
    }

    [XmlIgnore]
    public virtual Type ContentType { get; set; }

    [XmlElement("ContentType")]
    public virtual string SerializableContentType
    {
        get => ContentType?.AssemblyQualifiedName;
        set
        {
            if (value != null)
            {
                ContentType = TypeUtil.GetType(value);
            }
        }
    }

    public virtual string ContentName
    {
        get => _contentName;
        set => _contentName = value;
    }

    /// <summary>
    /// Numbers items that share a content id by their position in the sequence. For [A1, B, A2],
    /// where A1 and A2 share a content id, A2 meets A1 first (fixupCount becomes 2) and gets "A
    /// (2)". A1 sets the found flag and then meets A2, getting "A (1)". B has no twin and keeps its
    /// plain name.
    /// </summary>
    public static string GetDisplayName(IEnumerable<ScheduledContent> schContents, ScheduledContent schContent)
    {
        // If the highest safe fixup count kicks in, we don't guarantee that we'll produce a
        // unique identifier, so just avoid causing an excessively long while loop.
        if (schContents.Count() > 200)
        {
            return schContent.Name;
        }

        // Starts at 1 and counts the same-content items seen before the target, so the target's
        // own number is this count.
        int fixupCount = 1;
        bool foundScheduledContent = false;
        foreach (ScheduledContent item in schContents)
        {
            if (item == schContent)
            {
                if (fixupCount > 1)
                {
                    return string.Concat(item.Name, " (", fixupCount, ")");
                }

                foundScheduledContent = true;
            }
            else if (item.ContentUniqueId == schContent.ContentUniqueId)
            {
                if (foundScheduledContent)
                {
                    return string.Concat(item.Name, " (", fixupCount, ")");
                }

                fixupCount++;
            }
        }

        return schContent.Name;
    }

    [XmlIgnore]
    public override Type AuditType
    {
        // Prefers the runtime type of the loaded content, then the stored ContentType, and falls
        // back to the base type only when neither is known.
        get
        {
            Type auditType = base.AuditType;
            if (Content != null)
            {
                auditType = Content.GetType();
            }
            else if (ContentType != null)
            {
                auditType = ContentType;
            }

            return auditType;
        }
    }

    [XmlIgnore]
    public override string AuditName
    {
        // A parent channel wins over a parent playlist, so "Clip" under a channel reads "Clip -
        // (Channel: Lobby)" using the parent's runtime type name.
        get
        {
            string auditName = base.AuditName;

            var parentLevelCh = FindParentChannel() as ILevel;
            var parentLevelPl = FindParentPlaylist() as ILevel;

            ILevel parentLevel = parentLevelCh ?? parentLevelPl;
            if (parentLevel != null)
            {
                auditName = string.Format("{0} - ({1}: {2})", auditName, parentLevel.GetType().Name, parentLevel.Name);
            }

            return auditName;
        }
    }

    [XmlIgnore]
    public virtual Content Content
    {
        get => _content;
        // Name, type and id are taken from the new value before anything is written, so null
        // yields an empty name, a null type and Guid.Empty.
        set
        {
            var newName = value == null ? string.Empty : value.Name;
            var invariant = value != null ? value.UniqueId : Guid.Empty;
            var oldUniqueId = ContentUniqueId;

            _content = value;
            ContentName = newName;
            ContentType = value?.GetType();

            // Regions are rebuilt only when the id actually changes. Reassigning the same
            // template, as UpdateReferences does after a load, keeps the existing region children
            // and their settings.
            if (oldUniqueId != invariant)
            {
                ContentUniqueId = invariant;

                if (value is FormatTemplate newTemplate)
                {
                    AddRegionsForNewlyAssignedTemplate(newTemplate);
                }
            }
        }
    }

    [XmlIgnore]
    IContent IScheduledContent.Content => Content;

    /// <summary>
    /// Template supports both scheduled content (to deduce the template region for dynamic data feeds
    /// route) and content (for the template rendering to locate the scheduled content of interest
    /// for dynamic data feeds). If the latter is loaded from share and assigned to a template schedule
    /// content, we need to refresh the work set of scheduled content.
    /// This method is dedicated to the managers to use for assigning templates to scheduled content.
    /// </summary>
    private void AddRegionsForNewlyAssignedTemplate(FormatTemplate template)
    {
        // Ensure we start with an empty region slate.
        _scheduledContents.Clear();

        // Don't call Schedule because we presumably do not have parent playlist's own schedule.
        foreach (var templateRegion in template.FormatTemplateRegions)
        {
            // Assigning Content on the new region wrapper runs this same setter on it, which fills
            // its name, type and content id from the template region.
            var schedRegion = new ScheduledFormatTemplateRegion { IsNew = true, Content = templateRegion };
            AddContent(schedRegion);
        }
    }

    [XmlIgnore]
    public virtual IEnumerable<ScheduledContent> ScheduledContents
    {
        get => _scheduledContents;
        set => this.ReplaceMineWithTheirs(_scheduledContents, value);  // allow the owner to control the list
    }

    public virtual IEnumerable<ScheduledContent> DescendentScheduledContents
    {
        get => ScanScheduledContents();
    }

    /// <summary>
    /// Searches direct children only and matches either the child's own id or the id of its
    /// content, returning the first hit in list order.
    /// </summary>
    public virtual ScheduledContent FindScheduledContent(Guid id)
    {
        return ScheduledContents.FirstOrDefault(sc => id == sc.UniqueId || id == sc.ContentUniqueId);
    }

    public virtual ScheduledContent FindScheduledContent(string name)
    {
        // Direct children only; names are compared ignoring case under the current culture.
        return ScheduledContents.FirstOrDefault(sc => string.Equals(sc.Name, name, StringComparison.CurrentCultureIgnoreCase));
    }

    [XmlArray("ScheduledContents")]
    public virtual ScheduledContent[] SerializableScheduledContents
    {
        // The getter hands out a snapshot array, so editing it does not touch the children.
        get => ScheduledContents.ToArray();
        set
        {
            // Each element is re-added through AddContent so it gets the same bookkeeping as a
            // live insert; a null or empty array leaves no children.
            _scheduledContents.Clear();
            if (value != null && value.Length > 0)
            {
                foreach (ScheduledContent content in value)
                {
                    AddContent(content);
                }
            }
        }
    }


    [XmlIgnore]
    public override IList<ILevel> Nodes
    {
        // Builds a fresh read-only list of the direct children on every call, so indexing it
        // repeatedly in a loop rebuilds it each time.
        get
        {
            var retval = new List<ILevel>();

            foreach (ScheduledContent item in ScheduledContents)
            {
                retval.Add(item);
            }

            return retval.AsReadOnly();
        }
    }

    /// <summary>
    /// Find the nearest scheduled container from this scheduled content and upward the ancestry path.
    /// This returns:
    /// - scheduled category if found
    /// - scheduled template region if found
    /// 
    /// Another term for container is 'viewport'.
    /// </summary>
    public virtual ScheduledContent FindNearestContainer()
    {
        // Looks one level up only: the immediate parent is returned whatever its kind, or null
        // when the parent is not scheduled content, such as a playlist.
        if (this is ScheduledCategory
            || this is ScheduledFormatTemplateRegion)
        {
            return this;
        }

        return Parent as ScheduledContent;
    }

    public virtual ScheduledFormatTemplateRegion FindParentRegion()
    {
        return FindFirstAncestor<ScheduledFormatTemplateRegion>();
    }

    public virtual Playlist FindParentPlaylist()
    {
        return FindFirstAncestor<Playlist>();
    }

    public virtual ScheduledFormatTemplate FindParentTemplate()
    {
        return FindFirstAncestor<ScheduledFormatTemplate>();
    }

    public virtual Channel FindParentChannel()
    {
        return FindFirstAncestor<Channel>();
    }

    public override void UpdateReferences(IEntityLookupHelper data, bool clearDirty = true)
    {
        // Re-resolves Content from the stored id and then recurses into every child. A lookup that
        // returns null sets ContentUniqueId to Guid.Empty through the Content setter, and
        // clearDirty is only passed on to the children.
        Guid id = ContentUniqueId;

        AssignContentFromId(data, id);

        foreach (var schContent in ScheduledContents)
        {
            schContent.UpdateReferences(data, clearDirty);
        }
    }

    protected virtual void AssignContentFromId(IEntityLookupHelper data, Guid contentId)
    {
        // Make it our content
        Content = data.FindContent(contentId);
    }

    /// <summary>
    /// What deployment does with the referenced item, from the item's type: templates and their
    /// regions by the scheduled item's class, library contents by their type; any other library
    /// content, or one not resolved yet, is a file to ship.
    /// </summary>
    [XmlIgnore]
    public virtual ContentKind ContentKind
    {
        // The item's own class is checked first, so a template or region wrapper is classed that
        // way whatever its content. Otherwise the loaded content's runtime type is used before the
        // stored ContentType, and IsAssignableFrom also accepts subclasses of each content type.
        get
        {
            if (this is ScheduledFormatTemplate) return ContentKind.Template;
            if (this is ScheduledFormatTemplateRegion) return ContentKind.TemplateRegion;

            var type = Content?.GetType() ?? ContentType;
            if (type == null) return ContentKind.File;
            if (typeof(ImageContent).IsAssignableFrom(type)) return ContentKind.Image;
            if (typeof(VideoContent).IsAssignableFrom(type)) return ContentKind.Video;
            if (typeof(TvContent).IsAssignableFrom(type)) return ContentKind.LiveVideo;
            if (typeof(PowerPointContent).IsAssignableFrom(type)) return ContentKind.Presentation;
            if (typeof(SyndicatedContent).IsAssignableFrom(type)) return ContentKind.RSSFeed;
            return ContentKind.File;
        }
    }

    /// <summary>How the player scales and places this item; null leaves it to the content.</summary>
    public virtual TransformationSettings Transformation { get; set; }

    public virtual BooleanValue Condition
    {
        get => _condition;
        set => ProcessChange(ref _condition, value, nameof(Condition));
    }

    /// <summary>
    /// An item's own condition overrides the content's; with neither present the result is null.
    /// </summary>
    public virtual BooleanValue EffectiveCondition => _condition ?? Content?.Condition;

    [XmlArray("Recurrences")]
    public virtual Recurrence[] SerializableRecurrences
    {
        get => Recurrences.ToArray();
        // Replaces the list outright without change marking, as suits deserialization; the List
        // constructor rejects a null array.
        set => _recurrences = new List<Recurrence>(value);
    }

    [XmlIgnore]
    public virtual IEnumerable<Recurrence> Recurrences
    {
        get => _recurrences;
        set => ProcessListChange(_recurrences, value);  // allow the owner to control the list
    }

    protected void ClearRecurrences()
    {
        _recurrences.Clear();
    }

    /// <summary>
    /// Empties the list and refills it in place without marking a change; null leaves the list
    /// empty.
    /// </summary>
    protected void ReplaceRecurrences(IList<Recurrence> value)
    {
        ClearRecurrences();

        if (value != null)
        {
            foreach (Recurrence rec in value)
            {
                _recurrences.Add(rec);
            }
        }
    }

    public virtual void AddRecurrence(Recurrence recurrence)
    {
        // The recurrence is flagged as a company item, inherits this item's change-tracking switch
        // and marks "Recurrences" changed.
        AddChild(recurrence, _recurrences, "Recurrences");
    }

    public virtual void RemoveRecurrence(Recurrence recurrence)
    {
        // The change mark is set even when the recurrence was not in the list.
        _recurrences.Remove(recurrence);
        MarkChanged("Recurrences");
    }

    public virtual void ReplaceRecurrence(Recurrence oldRecurrence, Recurrence newRecurrence)
    {
        ArgumentNullException.ThrowIfNull(oldRecurrence, nameof(oldRecurrence));
        ArgumentNullException.ThrowIfNull(newRecurrence, nameof(newRecurrence));

        ReplaceChild(oldRecurrence, newRecurrence, _recurrences, "Recurrences");
    }

    public virtual void ReplaceRecurrenceAt(int index, Recurrence newRecurrence)
    {
        // The range is checked before the null check, so a bad index reports first even when
        // newRecurrence is also null.
        if (index < 0 || index >= _recurrences.Count)
        {
            throw new ArgumentException("Index is out of range of existing recurrences list.");
        }

        ArgumentNullException.ThrowIfNull(newRecurrence, nameof(newRecurrence));

        ReplaceChildAt(index, newRecurrence, _recurrences, "Recurrences");
    }

    public virtual DateTime? LastRecurrenceOrInterruptionDate()
    {
        // Null means open-ended. Any recurrence without a last date makes the result null and ends
        // the scan, and interruptions are examined only while the result is still a date.
        // Recurrences ending on the 5th and 20th plus an interruption ending on the 12th give the
        // 20th; no recurrences at all gives null.
        DateTime? result = null;
        foreach (var item in Recurrences)
        {
            result = LatestLastDate(result, item.LastDate());

            if (result == null)
            {
                break;
            }
        }

        if (result != null)
        {
            foreach (Interruption item in Interruptions)
            {
                result = LatestLastDate(result, item.LastDate());
                if (result == null)
                {
                    break;
                }
            }
        }

        return result;
    }

    private static DateTime? LatestLastDate(DateTime? result, DateTime? recurrenceLastDate)
    {
        // A missing date wins over any running maximum and forces null; otherwise the later of the
        // two is kept, and a null running value starts from DateTime.MinValue.
        if (recurrenceLastDate == null)
        {
            result = null;
        }
        else if (recurrenceLastDate.Value > (result ?? DateTime.MinValue))
        {
            result = recurrenceLastDate.Value;
        }

        return result;
    }

    /// <summary>
    /// Checks the expire status for scheduled content.
    /// </summary>
    /// <param name="expireDate">The expire date.</param>
    /// <param name="expiredContent">Collection of expired scheduled content.</param>
    public virtual void AddExpiredScheduledContent(DateTime expireDate, IList<ScheduledContent> expiredContent)
    {
        // Checks this item before its children, so the result list comes out in pre-order over the
        // whole subtree.
        CheckAndAddExpiredScheduledContent(expireDate, expiredContent);

        foreach (var schedContent in ScheduledContents)
        {
            schedContent.AddExpiredScheduledContent(expireDate, expiredContent);
        }
    }

    protected virtual void CheckAndAddExpiredScheduledContent(DateTime expireDate, IList<ScheduledContent> expiredContent)
    {
        // An open-ended item is treated as lasting forever and is never expired. Otherwise it is
        // expired only when expireDate falls strictly after its last date.
        var lastDate = LastRecurrenceOrInterruptionDate() ?? DateTime.MaxValue;

        if (expireDate > lastDate)
        {
            expiredContent.Add(this);
        }
    }

    public virtual void AddInterruption(Interruption interruption)
    {
        AddChild(interruption, _interruptions, nameof(Interruptions));
    }

    public virtual void RemoveInterruption(Interruption interruption)
    {
        _interruptions.Remove(interruption);
        MarkChanged(nameof(Interruptions));
    }

    public virtual void ReplaceInterruption(Interruption oldInterruption, Interruption newInterruption)
    {
        ArgumentNullException.ThrowIfNull(oldInterruption, nameof(oldInterruption));
        ArgumentNullException.ThrowIfNull(newInterruption, nameof(newInterruption));

        ReplaceChild(oldInterruption, newInterruption, _interruptions, nameof(Interruptions));
    }

    public virtual void ReplaceInterruptionAt(int index, Interruption newInterruption)
    {
        if (index < 0 || index >= _interruptions.Count)
        {
            throw new ArgumentException("Index is out of range of existing interruptions list.");
        }

        ArgumentNullException.ThrowIfNull(newInterruption, nameof(newInterruption));

        ReplaceChildAt(index, newInterruption, _interruptions, nameof(Interruptions));
    }

    [XmlIgnore]
    public virtual IEnumerable<Interruption> Interruptions
    {
        get => _interruptions;
        protected internal set => ProcessListChange(_interruptions, value); //allow the owner to control the list
    }

    [XmlArray("Interruptions")]
    public virtual Interruption[] SerializableInterruptions
    {
        get => Interruptions.ToArray();
        set => _interruptions = new List<Interruption>(value);
    }

    /// <summary>
    /// Test whether or not this scheduled content will occur on the specified DateTime
    /// starts on  and ends on are respected here 
    /// 
    /// ends after, skip the event if the end condition is satisfied
    /// </summary>
    /// <param name="dt"></param>
    /// <returns></returns>
    public virtual bool OccursOn(DateTime dt)
    {
        // True as soon as any recurrence matches; with no recurrences it is false, and
        // interruptions are not consulted here.
        bool result = false;

        foreach (var recurr in Recurrences)
        {
            //if we are within range...
            if (recurr.OccursOn(dt))
            {
                result = true;
                break;
            }
        }

        return result;
    }

    [XmlIgnore]
    public virtual IEnumerable<InteractiveClickBehavior> ClickBehaviors
    {
        // Recreated on demand if the field is null, so callers always get a list.
        get => _clickBehaviors ??= new List<InteractiveClickBehavior>();
        set
        {
            // After the list is replaced, each behavior in it is flagged as a company item.
            ProcessListChange(_clickBehaviors,
                              value,
                              "Interactivity");

            foreach (var behavior in _clickBehaviors)
            {
                behavior.IsCompanyItem = true;
            }
        }
    }

    [XmlArray("ClickBehaviors")]
    public virtual InteractiveClickBehavior[] SerializableClickBehaviors
    {
        get => ClickBehaviors.ToArray();
        // Deserialization path: it replaces the list directly, without change tracking or the
        // company-item flagging the ClickBehaviors setter does.
        set => _clickBehaviors = new List<InteractiveClickBehavior>(value);
    }

    [XmlIgnore]
    public virtual IEnumerable<InteractiveClickBehavior> PlayBehaviors
    {
        get => _playBehaviors ??= new List<InteractiveClickBehavior>();
        set
        {
            ProcessListChange(_playBehaviors,
                              value,
                              "Play behaviors");

            foreach (var behavior in _playBehaviors)
            {
                behavior.IsCompanyItem = true;
            }
        }
    }

    [XmlArray("PlayBehaviors")]
    public virtual InteractiveClickBehavior[] SerializablePlayBehaviors
    {
        get => PlayBehaviors.ToArray();
        set => _playBehaviors = new List<InteractiveClickBehavior>(value);
    }

    [XmlIgnore]
    public virtual IEnumerable<TriggeredBehavior> TriggeredBehaviors
    {
        get => _triggeredBehaviors ??= new List<TriggeredBehavior>();
        set
        {
            ProcessListChange(_triggeredBehaviors, value, "Triggered behaviors");

            // Triggers with no behavior are skipped, so only existing behaviors are flagged.
            foreach (var behavior in _triggeredBehaviors.Select(trigger => trigger.Behavior).Where(behavior => behavior is not null))
            {
                behavior.IsCompanyItem = true;
            }
        }
    }

    [XmlArray("TriggeredBehaviors")]
    public virtual TriggeredBehavior[] SerializableTriggeredBehaviors
    {
        get => TriggeredBehaviors.ToArray();
        set
        {
            // A null array leaves the current trigger list in place.
            if (value != null)
            {
                _triggeredBehaviors = new List<TriggeredBehavior>(value);
            }
        }
    }

    public virtual bool SupportsLegacyClickBehaviors
    {
        // Always true at this level; the member is virtual, so subclasses may answer differently.
        get => true;
    }

    [XmlIgnore]
    public virtual IEnumerable<Rule> Rules
    {
        get => _rules ??= new List<Rule>();
        set => ProcessListChange(_rules, value, "Rules");
    }

    [XmlArray("Rules")]
    public virtual Rule[] SerializableRules
    {
        get => Rules.ToArray();
        set => _rules = new List<Rule>(value);
    }

    public virtual ScheduledInterval AbsoluteSchedule
    {
        get => _absoluteSchedule;
        set => ProcessChange(ref _absoluteSchedule, value, "Absolute schedule", BaseLevel.Changed);
    }

    /// <summary>
    /// True only when a schedule is set and it reports itself valid.
    /// </summary>
    public virtual bool HasAbsoluteSchedule => AbsoluteSchedule?.IsValid ?? false;

    [ExternalProperty("property_inTransition")]
    public virtual TransitionData InTransition
    {
        get => _inTransition;
        set => ProcessChange(ref _inTransition, value, "In transition data", BaseLevel.Changed);
    }

    [ExternalProperty("property_outTransition")]
    public virtual TransitionData OutTransition
    {
        get => _outTransition;
        set => ProcessChange(ref _outTransition, value, "Out transition data", BaseLevel.Changed);
    }

    /// <inheritdoc/>
    [XmlIgnore]
    public override string Name
    {
        // Reads the loaded content's name when there is one. Writes go through to the content and
        // the mirror; with no content loaded a write is dropped.
        get => Content is null ? ContentName : Content.Name;
        set
        {
            if (Content is not null)
            {
                Content.Name = value;
                ContentName = value ?? string.Empty;
            }
        }
    }

    [XmlIgnore]
    [ExternalProperty("property_variables")]
    public virtual IDictionary<string, string> Variables
    {
        get => _variables;
        set => ProcessDictionaryChange(_variables, value, nameof(Variables));
    }

    [XmlIgnore]
    public virtual string DbSerializableVariables
    {
        // Stores the variables as JSON; deserializing writes into the existing dictionary, keeping
        // its key comparer.
        get => JsonDictionarySerializer.Serialize(_variables);
        set => JsonDictionarySerializer.Deserialize(value, _variables);
    }

    public virtual SerializableDictionary<string, string> SerializableVariables
    {
        get => new SerializableDictionary<string, string>(Variables);
        set
        {
            // Cleared and refilled in place; two keys that the comparer treats as equal make
            // Dictionary.Add throw an ArgumentException.
            _variables.Clear();
            if (value != null)
            {
                foreach (KeyValuePair<string, string> entry in value)
                {
                    _variables.Add(entry.Key, entry.Value);
                }
            }
        }
    }

    /// <inheritdoc />
    public virtual bool TryGetTypedVariable<T>(string varName, bool includeContext, out T value)
    {
        // Only double, int, bool and TimeSpan are handled. For example "12" read as int gives 12
        // and true, while "12.5" read as int logs a warning and returns false with value left at
        // default.
        value = default;
        if (!TryGetVariableValue(varName, includeContext, out string stringValue))
        {
            return false;
        }

        bool success;

        if (typeof(T) == typeof(double))
        {
            // With no format provider, double.TryParse uses the current culture, so the decimal
            // separator depends on the machine's settings.
            success = double.TryParse(stringValue, out double numValue);
            if (success)
            {
                value = (T)(object)numValue;
            }
        }
        else if (typeof(T) == typeof(int))
        {
            success = int.TryParse(stringValue, out int intValue);
            if (success)
            {
                value = (T)(object)intValue;
            }
        }
        else if (typeof(T) == typeof(bool))
        {
            success = bool.TryParse(stringValue, out bool boolValue);
            if (success)
            {
                value = (T)(object)boolValue;
            }
        }
        else if (typeof(T) == typeof(TimeSpan))
        {
            success = TimeSpan.TryParse(stringValue, out TimeSpan tsValue);
            if (success)
            {
                value = (T)(object)tsValue;
            }
        }
        else
        {
            // Unsupported target types are logged as errors and reported as not found rather than
            // throwing.
            Logger.Error($"Unexpected type passed to TryGetTypedVariable: {typeof(T)}. Ignoring.");
            return false;
        }

        if (!success)
        {
            Logger.Warn($@"{nameof(ScheduledContent)}: did not understand {varName} +  variable value ""{stringValue}"". Ignoring.");
            return false;
        }

        return success;
    }

    public virtual void CollectAllVariables(IDictionary<string, Tuple<ILevel, string>> dict, DatabaseSettings settings)
    {
        // Ancestors are written first, then the content's variables, then this item's, so later
        // writes win: own values override content values, which override inherited ones. If a
        // channel sets x=1 and this item sets x=2, dict["x"] ends as (this, "2").
        lock (_lock)
        {
            // Under a playlist the walk jumps to the playlist's channel or location, so the
            // playlist's own variables are not collected here.
            if (Parent is Playlist)
            {
                if (Parent.Parent is Channel ch)
                {
                    ch.CollectAllVariables(dict, settings);
                }
                else if (Parent.Parent is Location loc)
                {
                    loc.CollectAllVariables(dict, settings);
                }
            }
            else if (Parent is ScheduledContent sp)
            {
                sp.CollectAllVariables(dict, settings);
            }

            Content?.CollectAllVariables(dict, settings);

            // The indexer overwrites earlier entries instead of throwing on a duplicate key, which
            // is what gives the override order.
            foreach (KeyValuePair<string, string> item in _variables)
            {
                dict[item.Key] = new Tuple<ILevel, string>(this, item.Value);
            }
        }
    }

    /// <inheritdoc />
    public virtual bool TryGetVariableValue(string name, bool includeContext, out string value)
    {
        var found = false;

        lock (_lock)
        {
            // Lookup order is this item, then its content, then, when includeContext is set, the
            // parent scheduled item with the same rules. The climb stops at the first parent that
            // is not scheduled content, so channels are not reached here.
            found = _variables.TryGetValue(name, out value);
            if (!found && Content != null)
            {
                found = Content.Variables.TryGetValue(name, out value);
            }

            if (!found & includeContext)
            {
                if (Parent is ScheduledContent sp)
                {
                    found = sp.TryGetVariableValue(name, includeContext, out value);
                }
            }
        }

        return found;
    }

    /// <inheritdoc/>
    public override void AddChildLevel(ILevel child, Guid nextSiblingId)
    {
        if (child != null)
        {
            if (child is ScheduledContent scheduledContent)
            {
                // The position IndexOfId reports for nextSiblingId is used as the insertion index;
                // children that are not scheduled content are ignored.
                int index = IndexOfId(nextSiblingId, _scheduledContents);
                AddContent(index, scheduledContent);
            }
        }
    }

    /// <inheritdoc/>
    public override void AddChildLevel(ILevel child, int index)
    {
        if (child is not null)
        {
            if (child is ScheduledContent scheduledContent)
            {
                AddContent(index, scheduledContent);
            }
        }
    }

    /// <inheritdoc/>
    public override void DeleteChildLevel(ILevel child)
    {
        if (child is not null)
        {
            if (child is ScheduledContent scheduledContent)
            {
                // Children that are not scheduled content are ignored silently.
                DeleteContent(scheduledContent);
            }
        }
    }

    /// <inheritdoc/>
    public override void ReplaceChildLevel(ILevel child)
    {
        if (child is not null)
        {
            if (child is ScheduledContent scheduledContent)
            {
                // The child is replaced within the direct children list under the "Scheduled
                // content" change name.
                Replace(scheduledContent, _scheduledContents, "Scheduled content");
            }
        }
    }

    public virtual void AddContent(ScheduledContent content)
    {
        // Appends by inserting at the current count.
        AddContent(_scheduledContents.Count, content);
    }

    public virtual void AddContent(int index,
                                   ScheduledContent content)
    {
        Add(index, content, _scheduledContents, "Scheduled content");
    }
    /// <summary>
    /// Move a scheduled item from one playlist to another. We will keep its identity
    /// because for reference from dyndata route from services.
    /// </summary>
    /// <param name="index"></param>
    /// <param name="schItem"></param>
    public virtual void AddContentForMove(int index, ScheduledContent schItem)
    {
        AddForMove(index, schItem, _scheduledContents, "Scheduled content");
    }

    public virtual int IndexOfScheduledContent(ScheduledContent sc)
    {
        return _scheduledContents.IndexOf(sc);
    }

    public virtual ScheduledContent Schedule(IEntityLookupHelper dataHelper, int index, Content content)
    {
        ScheduledContent schContent;

        // Picks the wrapper class from the content's type, checking categories first, then
        // template regions, then sign apps; anything else gets a plain ScheduledContent.
        if (content is ContentCategory)
        {
            schContent = new ScheduledCategory();
        }
        else if (content is FormatTemplateRegion)
        {
            schContent = new ScheduledFormatTemplateRegion();
        }
        else if (content is ContentManager.DataModel.Apps.SignApp)
        {
            schContent = new ContentManager.DataModel.Apps.ScheduledSignApp();
        }
        else
        {
            schContent = new ScheduledContent();
        }

        schContent.IsNew = true;
        schContent.Content = content;
        // Cleared after Content is assigned, so the wrapper starts from no recurrences, or only
        // the suggested one added below.
        schContent._recurrences.Clear();

        if (content.SuggestedRecurrence is not null)
        {
            // The suggestion is copied so that editing this schedule never alters the content's
            // own suggested recurrence.
            var cloneRecurrence = CopyLevel(content.SuggestedRecurrence);
            cloneRecurrence.IsCompanyItem = true;
            schContent.AddRecurrence(cloneRecurrence);
        }

        AddContent(index, schContent);

        // A category expands into its members, scheduled inside the new wrapper at consecutive
        // positions. Ids the lookup cannot find are skipped without leaving gaps, because i
        // advances only on a hit, and nested categories expand recursively.
        if (content is ContentCategory category)
        {
            var i = 0;
            foreach (var contentId in category.Contents.Values)
            {
                var indexedContent = dataHelper.FindContent(contentId);
                if (indexedContent is not null)
                {
                    // Parent is set explicitly on the returned child after it has been scheduled.
                    schContent.Schedule(dataHelper, i++, indexedContent).Parent = schContent;
                }
            }
        }

        return schContent;
    }

    /// <summary>
    /// Delete a scheduled content
    /// </summary>
    /// <param name="schContent"></param>
    public virtual void DeleteContent(ScheduledContent schContent)
    {
        // After removing the item from this list, every remaining child is asked to remove it too,
        // so the item disappears wherever it sits in this subtree. Each call walks the whole
        // subtree below this item.
        Delete(schContent, _scheduledContents, "Scheduled content");

        //recursive delete, in case it's a category
        foreach (ScheduledContent nestedSchContent in ScheduledContents.Where(x => x != null))
        {
            nestedSchContent.DeleteContent(schContent);
        }
    }

    public virtual void DeleteContentForMove(ScheduledContent schContent)
    {
        DeleteForMove(schContent, _scheduledContents, "Scheduled content");

        // recursive delete, in case it's a category
        foreach (ScheduledContent nestedSchContent in ScheduledContents.Where(x => x != null))
        {
            nestedSchContent.DeleteContentForMove(schContent);
        }
    }

    /// <summary>
    /// Move content by index
    /// </summary>
    /// <param name="index"></param>
    /// <param name="schContent"></param>
    /// <returns></returns>
    public virtual bool MoveContent(int index, ScheduledContent schContent)
    {
        return Move(index, schContent, _scheduledContents, "Scheduled content");
    }

    /// <summary>
    /// Runs a depth-first pre-order visit of this item and all its descendants, and does nothing
    /// when no iterator is given.
    /// </summary>
    public virtual void IterateScheduledContents(LevelIterator<ScheduledContent> iterator)
    {
        if (iterator != null)
        {
            IterateScheduledContents(this, iterator, out bool _);
        }
    }

    static void IterateScheduledContents(ScheduledContent sc,
                                         LevelIterator<ScheduledContent> iterator,
                                         out bool keepGoing)
    {
        // The visitor sees the parent before its children. Clearing keepGoing stops the children,
        // and because the flag is passed back out it also stops the remaining siblings at every
        // level above.
        iterator(sc, out keepGoing);

        if (keepGoing)
        {
            // The children are copied before iterating, so a visitor may add or remove children
            // without breaking the loop.
            foreach (BaseLevel childLevel in sc.ScheduledContents.ToList())
            {
                IterateScheduledContents((ScheduledContent)childLevel, iterator, out keepGoing);

                if (!keepGoing)
                {
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Child items mark themselves dirty without telling this item, so each dirty list is turned
    /// into a change on its property name here, before the base class builds the audit entries.
    /// </summary>
    public override List<AuditEntry> PendingChanges(User user)
    {
        // since the behaviors are marked dirty dynamically, do some work ahead of time
        foreach (var behavior in ClickBehaviors)
        {
            if (behavior.IsDirty)
            {
                MarkChanged("Interactivity");
                break;
            }
        }

        foreach (var behavior in PlayBehaviors)
        {
            if (behavior.IsDirty)
            {
                MarkChanged("Play behaviors");
                break;
            }
        }

        if (TriggeredBehaviors.Any(trigger => trigger.IsDirty))
        {
            MarkChanged("Triggers");
        }

        foreach (Interruption item in Interruptions)
        {
            if (item.IsDirty)
            {
                MarkChanged("Interruptions");
                break;
            }
        }

        foreach (Recurrence rec in Recurrences)
        {
            if (rec.IsDirty)
            {
                MarkChanged("Recurrences");
                break;
            }
        }

        foreach (Rule rule in Rules)
        {
            if (rule.IsDirty)
            {
                MarkChanged("Rules");
                break;
            }
        }

        return base.PendingChanges(user);
    }

    /// <summary>
    /// Returns the id of the index-th (zero-based) item whose content id equals globalId, or
    /// Guid.Empty when there are fewer matches. For [A(X), B(Y), C(X)], globalId X with index 1
    /// gives C's id.
    /// </summary>
    public static Guid FromGlobalIdToScheduledId<T>(IEnumerable<T> scheduledContents, Guid globalId, int index) where T : ScheduledContent
    {
        Guid retval = Guid.Empty;
        var count = 0;
        foreach (ScheduledContent item in scheduledContents)
        {
            if (item.ContentUniqueId == globalId)
            {
                if (count == index)
                {
                    retval = item.UniqueId;
                    break;
                }

                count++;
            }
        }

        return retval;
    }

    /// <summary>
    /// The inverse of FromGlobalIdToScheduledId: it counts earlier items per content id until the
    /// target is found. For [A(X), B(Y), C(X)] and C's id, the counts reach X=1 and Y=1, giving
    /// globalId X and index 1. An id that is not found leaves Guid.Empty and 0.
    /// </summary>
    public static void FromScheduledIdToGlobalId<T>(IEnumerable<T> scheduledContents, Guid schContentId, out Guid globalId, out int index) where T : ScheduledContent
    {
        globalId = Guid.Empty;
        index = 0;
        var globalIdCounts = new Dictionary<Guid, int>(scheduledContents.Count());
        foreach (ScheduledContent item in scheduledContents)
        {
            if (item.UniqueId == schContentId)
            {
                globalId = item.ContentUniqueId;
                globalIdCounts.TryGetValue(item.ContentUniqueId, out index);
                break;
            }

            if (globalIdCounts.TryGetValue(item.ContentUniqueId, out int count))
            {
                count++;
            }
            else
            {
                count = 1;
            }

            globalIdCounts[item.ContentUniqueId] = count;
        }
    }

    /// <summary>
    /// Post copy operations - performed on a copy, where children Ids are different from source
    /// </summary>
    /// <param name="dataHelper">Helps to locate Ids to adjust in this sub-tree</param>
    /// <param name="source">The original unaltered content. Used for mapping Ids between original and this newly created.</param>
    protected internal override void PostCopy(IDataLookupHelper dataHelper,
                                              ExternallyReferencedLevel source,
                                              IDictionary<Guid, Guid> idMap)
    {
        // Only a scheduled source is handled. Both parent playlists are found once here and reused
        // for the whole subtree below.
        var sourceSchContent = source as ScheduledContent;

        if (sourceSchContent is not null)
        {
            Playlist sourcePlaylist = sourceSchContent.FindParentPlaylist();
            Playlist targetPlaylist = FindParentPlaylist();

            PostCopy(dataHelper, sourcePlaylist, targetPlaylist, sourceSchContent, idMap);
        }
    }

    private void AddChild<T>(T child, IList<T> items, string propName) where T : BaseLevel, ICompanyItem
    {
        // Shared add path for the recurrence and interruption lists: the child is flagged as a
        // company item, inherits the change-tracking switch, and the named property is marked
        // changed.
        items.Add(child);
        child.IsCompanyItem = true;
        child.ChangeTrackingEnabled = ChangeTrackingEnabled;
        MarkChanged(propName);
    }

    private void ReplaceChild<T>(T oldChild, T newChild, IList<T> items, string propName) where T : BaseLevel, ICompanyItem
    {
        // Equal children are a no-op with no change mark. An oldChild that is not in the list
        // gives index -1, which the list indexer rejects.
        if (!oldChild.Equals(newChild))
        {
            int oldChildIndex = items.IndexOf(oldChild);
            items[oldChildIndex] = newChild;
            newChild.IsCompanyItem = true;
            newChild.ChangeTrackingEnabled = ChangeTrackingEnabled;
            MarkChanged(propName);
        }
    }

    private void ReplaceChildAt<T>(int index, T newChild, IList<T> items, string propName) where T : BaseLevel, ICompanyItem
    {
        // The slot is overwritten only when it holds something unequal, so writing back an equal
        // child marks nothing.
        if (!items[index].Equals(newChild))
        {
            items[index] = newChild;
            newChild.IsCompanyItem = true;
            newChild.ChangeTrackingEnabled = ChangeTrackingEnabled;
            MarkChanged(propName);
        }
    }

    private void PostCopy(IDataLookupHelper dataHelper,
                          Playlist? sourcePlaylist,
                          Playlist? targetPlaylist,
                          ScheduledContent source,
                          IDictionary<Guid, Guid> idMap)
    {
        // Maintain the linkage to content now, not at save-time, because if the content is a manager (template),
        // it could create new scheduled regions and this logic would occur too late for that.
        if (Content is not null)
        {
            AddIdReference(Content, nameof(ScheduledContent), UniqueId.ToString());
        }

        // Behavior references are remapped only when both the copy and its source sit under a
        // playlist; the children are still visited either way.
        if (sourcePlaylist is not null && targetPlaylist is not null)
        {
            AdjustReferences(ClickBehaviors, _clickBehaviors, dataHelper, source, sourcePlaylist, targetPlaylist);
            AdjustReferences(PlayBehaviors, _playBehaviors, dataHelper, source, sourcePlaylist, targetPlaylist);
            AdjustTriggerReferences(dataHelper, source, sourcePlaylist, targetPlaylist);

            foreach (Rule rule in Rules)
            {
                rule.AdjustReferences(idMap);
            }
        }
        else
        {
            Logger.Warn($"Scheduled items do not belong to a playlist source={source} target={this}");
        }

        // Children are paired with the source's by position, so the copy's children must line up
        // with the source's in count and order.
        for (var index = 0; index < Nodes.Count; index++)
        {
            if (Nodes[index] is ScheduledContent childContent)
            {
                ILevel childSource = source.Nodes[index];
                childContent.PostCopy(dataHelper, sourcePlaylist, targetPlaylist, (ScheduledContent)childSource, idMap);
            }
        }
    }

    private void AdjustReferences(IEnumerable<InteractiveClickBehavior> sourceBehaviors,
                                  IList<InteractiveClickBehavior> behaviors,
                                  IDataLookupHelper dataHelper,
                                  ScheduledContent source,
                                  Playlist sourcePlaylist,
                                  Playlist targetPlaylist)
    {
        // Failures are gathered first and removed afterwards. The sourceBehaviors passed in are
        // this copy's own lists, so removing during the loop would alter the collection being
        // enumerated.
        var behaviorsToRemove = new List<InteractiveClickBehavior>();

        foreach (InteractiveClickBehavior behavior in sourceBehaviors)
        {
            if (!behavior.AdjustReferences(dataHelper, source, sourcePlaylist, targetPlaylist))
            {
                Logger.WarnFormat("The behavior {0} could not be copied. It will be removed.", behavior.ToString(dataHelper));
                behaviorsToRemove.Add(behavior);
            }
        }

        foreach (InteractiveClickBehavior behavior in behaviorsToRemove)
        {
            behaviors.Remove(behavior);
        }
    }

    private void AdjustTriggerReferences(IDataLookupHelper dataHelper,
                                         ScheduledContent source,
                                         Playlist sourcePlaylist,
                                         Playlist targetPlaylist)
    {
        // Triggers whose behavior is missing are dropped along with those whose remapping fails,
        // and removal again waits until after the loop.
        var triggersToRemove = new List<TriggeredBehavior>();

        foreach (TriggeredBehavior trigger in TriggeredBehaviors)
        {
            if (trigger.Behavior is null)
            {
                Logger.WarnFormat("The behavior for trigger {0} was null. It will be removed.", trigger);
                triggersToRemove.Add(trigger);
            }
            else if (!trigger.Behavior.AdjustReferences(dataHelper, source, sourcePlaylist, targetPlaylist))
            {
                Logger.WarnFormat("The behavior {0} could not be copied. It will be removed.", trigger.Behavior.ToString(dataHelper));
                triggersToRemove.Add(trigger);
            }
        }

        foreach (TriggeredBehavior trigger in triggersToRemove)
        {
            _triggeredBehaviors.Remove(trigger);
        }
    }

    public virtual bool HasContent => Content is not null;

    /// <summary>
    /// Self-assignment is skipped, and a source that is not scheduled content fails at the cast.
    /// With Cloning set, lists and nested objects are deep-copied; otherwise this item shares the
    /// source's instances.
    /// </summary>
    public override void Assign(object source)
    {
        if (this != source)
        {
            base.Assign(source);

            var sched = (ScheduledContent)source;

            // CompanyId runs before the lists are replaced, so its push-down reaches the children
            // and behaviors this item held before the assignment.
            CompanyId = sched.CompanyId;
            // The field is written directly so the Content setter's side effects, such as region
            // rebuilding, do not run; name, type and id are copied explicitly instead.
            _content = sched.Content;
            ContentType = sched.ContentType;
            ContentName = sched.ContentName;
            ContentUniqueId = sched.ContentUniqueId;

            Interruptions = Cloning ? CloneEnumerable(sched.Interruptions) : sched.Interruptions;
            Recurrences = Cloning ? CloneEnumerable(sched.Recurrences) : sched.Recurrences;
            Condition = Cloning ? Clone(sched.Condition) : sched.Condition;
            Transformation = sched.Transformation;
            ScheduledContents = Cloning ? CloneEnumerable(sched.ScheduledContents) : sched.ScheduledContents;
            ClickBehaviors = Cloning ? CloneEnumerable(sched.ClickBehaviors) : sched.ClickBehaviors;
            PlayBehaviors = Cloning ? CloneEnumerable(sched.PlayBehaviors) : sched.PlayBehaviors;
            TriggeredBehaviors = Cloning ? CloneEnumerable(sched.TriggeredBehaviors) : sched.TriggeredBehaviors;
            Rules = Cloning ? CloneEnumerable(sched.Rules) : sched.Rules;
            InTransition = Cloning ? Clone(sched.InTransition) : sched.InTransition;
            OutTransition = Cloning ? Clone(sched.OutTransition) : sched.OutTransition;
            Variables = Cloning ? CloneDictionary(sched.Variables) : sched.Variables;

            AbsoluteSchedule = Cloning ? Clone(sched.AbsoluteSchedule) : sched.AbsoluteSchedule;
        }
    }

    protected override IList<ILevel> DependentPersistentItems
    {
        get
        {
            // Gathers the items saved with this one: the non-null single objects, then every list.
            // Only direct children are included; each child reports its own dependents.
            var retval = new List<ILevel>(base.DependentPersistentItems);

            if (InTransition is not null)
            {
                retval.Add(InTransition);
            }

            if (OutTransition is not null)
            {
                retval.Add(OutTransition);
            }

            if (Condition is not null)
            {
                retval.Add(Condition);
            }

            if (AbsoluteSchedule is not null)
            {
                retval.Add(AbsoluteSchedule);
            }

            retval.AddRange(ClickBehaviors);
            retval.AddRange(PlayBehaviors);
            retval.AddRange(TriggeredBehaviors);
            retval.AddRange(Recurrences);
            retval.AddRange(Interruptions);
            retval.AddRange(ScheduledContents);
            retval.AddRange(Rules);

            return retval;
        }
    }

    private IEnumerable<ScheduledContent> ScanScheduledContents()
    {
        // A lazy depth-first pre-order walk that excludes this item; each level adds a nested
        // iterator, so deep trees cost more per yielded item.
        foreach (ScheduledContent curSc in ScheduledContents)
        {
            yield return curSc;

            foreach (ScheduledContent scheduledContent in curSc.ScanScheduledContents())
            {
                yield return scheduledContent;
            }
        }
    }

    /// <summary>
    /// Sets the company ID associated with this item.  This is settable for all child levels (children of Playlist)
    /// Content is a company item, however, it is not company ID settable.  Callers benefit from this being null
    /// as it means the company ID of the user can be used.
    /// </summary>
    [XmlIgnore]
    public virtual Guid? CompanyId
    {
        get => _companyId;
        // The new id is pushed to direct children, whose own setters carry it further down, and to
        // every behavior, recurrence and interruption. Rules, the condition and the transitions
        // are not updated.
        set
        {
            _companyId = value;
            foreach (ILevel level in Nodes)
            {
                if (level is ICompanyItem child)
                {
                    child.CompanyId = value;
                }
            }

            foreach (InteractiveClickBehavior behavior in ClickBehaviors)
            {
                behavior.CompanyId = value;
            }

            foreach (InteractiveClickBehavior behavior in PlayBehaviors)
            {
                behavior.CompanyId = value;
            }

            // Triggers with no behavior are skipped.
            foreach (InteractiveClickBehavior behavior in TriggeredBehaviors.Select(trigger => trigger.Behavior).Where(behavior => behavior is not null))
            {
                behavior.CompanyId = value;
            }

            foreach (Recurrence behavior in Recurrences)
            {
                behavior.CompanyId = value;
            }

            foreach (Interruption behavior in Interruptions)
            {
                behavior.CompanyId = value;
            }
        }
    }

    /// <summary>
    /// Property IsCompanyItem always returns true for ScheduledCategory. 
    /// However, Settings property IsCompanyItem can be true or false for each instance.
    /// Set method of this property doesn't do anything.
    /// </summary>
    [XmlIgnore]
    public virtual bool IsCompanyItem
    {
        // Because the setter ignores its value, AddChild and the behavior setters flagging this
        // type have no effect on it.
        get => true;
        set { }
    }
}
