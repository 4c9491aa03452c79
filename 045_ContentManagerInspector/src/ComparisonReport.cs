/*
 * Builds a difference report between two reports. Data runs the comparison for the variable
 * listing, resource listing and content inspector report types. For each type, it flattens both
 * reports' components into reference lists and compares them in both directions. Every reference
 * lands in one of three fixed buckets: only in first, only in second, or different in each. Each
 * Data call clears and refills Components, and ToHtml renders whatever Components holds at that
 * moment as one table per bucket. When the reports are not apples-to-apples, references are paired
 * by their path relative to each report's root node instead of by content id.
 */
using System;
using System.Net;
using System.Xml.Serialization;
using System.Collections.Generic;
using System.Text;

namespace ContentManager.Inspector
{
    [Serializable]
    public class ComparisonReport : ReportCategory, IReport
    {
        private IReport _report1;
        private  IReport _report2;
        /// <summary>
        /// When true, references pair up by ContentUniqueId plus context. When false, they pair up
        /// by context plus breadcrumb path relative to the two root hierarchies that the
        /// constructor computes.
        /// </summary>
        private bool _isApplesToApples;
        private Hierarchy _player1RootHierarchy;
        private Hierarchy _player2RootHierarchy;

        private List<ReportType> _reportTypes = new List<ReportType>();

        /// <summary>
        /// These three buckets are reused by every comparison; Compare empties their reference
        /// lists before refilling them, so repeated Data calls do not pile up entries.
        /// </summary>
        private Component _referencesFoundOnlyInFirst = new Component("Exists only in first player");
        private Component _referencesFoundOnlyInSecond = new Component("Exists only in second player");
        private Component _referencesThatDiffer = new Component("Different in each player");

        public ComparisonReport()
        {
        }

        public ComparisonReport(IReport report1, IReport report2, bool isApplesToApples)
        {
            _report1 = report1;
            _report2 = report2;
            _reportTypes.Add(ReportType.ComparisonReport);
            _isApplesToApples = isApplesToApples;
            // The root hierarchies are only needed for path-relative matching. The casts require
            // both arguments to be Report instances in that mode.
            if (!_isApplesToApples)
            {
                _player1RootHierarchy = Hierarchy.FromNode(((Report)_report1).RootNode);
                _player2RootHierarchy = Hierarchy.FromNode(((Report)_report2).RootNode);
            }
        }

        public override bool IncludeEmptyComponents
        {
            get { return true; }
        }

        /// <summary>
        /// Only ReportType.ComparisonReport is accepted. Each call reruns the full comparison
        /// against the current data of both source reports and returns this same instance.
        /// </summary>
        public ReportCategory Data(ReportType type)
        {
            if (type != ReportType.ComparisonReport)
            {
                throw new ArgumentException("Unsupported ReportType " + type.ToString());
            }
            Compare();
            return this;
        }

        public string ToHtml()
        {
            var sb = new StringBuilder();
            var refSb = new StringBuilder();

            // Each component yields an h4 heading and a four-column table, with every value
            // HTML-encoded. refSb is replaced after each component so rows never carry over into
            // the next table.
            foreach (var comp in Components)
            {
                foreach (var reference in comp.References)
                {
                    var refTd = new StringBuilder();
                    refTd.AppendFormat("<td>{0}</td>", WebUtility.HtmlEncode(reference.ComparisonDetails));
                    refTd.AppendFormat("<td>{0}</td>", WebUtility.HtmlEncode(reference.ReferenceContext));
                    refTd.AppendFormat("<td>{0}</td>", WebUtility.HtmlEncode(reference.Context));
                    refTd.AppendFormat("<td>{0}</td>", WebUtility.HtmlEncode(reference.Location));
                    refSb.AppendFormat("<tr>{0}</tr>", refTd);
                }
                sb.AppendFormat("<h4>{0}</h4><table><tr><th>Content</th><th>Kind</th><th>Context</th><th>Location</th></tr>{1}</table>",
                    WebUtility.HtmlEncode(comp.Name), refSb);
                refSb = new StringBuilder();
            }

            return sb.ToString();
        }

        public List<ReportType> ReportTypes
        {
            get { return _reportTypes; }
        }

        public void Clear()
        {
            Components = new List<Component>();
        }

        /// <summary>
        /// The buckets are appended only after all three report types are compared, so references
        /// of every type share the same three buckets.
        /// </summary>
        private void Compare()
        {
            Clear();
            _referencesFoundOnlyInFirst.References.Clear();
            _referencesFoundOnlyInSecond.References.Clear();
            _referencesThatDiffer.References.Clear();
            Compare(ReportType.VariableListing);
            Compare(ReportType.ResourceListing);
            Compare(ReportType.ContentInspector);
            Components.Add(_referencesFoundOnlyInFirst);
            Components.Add(_referencesFoundOnlyInSecond);
            Components.Add(_referencesThatDiffer);
        }

