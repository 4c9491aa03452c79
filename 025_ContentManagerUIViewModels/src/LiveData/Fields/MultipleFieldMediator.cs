/*
 * Drives the property panel when several fields are selected. It keeps one FieldMediator per field
 * in a FieldMediatorCollection, which also serves as its source. Requests for the listed names
 * merge every field's aggregator into one. Changes are pushed to each field's descriptor inside a
 * single undo transaction opened on the first field's editor.
 */
using System.Collections.Generic;
using CommunityToolkit.Mvvm.Input;
using ContentManager.UI.ViewModels.PropertyPanel;
using ContentManager.UI.Shared.ComponentModel;
using ContentManager.UI.Shared.PropertyPanel;

namespace ContentManager.UI.ViewModels.LiveData.Fields
{
    public class MultipleFieldMediator : CustomDescriptorMediator
    {
        #region Properties

        private readonly MultipleFieldDescriptor _multiDescriptor;

        public FieldMediatorCollection Mediators { get; }

        #endregion

        #region Constructors

        public MultipleFieldMediator(CustomDescriptor descriptor, IPropertyPanel panel)
            : base(descriptor, new FieldMediatorCollection(), panel)
        {
            // Source is the collection created in the base call, so Mediators is that same
            // instance.
            Mediators = Source as FieldMediatorCollection;

            _multiDescriptor = (MultipleFieldDescriptor)descriptor;
            // The descriptor must be a MultipleFieldDescriptor, or the cast throws. Anchor is
            // listed in its IgnorePropertyNames.
            _multiDescriptor.IgnorePropertyNames = new List<string> { "Anchor" };
        }

        #endregion

        #region Methods

        protected override void HandleDescriptorValueRequested(string propertyName, ref object value)
        {
            switch (propertyName)
            {
                case "Align Functions":
                case "Field Functions":
                case "Alignment":
                case "Anchor":
                case "Effect":
                case "Font":
                case "Size":
                case "Frame":
                case "Label":
                case "Leading":
                case "Location":
                case "Size Behavior":
                case "Text Format Variable":
                case "TextProperty":
                {
                    AggregateValueRequested(propertyName, out object aggregate);
                    value = aggregate;
                    break;
                }
            }
        }

        /// <summary>
        /// Seeds from the first field that returns an aggregator and merges each later field's
        /// result into it. For example, with three fields the first supplies the aggregator and the
        /// other two go through Aggregate. With no mediators, result is null.
        /// </summary>
        private void AggregateValueRequested(string propertyName, out object result)
        {
            IPropertyAggregator aggregate = null;

            foreach (FieldMediator mediator in Mediators)
            {
                if (aggregate == null)
                {
                    object initialize = null;
                    mediator.ValueRequested(propertyName, ref initialize);
                    aggregate = initialize as IPropertyAggregator;
                }
                else
                {
                    object value = null;
                    mediator.ValueRequested(propertyName, ref value);
                    aggregate.Aggregate(value as IPropertyAggregator);
                }
            }

            result = aggregate;
        }

        protected override void HandleDescriptorValueChanged(string propertyName, object value)
        {
            if (Mediators.Count > 0)
            {
                // Nothing happens when there are no mediators, since the transaction needs a first
                // editor. The label includes the count, for example "Change 'Font' on 3 fields".
                Mediators[0].ViewModel.ExecuteUndoTransaction(() =>
                {
                    foreach (FieldMediator mediator in Mediators)
                        mediator.GetDescriptor().SetValue(propertyName, value);
                }, $"Change '{propertyName}' on {Mediators.Count} fields");
            }
        }

        public void ClearMediators()
        {
            Mediators.Clear();
            _multiDescriptor?.Clear();
        }

        /// <summary>
        /// The descriptor is added before the mediator, and the panel refreshes after every add.
        /// Removal refreshes only when the mediator was in the list. ClearMediators never
        /// refreshes.
        /// </summary>
        public void AddMediator(FieldMediator mediator)
        {
            _multiDescriptor?.Add(mediator.GetDescriptor());
            Mediators.Add(mediator);
            Panel.Refresh();
        }

        public void RemoveMediator(FieldMediator mediator)
        {
            _multiDescriptor?.Remove(mediator.GetDescriptor());

            if (Mediators.Remove(mediator))
                Panel.Refresh();
        }

        #endregion
    }
}
