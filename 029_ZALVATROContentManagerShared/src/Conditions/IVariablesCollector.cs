using ContentManager.DataModel;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace ZALVATRO.ContentManagerShared.Conditions
{
    /// <summary>
    /// Interface for collecting variables from different data sources.
    /// </summary>
    public interface IVariablesCollector
    {
        /// <summary>
        /// Gets internally calculated variable values.
        /// </summary>
        IDictionary<string, string> ValueDefinitions { get; }

        /// <summary>
        /// Find variables based on a level entity.
        /// </summary>
        /// <returns>
        /// The list of found variables.
        /// </returns>
        Task<FindVariablesResult> FindVariables(ExternallyReferencedLevel item);

        /// <summary>
        /// Look for variables based on a state of an entity that is not persisted in a database.
        /// </summary>
        /// <param name="item">
        /// A state of a content that has not yet been persisted.
        /// </param>
        /// <param name="entityVariables">
        /// An optional dictionary of variables to consider additionally to those in channel.
        /// </param>
        /// <returns>
        /// The list of variables that content depends on.
        /// </returns>
        Task<FindVariablesResult> FindVariablesForContent(Content item, IDictionary<string, string> entityVariables);
    }
}
