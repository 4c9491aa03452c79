/*
 * Holds one hot-spot sequence while it is edited: an access code, a script and a collection of
 * shapes, plus selection and overlap state. Read copies a sequence in, cloning each shape, and
 * Write copies the current values back out. Changes to the script, the shapes or the overlap rerun
 * validation, which sets IsValid and ErrorMessage. Edits to the access code or the script also
 * mark the model dirty. CheckForOverlaps must be called with the sibling view models to refresh
 * the overlap state.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using ContentManager.DataModel;
using ZalvaTro.PlayerManagerLink;
using GalaSoft.MvvmLight;

namespace ZalvaTro.WpfBridge.Controls
{
    public class HotSpotViewModel : ConfigurationViewModel
    {
        private string _accessCode;
        private string _script;
        public const string DescriptionPropertyName = "Description";
        public const string OverlappingHotSpotPropertyName = "OverlappingHotSpot";
        private HotSpotViewModel _overlappingHotSpot;
        public const string IsSelectedPropertyName = "IsSelected";
        private bool _isSelected;

        private readonly ObservableCollection<PlayerHotSpotShape> _shapes = new ObservableCollection<PlayerHotSpotShape>();

        public HotSpotViewModel()
        {
            // Adding or removing shapes reruns validation and refreshes Description through this
            // handler.
            _shapes.CollectionChanged += Shapes_CollectionChanged;

            // A new instance starts out invalid, because it has no shapes yet.
            UpdateIsValid();
        }

        public void Read(PlayerHotSpotSequence hotSpot)
        {
            AccessCode = hotSpot.AccessCode;
            Script = hotSpot.Script;

            _shapes.Clear();

            foreach (var spot in hotSpot.Spots)
            {
                _shapes.Add((PlayerHotSpotShape) spot.Clone());
            }
        }

        public void Write(PlayerHotSpotSequence hotSpot)
        {
            hotSpot.AccessCode = AccessCode;
            hotSpot.Script = Script;
            // ToArray gives the sequence a new array that holds the same shape objects as the
            // collection.
            hotSpot.Spots = _shapes.ToArray();
        }

        public string AccessCode
        {
            get => _accessCode;

            set
            {
                if (_accessCode != value)
                {
                    _accessCode = value;
                    RaisePropertyChanged(nameof(AccessCode));

                    MarkDirty();
                }
            }
        }

        public string Script
        {
            get => _script;

            set
            {
                if (_script != value)
                {
                    _script = value;
                    // Validation runs before the notifications, so listeners already see an
                    // IsValid that reflects the new script.
                    UpdateIsValid();

                    RaisePropertyChanged(nameof(Script));
                    RaisePropertyChanged(DescriptionPropertyName);
                    MarkDirty();
                }
            }
        }

        public void AppendScript(string script)
        {
            // A newline goes between the existing text and the new text only when needed. Existing
            // "a" plus "b" becomes "a", newline, "b". An empty script, or one that already ends in
            // a newline, is appended to directly.
            if (!string.IsNullOrEmpty(_script) && !_script.EndsWith(Environment.NewLine))
            {
                script = Environment.NewLine + script;
            }

            Script += script;
        }

        private void UpdateIsValid()
        {
            bool isValid;
            string errorMessage;

            // The checks run in a fixed order, so only the first failing rule's message is kept:
            // no shapes, then a blank script, then an overlap.
            if (!_shapes.Any())
            {
                isValid = false;
                errorMessage = "At least one spot must be specified.";
            }

            else if (string.IsNullOrWhiteSpace(Script))
            {
                isValid = false;
                errorMessage = "Script cannot be empty.";
            }

            else if (_overlappingHotSpot is not null)
            {
                isValid = false;
                errorMessage = "Another hot spot spot overlaps this hot spot.";
            }

            else
            {
                isValid = true;
                errorMessage = null;
            }

            IsValid = isValid;
            ErrorMessage = errorMessage;
        }

        public ObservableCollection<PlayerHotSpotShape> Shapes => _shapes;

        private void Shapes_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            UpdateIsValid();

            RaisePropertyChanged(DescriptionPropertyName);
        }

        public string Description => PlayerHotSpotSequence.HotSpotToString(_shapes, Script);

        public override string ToString() => Description;

        public HotSpotViewModel OverlappingHotSpot
        {
            get => _overlappingHotSpot;

            private set
            {
                if (!ReferenceEquals(_overlappingHotSpot, value))
                {
                    _overlappingHotSpot = value;

                    // Revalidating here makes an overlap invalidate the model, and the
                    // notification updates the bound outline brush.
                    UpdateIsValid();
                    RaisePropertyChanged(OverlappingHotSpotPropertyName);
                }
            }
        }

        public void CheckForOverlaps(System.Collections.Generic.IEnumerable<HotSpotViewModel> hotSpots)
        {
            var overlapSpot = default(HotSpotViewModel);

            // With no shapes the result stays null, which clears any earlier overlap.
            if (Shapes.Any())
            {
                foreach (var hotSpot in hotSpots)
                {
                    // The model skips itself by reference and keeps the first other hot spot for
                    // which PlayerHotSpotSequence.Contains(other shapes, these shapes) is true;
                    // later matches are ignored.
                    if (!ReferenceEquals(hotSpot, this) && PlayerHotSpotSequence.Contains(hotSpot.Shapes, Shapes))
                    {
                        overlapSpot = hotSpot;
                        break;
                    }
                }
            }

            OverlappingHotSpot = overlapSpot;
        }
        
        public bool IsSelected
        {
            get => _isSelected;

            set
            {
                if (_isSelected != value)
                {
                    _isSelected = value;
                    // The canvas binds its z-order, fill and outline to this notification.
                    RaisePropertyChanged(IsSelectedPropertyName);
                }
            }
        }
    }
}
