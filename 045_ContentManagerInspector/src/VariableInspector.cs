/*
 * Finds where a chosen set of variable names is declared or used within one node of the content
 * tree and returns ComponentReference records. Inspect picks the path. A ScheduledContent node is
 * searched for uses in dynamic URLs, content-type fields, duration, click and play behaviors and
 * conditions. Location and Machine nodes are checked for declarations instead. Every search
 * compares names against SelectedVariables, and the use searches share the _hierarchy field set by
 * Inspect. The mode set by the constructor decides whether ReferenceContext holds a fixed label or
 * names the variable.
 */
using System.Text.RegularExpressions;
using ContentManager.DataModel;

namespace ContentManager.Inspector
{
    public class VariableInspector : IInspector
    {
        /// <summary>
        /// ListingMode labels references "Reference" or "Declaration". TreeMode puts the variable
        /// name into ReferenceContext instead.
        /// </summary>
        private enum Mode
        {
            ListingMode,
            TreeMode
        }

        private readonly Mode _mode;
        /// <summary>
        /// Inspect sets this at the start of each ScheduledContent inspection, before any use
        /// reference is built, and those builders copy it into their references. The declaration
        /// path computes its own hierarchy instead.
        /// </summary>
        private Hierarchy _hierarchy;

        /// <summary>
        /// The chained constructor runs first and sets TreeMode with an empty selection, then this
        /// body overrides the mode with ListingMode. While the list stays empty, every search below
        /// finds nothing unless names are later added to SelectedVariables.
        /// </summary>
        public VariableInspector()
            : this(new List<string>())
        {
            _mode = Mode.ListingMode;
        }

        /// <summary>
        /// The list is stored as given, so entries the caller adds to it later affect subsequent
        /// Inspect calls.
        /// </summary>
        public VariableInspector(List<string> selectedVariables)
        {
            _mode = Mode.TreeMode;
            SelectedVariables = selectedVariables;
        }

        /// <summary>
        /// Matching against this list uses List.Contains, which compares strings ordinally and is
        /// case-sensitive.
        /// </summary>
        public List<string> SelectedVariables { get; }

        public List<ComponentReference> Inspect(ContentManager.DataModel.ILevel node)
        {
            var references = new List<ComponentReference>();

            if (node is ScheduledContent scheduledContent)
            {
                // This must come before the searches below, which copy _hierarchy into each
                // reference.
                _hierarchy = Hierarchy.FromNode(scheduledContent);
                references.AddRange(GetVariableReferences(scheduledContent));
            }
            else
            {
                // Other nodes yield only declarations. A node that is neither a Location nor a
                // Machine yields an empty list.
                references.AddRange(GetDeclarations(node));
            }
            return references;
        }

        /// <summary>
        /// Builds a reference to a variable named in a content property. In TreeMode the context is
        /// the bare variable name, without the "Var: " prefix the other builders use. For example,
        /// ("Zip Code", "Zone1") gives context "Reference" in listing mode or "Zone1" in tree mode,
        /// with SecondaryLocationContext "Zip Code".
        /// </summary>
        private ComponentReference CreateContentPropertyReference(Guid contentId, string fieldName, string fieldValue)
        {
            return new ComponentReference
            {
                ContentUniqueId = contentId,
                ReferenceContext = _mode == Mode.ListingMode ? "Reference" : fieldValue,
                PrimaryLocationContext = ContextType.ContentProperty,
                SecondaryLocationContext = fieldName,
                Hierarchy = _hierarchy
            };
        }

