/*
 * Event data that carries the property mapping view model the event is about.
 */
using System;

namespace ContentManager.Loader;
public class PropertyMappingEventArgs : EventArgs
{
    public PropertyMappingEventArgs(PropertyMappingViewModel viewModel)
    {
        ViewModel = viewModel;
    }

    public PropertyMappingViewModel ViewModel { get; private set; }
}
