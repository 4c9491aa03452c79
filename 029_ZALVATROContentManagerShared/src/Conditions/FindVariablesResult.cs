/*
 * Combines the found variable names, the resource-set variable names and a cloud label fetch
 * result into one object. Each null input becomes empty, and every collection is copied into a new
 * case-insensitive set or dictionary, so later changes to the input collections do not show here.
 */
using ContentManager.DataModel;
using System;
using System.Collections.Generic;

namespace ZALVATRO.ContentManagerShared.Conditions
{
    public class FindVariablesResult
    {
        #region Constructors

        public FindVariablesResult(ISet<string> variables, ISet<string> resourceSetVariables, FetchCloudLabelsResult fetchLabelsResult)
        {
            ISet<string> vars = variables ?? new HashSet<string>();
            ISet<string> resSetVars = resourceSetVariables ?? new HashSet<string>();
            IDictionary<string, IEnumerable<string>> labels = fetchLabelsResult?.CloudLabels ?? new Dictionary<string, IEnumerable<string>>();

            // Names that differ only in case collapse into one entry, and the first one enumerated
            // is kept.
            this.Variables = new HashSet<string>(vars, StringComparer.OrdinalIgnoreCase);
            this.ResourceSetVariables = new HashSet<string>(resSetVars, StringComparer.OrdinalIgnoreCase);
            this.CloudLabels = new Dictionary<string, IEnumerable<string>>(labels, StringComparer.OrdinalIgnoreCase);
            // A null fetch result leaves CloudLabelsError null, the same as a fetch that had no
            // error.
            this.CloudLabelsError = fetchLabelsResult?.Error;
        }

        #endregion Constructors

        #region Public properties
        public ISet<string> Variables { get; }
        public ISet<string> ResourceSetVariables { get; }
        public IDictionary<string, IEnumerable<string>> CloudLabels { get; }
        public Exception CloudLabelsError { get; }

        #endregion Public properties
    }
}