        private List<ComponentReference> GetVariableReferences(ScheduledContent scheduledContent)
        {
            // Get references from DynamicUrls
            var references = new List<ComponentReference>();

            // The callback adds straight into the same references list and ignores the primary and
            // secondary contexts the iterator supplies.
            DynamicUrlIterator.IterateScheduledContentPaths(scheduledContent, references, (url, nodeCopy, primaryContext, secondaryContext) =>
            {
                GetDynamicUrlReferences(url, nodeCopy, references);
            });

            // Get references from Content
            if (scheduledContent?.Content != null)
            {
                Content content = scheduledContent.Content;
                // Handle aggregate data content types first
                switch (content)
                {
                    case YahooWeatherContent yahooWeatherContent:
                        references.AddRange(GetWeatherContentReferences(yahooWeatherContent));
                        break;
                    case EventListContent eventListContent:
                        references.AddRange(GetLiveDataContentReferences(eventListContent));
                        break;
                    case MapContent mapContent:
                        references.AddRange(GetWayfindingContentReferences(mapContent));
                        break;
                    case VirtualEarthContent virtualEarthContent:
                        references.AddRange(GetVirtualEarthContentReferences(virtualEarthContent));
                        break;
                    case ClockContent clockContent:
                        references.AddRange(GetClockContentReferences(clockContent));
                        break;
                    case SlotTopperContent slotTopperContent:
                        references.AddRange(GetSlotTopperContentReferences(slotTopperContent));
                        break;
                }

                if (!String.IsNullOrEmpty(content.DurationVariableName) && SelectedVariables.Contains(content.DurationVariableName))
                {
                    references.Add(CreateContentPropertyReference(content.UniqueId, "Duration", content.DurationVariableName));
                }

                // Look for interactivity in the ScheduledContent
                foreach (var clickBehavior in scheduledContent.ClickBehaviors)
                {
                    references.AddRange(GetInteractivityReferences(clickBehavior, scheduledContent.ContentUniqueId, ContextType.Interactivity));
                }

                foreach (var playBehavior in scheduledContent.PlayBehaviors)
                {
                    references.AddRange(GetInteractivityReferences(playBehavior, scheduledContent.ContentUniqueId, ContextType.PlayTrigger));
                }

                // Condition types other than these two are ignored. A BinaryOperation is walked as
                // a tree, while a single filter rule is checked directly.
                if (scheduledContent.Condition != null)
                {
                    // Recursively search conditions
                    switch (scheduledContent.Condition)
                    {
                        case BinaryOperation operation:
                            references.AddRange(GetConditionReferences(operation, scheduledContent.ContentUniqueId, ContextType.Content));
                            break;
                        case EventListFilterRule filterRule:
                            references.AddRange(GetFilterReferences(filterRule, scheduledContent.ContentUniqueId, ContextType.Content, ContextType.Condition));
                            break;
                    }
                }
            }

            return references;
        }

        private List<ComponentReference> GetDeclarations(ILevel node)
        {
            var references = new List<ComponentReference>();

            // Each case adds at most one reference per variable dictionary, because GetDeclaration
            // stops at its first match. A ScheduledContent can yield two: one for its own
            // variables and one for its content's.
            switch (node)
            {
                case Location location:
                    ComponentReference locationReference = GetDeclaration(location, location.Variables);
                    if (locationReference != null)
                    {
                        references.Add(locationReference);
                    }
                    break;
                case Machine machine:
                    ComponentReference machineReference = GetDeclaration(machine, machine.Variables);
                    if (machineReference != null)
                    {
                        references.Add(machineReference);
                    }
                    break;
                case ScheduledContent scheduledContent:
                    if (scheduledContent.Variables.Count > 0)
                    {
                        ComponentReference scheduledContentReference = GetDeclaration(scheduledContent, scheduledContent.Variables);
                        if (scheduledContentReference != null)
                        {
                            references.Add(scheduledContentReference);
                        }
                    }

                    if (scheduledContent.Content != null && scheduledContent.Content.Variables.Count > 0)
                    {
                        ComponentReference contentReference = GetDeclaration(scheduledContent, scheduledContent.Content.Variables);
                        if (contentReference != null)
                        {
                            references.Add(contentReference);
                        }
                    }
                    break;
            }
            return references;
        }

