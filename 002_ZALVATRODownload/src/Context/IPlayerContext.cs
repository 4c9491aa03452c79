/*
 * Declares the state a player gives to downloads and markup. It offers variable lookup in plain,
 * runtime, domain runtime and global runtime scopes, plus resources, cloud labels, stored objects
 * and the channel. It also carries the format provider and custom fonts. Each runtime scope has
 * matching set, toggle and unset methods, and events report variable, resource, cloud label and
 * format provider changes.
 */
using System;
using System.Collections.Generic;
using ContentManager.DataModel;
using ContentManager.Util;

namespace ZalvaTro.Download.Context
{
    public interface IPlayerContext
    {
        TimeSource TimeSource { get; }

        #region Variables

        /// <summary>
        /// Every lookup returns its result as a bool and the value through the out parameter.
        /// </summary>
        bool TryGetVariableValue(string name, out string value);

        bool TryGetRuntimeVariableValue(string name, out string value);
        bool TryGetDomainRuntimeVariableValue(string name, out string value);
        bool TryGetGlobalRuntimeVariableValue(string name, out string value);

        bool TryGetResourceValue(string name, out string value);

        bool TryGetCloudLabelValue(string name, out string value);

        /// <summary>
        /// Gets whatever is defined as the domain key in the global settings. If a machine is set as registered with
        /// cloud services, this will reflect it's cloud domain key. Otherwise, it will reflect the local domain key.
        /// </summary>
        Guid GetDomain();

        IEnumerable<ResourceDataSource> Resources { get; }

        IDictionary<string, object> Objects { get; }
        ContextStorage Storage { get; }

        /// <summary>
        /// Resources arrive with a sequence number alongside the events.
        /// </summary>
        void UpdateResources(IEnumerable<ContentManager.DataModel.Event> resources, int sequenceNumber);

        void UpdateCloudLabels(IDictionary<string, string> cloudLabels);

        Channel Channel { get; }

        IDataLookupHelper DataHelper { get; }
        DeploymentAttributes DeploymentAttributes { get; }



        event EventHandler<ResourcesNeededEventArgs> ResourcesNeeded;

        /// <summary>
        /// Set, toggle and unset come in threes, one per runtime scope: plain, global and domain.
        /// </summary>
        void SetRuntimeVariable(string name, string value);
        void SetGlobalRuntimeVariable(string name, string value);
        void SetDomainRuntimeVariable(string name, string value);

        /// <summary>
        /// Unlike set and unset, toggle returns a bool.
        /// </summary>
        bool ToggleRuntimeVariable(string name);
        bool ToggleDomainRuntimeVariable(string name);
        bool ToggleGlobalRuntimeVariable(string name);

        void UnsetRuntimeVariable(string name);
        void UnsetGlobalRuntimeVariable(string name);
        void UnsetDomainRuntimeVariable(string name);

        event EventHandler<VariableSetEventArgs> RuntimeVariableSet;

        event EventHandler ResourcesChanged;

        event EventHandler CloudLabelsChanged;
        #endregion
        
        /// <summary>
        /// Settable, with FormatProviderChanged declared next to it.
        /// </summary>
        System.IFormatProvider FormatProvider { get; set; }
        event EventHandler FormatProviderChanged;

        ResourceDataSource FindResourceByName(string name);
        Content FindContentByName(string name);
        IDictionary<string, string> CloudLabels { get; }

        IEnumerable<CustomFont> GetCustomFonts();
    }
}