        /// <summary>
        /// The forward pass (first report as A) records first-only and differing references. The
        /// inverse pass (second as A) adds only second-only ones, because differing pairs were
        /// already recorded going forward.
        /// </summary>
        private void Compare(ReportType reportType)
        {
            Compare(_report1.Data(reportType).Components, _report2.Data(reportType).Components, false);
            Compare(_report2.Data(reportType).Components, _report1.Data(reportType).Components, true);
        }

        private void Compare(List<Component> componentListA, List<Component> componentListB, bool isInverse)
        {
            var allReferencesFromA = new List<ComponentReference>();
            var allReferencesFromB = new List<ComponentReference>();

            foreach (var component in componentListA)
            {
                allReferencesFromA.AddRange(component.AggregateReferences());
            }

            foreach (var component in componentListB)
            {
                allReferencesFromB.AddRange(component.AggregateReferences());
            }

            CompareReferences(allReferencesFromA, allReferencesFromB, isInverse);
        }

        /// <summary>
        /// For each A reference, scans B for similar references. If none is similar, A goes to an
        /// only-in bucket. Going forward, a similar B whose ContextDetails match stops the scan;
        /// otherwise A plus clones of the non-matching similar Bs go to the differ bucket. Example:
        /// A has "x" and its similar Bs have "y" then "z": the differ bucket gets A, y and z. If
        /// the Bs are "y" then "x", the scan breaks at "x" and the y clone is dropped.
        /// </summary>
        private void CompareReferences(List<ComponentReference> referenceListA, List<ComponentReference> referenceListB, bool isInverse)
        {
            foreach (var referenceA in referenceListA)
            {
                var isFoundInBoth = false;
                var isAnyMatch = false;
                var needsComparing = new List<ComponentReference>();
                foreach (var referenceB in referenceListB)
                {
                    if (IsSimilar(referenceA, referenceB, isInverse))
                    {
                        isFoundInBoth = true;
                        // The inverse pass never checks Matches; only presence decides there.
                        if (!isInverse)
                        {
                            if (referenceA.Matches(referenceB))
                            {
                                isAnyMatch = true;
                                break;
                            }
                            else
                            {
                                // Working on clones keeps the labels out of the source reports'
                                // own references.
                                var aClone = referenceB.Clone();
                                aClone.ComparisonDetails = aClone.ParentComponent.Name + " (Second Player)";
                                needsComparing.Add(aClone);
                            }
                        }
                    }
                }

                if (!isFoundInBoth)
                {
                    var clone = referenceA.Clone();
                    clone.ComparisonDetails = clone.ParentComponent.Name;
                    if (isInverse)
                    {
                        _referencesFoundOnlyInSecond.References.Add(clone);
                    }
                    else
                    {
                        _referencesFoundOnlyInFirst.References.Add(clone);
                    }
                }
                else
                {
                    if (!isInverse && !isAnyMatch)
                    {
                        var clone = referenceA.Clone();
                        clone.ComparisonDetails = clone.ParentComponent.Name + " (First Player)";
                        _referencesThatDiffer.References.Add(clone);
                        _referencesThatDiffer.References.AddRange(needsComparing);
                    }
                }
            }
        }

        /// <summary>
        /// The receiver's root always comes first, so the direction of the pass decides which root
        /// is passed as which.
        /// </summary>
        private bool IsSimilar(ComponentReference referenceA, ComponentReference referenceB, bool isInverse)
        {
            if (_isApplesToApples)
            {
                return referenceA.IsSimilar(referenceB);
            }
            else if (isInverse)
            {
                return referenceA.IsSimilar(referenceB, _player2RootHierarchy, _player1RootHierarchy);
            }
            else
            {
                return referenceA.IsSimilar(referenceB, _player1RootHierarchy, _player2RootHierarchy);
            }
        }

        [XmlIgnore]
        public override string DisplayName
        {
            get { return "Comparison"; }
        }

        public string Name
        {
            get
            {
                // For example, reports named "A" and "B" give "Comparison_A_vs_B".
                return "Comparison_" + _report1.Name + "_vs_" + _report2.Name;
            }
        }

        [XmlIgnore]
        public bool IsFilterable
        {
            get { return false; }
        }

        [XmlIgnore]
        public override bool ShowExpanded
        {
            get { return true; }
        }
    }
}