        /// <summary>
        /// Returns only the first hit, searching in SelectedVariables order and then in dictionary
        /// order. For example, selected ["a", "b"] with variables {"b": "1", "a": "2"} gives a
        /// single reference for "a" with value 2, and "b" is not reported. Keys are compared
        /// case-sensitively, and the method returns null when no selected variable is declared.
        /// </summary>
        private ComponentReference GetDeclaration(ILevel node, IDictionary<string, string> variables)
        {
            foreach (string variable in SelectedVariables)
            {
                foreach (var item in variables)
                {
                    if (item.Key.Equals(variable))
                    {
                        return new ComponentReference
                        {
                            ContentUniqueId = node.UniqueId,
                            Hierarchy = Hierarchy.FromNode(node),
                            ReferenceContext = _mode == Mode.ListingMode ? "Declaration" : $"Var: {variable}",
                            PrimaryLocationContext = ContextType.Variables,
                            ContextDetails = $"Value:  {item.Value}"
                        };
                    }
                }
            }
            return null;
        }

        private List<ComponentReference> GetInteractivityReferences(InteractiveClickBehavior cb, Guid contentUniqueId, ContextType primaryContext)
        {
            var references = new List<ComponentReference>();
            // The condition is checked for every behavior type, while the script scan below
            // applies only to ExecuteScriptBehavior.
            if (cb.Condition is EventListFilterRule rule)
            {
                references.AddRange(GetFilterReferences(rule, contentUniqueId, primaryContext, ContextType.Condition));
            }

            var variableStrings = new List<string>();
            if (cb is ExecuteScriptBehavior cbScript)
            {
                // Captures the name inside "{&var:name}". Names may contain only letters, digits
                // and hyphens, so a token such as "{&var:a_b}" is not matched at all.
                const string searchForVars = @"{&var:([A-Za-z0-9\-]+)}";
                foreach (Match match in Regex.Matches(cbScript.Script, searchForVars, RegexOptions.IgnoreCase))
                {
                    variableStrings.Add(match.Groups[1].Value);
                }

                // Captures the first argument of Player.SetVariable( up to the comma. IgnoreCase
                // applies only to the pattern text; the captured name keeps its case for the
                // case-sensitive lookup below.
                const string searchForSetVars = @"Player.SetVariable\(([A-Za-z0-9\-]+),";
                foreach (Match match in Regex.Matches(cbScript.Script, searchForSetVars, RegexOptions.IgnoreCase))
                {
                    variableStrings.Add(match.Groups[1].Value);
                }

                // Distinct collapses a name found several times or by both patterns. For example,
                // "{&var:Foo}" plus "Player.SetVariable(Foo, 1)" gives ["Foo", "Foo"] and one
                // reference if "Foo" is selected, with the whole script as its details.
                foreach (string variableString in variableStrings.Distinct())
                {
                    if (SelectedVariables.Contains(variableString))
                    {
                        references.Add(new ComponentReference
                        {
                            ContentUniqueId = contentUniqueId,
                            ReferenceContext = _mode == Mode.ListingMode ? "Reference" : $"Var: {variableString}",
                            PrimaryLocationContext = primaryContext,
                            SecondaryLocationContext = ContextType.Script.ToString(),
                            ContextDetails = cbScript.Script,
                            Hierarchy = _hierarchy
                        });
                    }
                }
            }
            return references;
        }

        private List<ComponentReference> GetLiveDataRulesReferences(List<EventListFilterRule> rules, Guid contentUniqueId, ContextType primaryContext, ContextType secondaryContext)
        {
            var references = new List<ComponentReference>();
            foreach (EventListFilterRule rule in rules)
            {
                references.AddRange(GetFilterReferences(rule, contentUniqueId, primaryContext, secondaryContext));
            }
            return references;
        }

        /// <summary>
        /// Walks the operation tree depth-first, left before right, so references follow
        /// left-to-right leaf order. Operands that are neither operations nor filter rules are
        /// skipped.
        /// </summary>
        private List<ComponentReference> GetConditionReferences(BinaryOperation binaryOp, Guid contentUniqueId, ContextType primaryContext)
        {
            var references = new List<ComponentReference>();
            switch (binaryOp.Left)
            {
                case BinaryOperation operation:
                    references.AddRange(GetConditionReferences(operation, contentUniqueId, primaryContext));
                    break;
                case EventListFilterRule filterRule:
                    references.AddRange(GetFilterReferences(filterRule, contentUniqueId, primaryContext, ContextType.Condition));
                    break;
            }
            switch (binaryOp.Right)
            {
                case BinaryOperation operation:
                    references.AddRange(GetConditionReferences(operation, contentUniqueId, primaryContext));
                    break;
                case EventListFilterRule filterRule:
                    references.AddRange(GetFilterReferences(filterRule, contentUniqueId, primaryContext, ContextType.Condition));
                    break;
            }
            return references;
        }

