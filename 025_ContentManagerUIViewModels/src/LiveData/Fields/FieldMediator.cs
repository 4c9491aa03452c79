/*
 * Connects one field editor to a property panel descriptor, keyed by property-name strings. On a
 * request, HandleDescriptorValueRequested wraps the editor's current value in a matching
 * aggregator. On a change, HandleDescriptorValueChanged casts the incoming object back to that
 * aggregator type and joins it with the editor's current value to get the value to store. The two
 * button groups return aggregators that raise events rather than carry a value, so they have no
 * change case. ValueRequested exposes the request path so MultipleFieldMediator can collect one
 * aggregator per field.
 */
using RelayCommand = CommunityToolkit.Mvvm.Input.RelayCommand;
using ContentManager.UI.ViewModels.PropertyPanel;
using ContentManager.UI.Shared.ComponentModel;
using ContentManager.UI.Shared.PropertyPanel;

namespace ContentManager.UI.ViewModels.LiveData.Fields
{
    public class FieldMediator : CustomDescriptorMediator
    {
        #region Properties

        /// <summary>
        /// Source is the editor passed to the constructor. The cast throws if Source has any other
        /// type.
        /// </summary>
        public FieldEditorViewModel ViewModel
        {
            get { return (FieldEditorViewModel)Source; }
        }

        #endregion

        #region Constructors

        public FieldMediator(CustomDescriptor descriptor, FieldEditorViewModel editor, IPropertyPanel panel)
            : base(descriptor, editor, panel)
        {
        }

        #endregion

        #region Methods

        protected override void HandleDescriptorValueRequested(string propertyName, ref object value)
        {
            // Names without a case leave value as the caller passed it.
            switch (propertyName)
            {
                case "Anchor":
                    value = new FieldAnchorAggregator(ViewModel.Anchor);
                    break;
                case "Label":
                    value = new StringAggregator(ViewModel.Label);
                    break;
                case "Location":
                    value = new PointAggregator(ViewModel.Location);
                    break;
                case "Size":
                    value = new SizeAggregator(ViewModel.Size);
                    break;
                case "Size Behavior":
                    value = new SizeBehaviorAggregate(ViewModel.SizeBehavior);
                    break;
                case "Alignment":
                    value = new AlignmentAggregator(ViewModel.TextAlign);
                    break;
                case "Effect":
                    value = new EffectsAggregate(ViewModel.EffectData);
                    break;
                case "Font":
                    value = new FontAndColorAggregator(ViewModel.FontInfo, ViewModel.ForeColor);
                    break;
                case "Frame":
                    value = new FrameAggregator(ViewModel.Frame);
                    break;
                case "Leading":
                    value = new DoubleNullableAggregator(ViewModel.Leading);
                    break;
                case "Text Format Variable":
                    value = new StringAggregator(ViewModel.TextFormatVariableName);
                    break;
                case "Field Functions":
                    // A new aggregator is built on every request from a fixed true plus four
                    // permission flags. Its DialogRequested event forwards the requested value to
                    // Commands.OpenDialog.
                    AdvancedButtonsAggregator advanced = new AdvancedButtonsAggregator(true,
                        ViewModel.Permissions.CanSetHighlightedImage,
                        ViewModel.Permissions.CanSetPagination,
                        ViewModel.Permissions.CanConvertText,
                        ViewModel.Permissions.CanSetInteractivity);
                    advanced.DialogRequested += (_, e) => ViewModel.Commands.OpenDialog(e.Value);
                    value = advanced;
                    break;
                case "Align Functions":
                    // Same pattern with a fixed false: AlignmentRequested forwards to
                    // Commands.Align.
                    var align = new AlignButtonsAggregator(false);
                    align.AlignmentRequested += (_, e) => ViewModel.Commands.Align(e.Value);
                    value = align;
                    break;
                case "TextProperty":
                    // Only this entry sets Retriever, to the editor.
                    value = new StringAggregator(ViewModel.Text) { Retriever = ViewModel };
                    break;
            }
        }

        protected override void HandleDescriptorValueChanged(string propertyName, object value)
        {
            // Each value must be the aggregator type produced for the same name on request, or the
            // cast throws InvalidCastException. JoinForControl receives the editor's current
            // value, and its result replaces that value.
            switch (propertyName)
            {
                case "Anchor":
                    ViewModel.Anchor = ((FieldAnchorAggregator)value).JoinForControl(ViewModel.Anchor);
                    break;
                case "Label":
                    ViewModel.Label = ((StringAggregator)value).JoinForControl(ViewModel.Label);
                    break;
                case "Location":
                    ViewModel.Location = ((PointAggregator)value).JoinForControl(ViewModel.Location);
                    break;
                case "Size":
                    ViewModel.Size = ((SizeAggregator)value).JoinForControl(ViewModel.Size);
                    break;
                case "Size Behavior":
                    ViewModel.ExecuteUndoTransaction(() =>
                    {
                        // The size behavior assignment is passed as a callback to CheckDependency,
                        // with FieldAnchorViewModel as the type argument, inside a "Change Field
                        // Size Behavior" transaction.
                        CheckDependency<FieldAnchorViewModel>(propertyName, value,
                            () =>
                                ViewModel.SizeBehavior =
                                    ((SizeBehaviorAggregate)value).JoinForControl(ViewModel.SizeBehavior));
                    }, "Change Field Size Behavior");
                    break;
                case "Alignment":
                    ViewModel.TextAlign = ((AlignmentAggregator)value).JoinForControl(ViewModel.TextAlign);
                    break;
                case "Effect":
                    ViewModel.EffectData = ((EffectsAggregate)value).JoinForControl(ViewModel.EffectData);
                    break;
                case "Font":
                    // Font and fore color both come from one FontAndColorAggregator. They are set
                    // in a single transaction, font first.
                    ViewModel.ExecuteUndoTransaction(() =>
                        {
                            ViewModel.FontInfo = ((FontAndColorAggregator)value).JoinForControl(ViewModel.FontInfo);
                            ViewModel.ForeColor = ((FontAndColorAggregator)value).JoinForControl(ViewModel.ForeColor);
                        },
                        "Change Field Font");
                    break;
                case "Frame":
                    ViewModel.Frame = ((FrameAggregator)value).JoinForControl(ViewModel.Frame);
                    break;
                case "Leading":
                    ViewModel.Leading = ((DoubleNullableAggregator)value).JoinForControl(ViewModel.Leading);
                    break;
                case "Text Format Variable":
                    ViewModel.TextFormatVariableName = ((StringAggregator)value).JoinForControl(ViewModel.TextFormatVariableName);
                    break;
                case "TextProperty":
                    ViewModel.Text = ((StringAggregator)value).JoinForControl(ViewModel.Text);
                    break;
            }
        }

        /// <summary>
        /// Public entry to the protected request handler. MultipleFieldMediator calls it with a
        /// null value to get each field's aggregator.
        /// </summary>
        public void ValueRequested(string propertyName, ref object value)
        {
            HandleDescriptorValueRequested(propertyName, ref value);
        }

        #endregion
    }
}
