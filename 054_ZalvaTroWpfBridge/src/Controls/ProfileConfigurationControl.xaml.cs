/*
 * Shows one HotSpotSequenceControlWpf for each hot spot of the assigned
 * ProfileConfigurationViewModel and keeps each control's IsSelected in step with the view model's
 * SelectedHotSpot. Changes flow in two stages. The view model's HotSpots events update the private
 * _hotSpotControls collection, and that collection's events update the children of
 * _hotSpotControlPanel. Assigning ViewModel moves the event subscriptions, rebuilds the controls
 * and sets the DataContext. The constructor registers for MessageCustomProfileConfiguration on the
 * default Messenger, and Cleanup removes that registration and the collection handler.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using GalaSoft.MvvmLight.Messaging;
using ZalvaTro.UtilWpf;
using ZalvaTro.UtilWpf.ViewModels.Dialogs;

namespace ZalvaTro.WpfBridge.Controls
{
    /// <summary>
    /// Interaction logic for ProfileConfigurationControl.xaml
    /// </summary>
    public partial class ProfileConfigurationControl : UserControl
    {
        /// <summary>
        /// Null until ViewModel is assigned. The button handlers check for null, while the
        /// selection code assumes a view model is set.
        /// </summary>
        private ProfileConfigurationViewModel _viewModel = null;
        private readonly ObservableCollection<HotSpotSequenceControlWpf> _hotSpotControls
         = new ObservableCollection<HotSpotSequenceControlWpf>();

        public ProfileConfigurationControl()
        {
            InitializeComponent();
            // The registration is held against this control and is removed in Cleanup through
            // Messenger.Default.Unregister.
            Messenger.Default.Register<MessageCustomProfileConfiguration>(this, MvvmToWpf.HandleCustomMessage);
            // Subscribed before any view model is assigned, so the first population of
            // _hotSpotControls already reaches the panel.
            _hotSpotControls.CollectionChanged += HotSpotControls_CollectionChanged;
        }

        public ProfileConfigurationViewModel ViewModel
        {
            get { return _viewModel; }
            set
            {
                if (_viewModel != value)
                {
                    // Detaching from the old view model keeps its later collection and property
                    // changes from altering this control.
                    if (_viewModel != null)
                    {
                        _viewModel.HotSpots.CollectionChanged -= HotSpots_CollectionChanged;
                        _viewModel.PropertyChanged -= ViewModel_PropertyChanged;
                    }

                    // Clearing raises Reset, which HotSpotControls_CollectionChanged mirrors by
                    // emptying the panel.
                    _hotSpotControls.Clear();
                    // Assigned before the new controls are added, because each Add reaches
                    // UpdateHotSpotIsSelected, which reads the selection from _viewModel.
                    _viewModel = value;

                    if (_viewModel != null)
                    {
                        _viewModel.HotSpots.CollectionChanged += HotSpots_CollectionChanged;
                        _viewModel.PropertyChanged += ViewModel_PropertyChanged;

                        foreach (HotSpotViewModel hotSpotViewModel in _viewModel.HotSpots)
                        {
                            _hotSpotControls.Add(new HotSpotSequenceControlWpf(hotSpotViewModel));
                        }
                    }

                    // Set last, so bindings see the new view model after its hot-spot controls
                    // exist; a null value clears the DataContext.
                    this.DataContext = _viewModel;
                }
            }
        }

        private void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Every control is rechecked, so the previously selected hot spot is cleared and the
            // new one is set.
            if (e.PropertyName == "SelectedHotSpot")
            {
                foreach (HotSpotSequenceControlWpf control in _hotSpotControls)
                {
                    this.UpdateHotSpotIsSelected(control);
                }
            }
        }

        /// <summary>
        /// Expects ViewModel to be set, since its Cleanup is called without a null check.
        /// </summary>
        public void Cleanup()
        {
            _hotSpotControls.CollectionChanged -= HotSpotControls_CollectionChanged;
            ViewModel.Cleanup();
            Messenger.Default.Unregister(this);
        }

        private void ConfigurationAccessCodeButton_Click(object sender, RoutedEventArgs e)
        {
            if (_viewModel != null)
                _viewModel.ChangeConfigurationAccessCode();
        }

        private void HotSpots_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Add, Remove and Reset are mirrored; Replace and Move leave the controls as they are.
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Reset:
                {
                    // Clear on the view model's hot spots (a reload) removes every control.
                    _hotSpotControls.Clear();

                    break;
                }
                case NotifyCollectionChangedAction.Add:
                {
                    foreach (HotSpotViewModel viewModel in e.NewItems)
                        _hotSpotControls.Add(new HotSpotSequenceControlWpf(viewModel));

                    break;
                }
                case NotifyCollectionChangedAction.Remove:
                {
                    // Controls are matched to removed hot spots by reference, and only the first
                    // match is removed. A hot spot with no control is skipped.
                    foreach (HotSpotViewModel oldHotSpot in e.OldItems)
                    {
                        var hotSpotControl = _hotSpotControls
                            .FirstOrDefault(c => c.ViewModel == oldHotSpot);

                        if (hotSpotControl != null)
                            _hotSpotControls.Remove(hotSpotControl);
                    }

                    break;
                }
            }
        }

        private void HotSpotControls_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                {
                    foreach (HotSpotSequenceControlWpf control in e.NewItems)
                    {
                        this._hotSpotControlPanel.Children.Add(control);
                        // Setting the selection on add lets a new control show the current
                        // SelectedHotSpot at once.
                        this.UpdateHotSpotIsSelected(control);
                    }

                    break;
                }
                case NotifyCollectionChangedAction.Reset:
                {
                    // The panel holds only the hot-spot controls, so a Clear empties it.
                    _hotSpotControlPanel.Children.Clear();

                    break;
                }
                case NotifyCollectionChangedAction.Remove:
                {
                    foreach (HotSpotSequenceControlWpf control in e.OldItems)
                        _hotSpotControlPanel.Children.Remove(control);

                    break;
                }
            }
        }

        private void UpdateHotSpotIsSelected(HotSpotSequenceControlWpf control)
        {
            HotSpotViewModel selectedViewModel = _viewModel.SelectedHotSpot;
            // IsSelected is true only for the control whose view model is the selected one; with
            // no selection, every control gets false.
            control.ViewModel.IsSelected = control.ViewModel == selectedViewModel;
        }

        private void HotSpotAccessCodeButton_Click(object sender, RoutedEventArgs e)
        {
            if (_viewModel != null)
                _viewModel.ChangeSelectedHotSpotAccessCode();
        }

        private void MacroMenuItem_Click(object sender, RoutedEventArgs e)
        {
            if (_viewModel != null)
            {
                // The macro text comes from the Tag of the clicked element, read as a string, and
                // is appended to the currently selected hot spot.
                string macro = (string)((FrameworkElement)sender).Tag;
                _viewModel.SelectedHotSpot.AppendScript(macro);
            }
        }
    }
}