        private List<ComponentReference> GetFilterReferences(EventListFilterRule rule, Guid contentUniqueId, ContextType primaryContext, ContextType secondaryContext)
        {
            var references = new List<ComponentReference>();
            // Each selected variable is checked on its own, so a rule naming several selected
            // variables yields one reference for each.
            foreach (string variableString in SelectedVariables)
            {
                // A rule without markup data contributes an empty string, which never contains a
                // variable token.
                var fieldName = rule.MarkupData == null ? string.Empty : rule.MarkupData.Text;
                var machinePath = $"Machine[{variableString}]";
                // The doubled braces produce literal braces. For "Zone" the probes are
                // "Machine[Zone]" in the rule's value and "{&var:Zone}" in the markup text, and
                // either match is enough.
                var varFormatString = $"{{&var:{variableString}}}";
                if (rule.Value.ToString().Contains(machinePath)
                    || fieldName.Contains(varFormatString))
                {
                    // The details show the rule's FieldName when it is set and the markup text
                    // otherwise.
                    var friendlyFilter = String.IsNullOrEmpty(rule.FieldName) ? fieldName : rule.FieldName;
                    var reference = new ComponentReference
                    {
                        ContentUniqueId = contentUniqueId,
                        ReferenceContext = _mode == Mode.ListingMode ? "Reference" : $"Var: {variableString}",
                        PrimaryLocationContext = primaryContext,
                        SecondaryLocationContext = secondaryContext.ToString(),
                        ContextDetails = $"{friendlyFilter} {rule.SerializableOperator} {rule.Value}",
                        Hierarchy = _hierarchy
                    };
                    references.Add(reference);
                }
            }
            return references;
        }

        /// <summary>
        /// Adds a reference for each item whose variable is set and selected, like the other
        /// content handlers, which filter against SelectedVariables.
        /// </summary>
        private List<ComponentReference> GetClockContentReferences(ClockContent content)
        {
            var references = new List<ComponentReference>();

            // Each layout item is checked separately, so two items using the same selected
            // variable give two references.
            foreach (var itemData in content.Layout.ItemData)
            {
                string variableName = itemData.TextFormat.VariableName;
                if (!String.IsNullOrEmpty(variableName) && SelectedVariables.Contains(variableName))
                {
                    references.Add(CreateContentPropertyReference(content.UniqueId, "Text Format", variableName));
                }
            }

            return references;
        }

        private List<ComponentReference> GetSlotTopperContentReferences(SlotTopperContent content)
        {
            var references = new List<ComponentReference>();

            // This is the same check as in the clock handler, applied to header items only.
            foreach (var itemData in content.Layout.HeaderItemData)
            {
                string variableName = itemData.TextFormat.VariableName;
                if (!String.IsNullOrEmpty(variableName) && SelectedVariables.Contains(variableName))
                {
                    references.Add(CreateContentPropertyReference(content.UniqueId, "Text Format", variableName));
                }
            }

            return references;
        }

        private List<ComponentReference> GetWayfindingContentReferences(MapContent content)
        {
            var references = new List<ComponentReference>();

            string youAreHereVariable = content.YouAreHereVariableName;
            if (!String.IsNullOrEmpty(youAreHereVariable) && SelectedVariables.Contains(youAreHereVariable))
            {
                references.Add(CreateContentPropertyReference(content.UniqueId, "YAH", youAreHereVariable));
            }

            return references;
        }

        /// <summary>
        /// These five checks are independent. Each set and selected name adds one reference
        /// labelled by its field, so a variable used in several fields appears several times.
        /// </summary>
        private List<ComponentReference> GetVirtualEarthContentReferences(VirtualEarthContent content)
        {
            var references = new List<ComponentReference>();

            string youAreHereVariable = content.YouAreHereLocationVariableName;
            if (!String.IsNullOrEmpty(youAreHereVariable) && SelectedVariables.Contains(youAreHereVariable))
            {
                references.Add(CreateContentPropertyReference(content.UniqueId, "YAH", youAreHereVariable));
            }

            string youAreHereTitle = content.YouAreHereTitleVariableName;
            if (!String.IsNullOrEmpty(youAreHereTitle) && SelectedVariables.Contains(youAreHereTitle))
            {
                references.Add(CreateContentPropertyReference(content.UniqueId, "YAH Title", youAreHereTitle));
            }

            string youAreHereDescription = content.YouAreHereDescriptionVariableName;
            if (!String.IsNullOrEmpty(youAreHereDescription) && SelectedVariables.Contains(youAreHereDescription))
            {
                references.Add(CreateContentPropertyReference(content.UniqueId, "YAH Description", youAreHereDescription));
            }

            string keyLegend = content.KeyVariableName;
            if (!String.IsNullOrEmpty(keyLegend) && SelectedVariables.Contains(keyLegend))
            {
                references.Add(CreateContentPropertyReference(content.UniqueId, "Key", keyLegend));
            }

            string zoomLevel = content.ZoomLevelVariableName;
            if (!String.IsNullOrEmpty(zoomLevel) && SelectedVariables.Contains(zoomLevel))
            {
                references.Add(CreateContentPropertyReference(content.UniqueId, "Zoom Level", zoomLevel));
            }

            return references;
        }

        private List<ComponentReference> GetWeatherContentReferences(YahooWeatherContent content)
        {
            var references = new List<ComponentReference>();

            string zipCode = content.ZipCodeVariableName;
            if (!String.IsNullOrEmpty(zipCode) && SelectedVariables.Contains(zipCode))
            {
                references.Add(CreateContentPropertyReference(content.UniqueId, "Zip Code", zipCode));
            }

            return references;
        }

        private List<ComponentReference> GetLiveDataContentReferences(EventListContent content)
        {
            var references = new List<ComponentReference>();

            EventListLayout layout = content.Layout;
            // Page Duration
            string pageDuration = content.PageDurationVariableName;
            if (!String.IsNullOrEmpty(pageDuration) && SelectedVariables.Contains(pageDuration))
            {
                references.Add(CreateContentPropertyReference(content.UniqueId, "Page Duration", pageDuration));
            }

            // Field data is checked in item, footer, header order. Each label passed down ends up
            // in the field-level reference details.
            foreach (var fd in layout.ItemData)
            {
                references.AddRange(GetFieldDataReferences(fd, "Layout"));
            }

            foreach (var fd in layout.FooterData)
            {
                references.AddRange(GetFieldDataReferences(fd, "Footer"));
            }

            foreach (var fd in layout.TitleData)
            {
                references.AddRange(GetFieldDataReferences(fd, "Header"));
            }

            // Only the free-form layout has row click behaviors and highlighted items; other
            // layouts skip this block.
            switch (content.Layout)
            {
                case FreeFormEventListLayout layoutX:
                    {
                        foreach (var clickBehavior in layoutX.ClickBehaviors)
                        {
                            references.AddRange(GetInteractivityReferences(clickBehavior, content.UniqueId, ContextType.RowInteractivity));
                        }
                        foreach (var fd in layoutX.HighlightedItemData)
                        {
                            references.AddRange(GetFieldDataReferences(fd, "Highlighted Items"));
                        }
                        break;
                    }
            }

            // The property pattern is false for both a null list and an empty one.
            if (layout.FilterRules is {Count: > 0})
            {
                references.AddRange(GetLiveDataRulesReferences(layout.FilterRules, content.UniqueId, ContextType.LiveData, ContextType.Filter));
            }
            return references;
        }

        /// <summary>
        /// Click behaviors are recorded under the field's own id rather than the content's. After
        /// them, builtin and markup fields get their own checks, and other field types contribute
        /// only their click behaviors.
        /// </summary>
        private List<ComponentReference> GetFieldDataReferences(FieldData fd, string location)
        {
            var references = new List<ComponentReference>();

            foreach (var cb in fd.ClickBehaviors)
            {
                references.AddRange(GetInteractivityReferences(cb, fd.UniqueId, ContextType.FieldData));
            }

            switch (fd)
            {
                case FreeFormBuiltinData builtinData:
                    references.AddRange(GetBuiltinFieldReferences(builtinData, location));
                    break;
                case FreeFormMarkupData markupData:
                    references.AddRange(GetMarkupFieldReferences(markupData, location));
                    break;
            }
            return references;
        }

        private List<ComponentReference> GetBuiltinFieldReferences(FreeFormBuiltinData data, string location)
        {
            var references = new List<ComponentReference>();

            // Only machine-variable builtins name a variable; other builtins add nothing.
            switch (data.Builtin)
            {
                case MachineVariableBuiltin builtinTypeMachine:
                    string variableString = builtinTypeMachine.VariableName;
                    if (!String.IsNullOrEmpty(variableString) && SelectedVariables.Contains(variableString))
                    {
                        var reference = new ComponentReference
                        {
                            ContentUniqueId = data.UniqueId,
                            ReferenceContext = _mode == Mode.ListingMode ? "Reference" : $"Var: {variableString}",
                            PrimaryLocationContext = ContextType.LiveData,
                            SecondaryLocationContext = ContextType.FieldData.ToString(),
                            ContextDetails = $"LiveData Builtin Field in {location}",
                            Hierarchy = _hierarchy
                        };
                        references.Add(reference);
                    }
                    break;
            }
            return references;
        }

        /// <summary>
        /// Uses the same "{&amp;var:name}" pattern as the script scan but not the SetVariable one.
        /// Distinct makes a name repeated in the text yield a single reference.
        /// </summary>
        private List<ComponentReference> GetMarkupFieldReferences(FreeFormTextData data, string location)
        {
            var references = new List<ComponentReference>();
            var variableStrings = new List<string>();

            const string searchForVars = @"{&var:([A-Za-z0-9\-]+)}";
            foreach (Match match in Regex.Matches(data.Text, searchForVars, RegexOptions.IgnoreCase))
            {
                variableStrings.Add(match.Groups[1].Value);
            }

            foreach (string variableString in variableStrings.Distinct())
            {
                if (SelectedVariables.Contains(variableString))
                {
                    var reference = new ComponentReference
                    {
                        ContentUniqueId = data.UniqueId,
                        ReferenceContext = _mode == Mode.ListingMode ? "Reference" : $"Var: {variableString}",
                        PrimaryLocationContext = ContextType.LiveData,
                        SecondaryLocationContext = ContextType.FieldData.ToString(),
                        ContextDetails = $"LiveData Markup Field in {location}",
                        Hierarchy = _hierarchy
                    };
                    references.Add(reference);
                }
            }

            return references;
        }

        /// <summary>
        /// Adds directly into the caller's collection instead of returning a list. A null URL, or
        /// one with an empty path, is skipped entirely, even if it names variables.
        /// </summary>
        private void GetDynamicUrlReferences(DynamicUrl url, ScheduledContent content, ICollection<ComponentReference> references)
        {
            if (url != null && !String.IsNullOrEmpty(url.Path))
            {
                if (!String.IsNullOrEmpty(url.DeploymentBehaviorVariableName) && SelectedVariables.Contains(url.DeploymentBehaviorVariableName))
                {
                    references.Add(CreateContentPropertyReference(content.ContentUniqueId, "Dynamic URL Deployment Behavior", url.DeploymentBehaviorVariableName));
                }

                foreach (var parameter in url.Query)
                {
                    // Only parameters whose value is a machine attribute count, and the parameter
                    // key itself is matched as the variable name.
                    if (parameter.Value is DynamicUrlMachineAttribute && !String.IsNullOrEmpty(parameter.Key) && SelectedVariables.Contains(parameter.Key))
                    {
                        references.Add(CreateContentPropertyReference(content.ContentUniqueId, "Dynamic URL", parameter.Key));
                    }
                }
            }
        }
    }
}
