/*
 * Keeps the zoom-in, zoom-out and close button states of a map view and exposes each, with a
 * matching button image, as properties that raise PropertyChanged for data binding. The
 * ZoomAndPanControl setter hooks the control's animated-zoom-completed and scale-changed events,
 * and those handlers, StartAnimatedZoom and the setter itself all lead into UpdateOperationStates,
 * which derives both zoom states from the running operation and the control's scale limits. Each
 * state setter also announces its image property, so bound images refresh without setters of their
 * own. Close button visibility is read from the player, and it is announced again when the player
 * view reports an IsCloseControlVisible change.
 */
using System;
using System.Windows;
using System.Windows.Media;
using ContentManager.DataModel;
using ZalvaTro.Wayfinding;
using ZoomAndPan;

namespace ZalvaTro.PlayerViewWpf.Wayfinding
{
    internal class ZoomAndPanState : System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// Provides the button images and the player; the constructor subscribes to its
        /// PropertyChanged, so the view's event holds a reference to this instance.
        /// </summary>
        private readonly MapPlayerView _playerView;
        private ZoomAndPanControl _zoomAndPanControl;

        /// <summary>
        /// Null while no animated zoom is running; StartAnimatedZoom sets it, and it is cleared
        /// when the control reports the animation complete or when the control is detached. While
        /// it is set, the matching button reports Active instead of a scale-based state.
        /// </summary>
        private ZoomOperation? _activeZoomOperation;


        #region ZoomIn Properties

        /// <summary>
        /// These name strings are passed to RaisePropertyChanged and must equal the public property
        /// names, or bindings on those properties will not refresh.
        /// </summary>
        public const string ZoomInStatePropertyName = "ZoomInState";
        private ZoomAndPanOperationState _zoomInState;

        public const string CloseStatePropertyName = "CloseState";
        public const string CloseImageSourcePropertyName = "CloseImageSource";
        private readonly ImageSource _closeImageActiveSource;
        private readonly ImageSource _closeImageDisabledSource;
        private readonly ImageSource _closeImageEnabledSource;

        public const string ZoomInImageSourcePropertyName = "ZoomInImageSource";
        private readonly ImageSource _zoomInActiveImageSource;
        private readonly ImageSource _zoomInDisabledImageSource;
        private readonly ImageSource _zoomInEnabledImageSource;
        #endregion


        #region ZoomOut Properties

        public const string ZoomOutStatePropertyName = "ZoomOutState";
        private ZoomAndPanOperationState _zoomOutState;

        public const string ZoomOutImageSourcePropertyName = "ZoomOutImageSource";
        private readonly ImageSource _zoomOutActiveImageSource;
        private readonly ImageSource _zoomOutDisabledImageSource;
        private readonly ImageSource _zoomOutEnabledImageSource;
        #endregion
 

        #region Visibility StateProperties
        public const string ZoomButtonPanelVisibilityPropertyName = "ZoomButtonPanelVisibility";
        /// <summary>
        /// Starts Hidden; within this class only UpdateOperationStates changes it, collapsing it
        /// when no control is attached.
        /// </summary>
        private  Visibility _zoomButtonPanelVisibility = Visibility.Hidden;
        /// <summary>
        /// No backing field goes with this name, because the visibility is computed from the player
        /// on each read.
        /// </summary>
        public const string CloseButtonPanelVisibilityPropertyName = "CloseButtonPanelVisibility";
        /// <summary>
        /// Starts Enabled, so CloseImageSource returns the enabled image until CloseState is
        /// assigned.
        /// </summary>
        private ZoomAndPanOperationState _closeState = ZoomAndPanOperationState.Enabled;
        #endregion

        #region Constructor

        /// <summary>
        /// Loads all nine images up front, three per button (active, disabled, enabled), so the
        /// image getters only choose among stored sources. Both zoom states keep the enum's default
        /// value until a control is assigned.
        /// </summary>
        public ZoomAndPanState(MapPlayerView playerView)
        {
            _playerView = playerView;

            // Handle property changed event for IsCloseControlVisible property.
            _playerView.PropertyChanged += PlayerView_PropertyChanged;

            _closeImageActiveSource = _playerView.ImageSourceFromFileOrResource("WayfindingCloseActiveButton.png");
            _closeImageDisabledSource = _playerView.ImageSourceFromFileOrResource("WayfindingCloseDisabledButton.png");
            _closeImageEnabledSource = _playerView.ImageSourceFromFileOrResource("WayfindingCloseEnabledButton.png");

            _zoomInActiveImageSource = _playerView.ImageSourceFromFileOrResource("WayfindingZoomInActiveButton.png");
            _zoomInDisabledImageSource = _playerView.ImageSourceFromFileOrResource("WayfindingZoomInDisabledButton.png");
            _zoomInEnabledImageSource = _playerView.ImageSourceFromFileOrResource("WayfindingZoomInEnabledButton.png");

            _zoomOutActiveImageSource = _playerView.ImageSourceFromFileOrResource("WayfindingZoomOutActiveButton.png");
            _zoomOutDisabledImageSource = _playerView.ImageSourceFromFileOrResource("WayfindingZoomOutDisabledButton.png");
            _zoomOutEnabledImageSource = _playerView.ImageSourceFromFileOrResource("WayfindingZoomOutEnabledButton.png");
        }

        #endregion 
        
#region Event Handlers

        /// <summary>
        /// Handle the PropertyChanged event of the MapPlayerView.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.ComponentModel.PropertyChangedEventArgs"/> instance containing the event data.</param>
        private void PlayerView_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Check for IsCloseControlVisible changes.
            if (string.Equals(e.PropertyName, "IsCloseControlVisible"))
                RaisePropertyChanged(CloseButtonPanelVisibilityPropertyName);
        }

        #endregion

        #region Placement State Properties

        /// <summary>
        /// Read through the view on every access; CloseButtonPanelVisibility depends on it.
        /// </summary>
        private Signage.Wayfinding.MapPlayer TypedPlayer => _playerView.TypedPlayer;
        #endregion

        #region Zoom And Pan Methods

        /// <summary>
        /// Gets or sets the ZoomAndPanControl to manage the operation states for.
        /// </summary>
        public ZoomAndPanControl ZoomAndPanControl
        {
            get { return _zoomAndPanControl; }
            set
            {
                // Assigning the control that is already held returns here, so its handlers are
                // never attached twice.
                if (_zoomAndPanControl == value) return;

                // Unhooks the previous control first, so a replaced control's animations and scale
                // changes no longer alter these states.
                if (_zoomAndPanControl != null)
                {
                    _zoomAndPanControl.AnimatedZoomCompleted -= ZoomAndPanControl_AnimatedZoomCompleted;
                    _zoomAndPanControl.ContentScaleChanged -= ZoomAndPanControl_ContentScaleChanged;
                }

                _zoomAndPanControl = value;

                if (_zoomAndPanControl != null)
                {
                    _zoomAndPanControl.AnimatedZoomCompleted += ZoomAndPanControl_AnimatedZoomCompleted;
                    _zoomAndPanControl.ContentScaleChanged += ZoomAndPanControl_ContentScaleChanged;
                }

                // Recomputes the states at once, also for null. For example, with ContentScale
                // 1.0, MinContentScale 1.0, MaxContentScale 4.0 and no running operation, zoom in
                // becomes Enabled and zoom out Disabled; during a ZoomIn animation, zoom in
                // reports Active whatever the scale.
                UpdateOperationStates();
            }
        }

        /// <summary>
        /// Starts executing an animated zoom operation.
        /// </summary>
        /// <param name="operation">The <see cref="ZoomOperation"/> to execute.</param>
        public void StartAnimatedZoom(ZoomOperation operation)
        {
            // Register the active zoom operation.
            _activeZoomOperation = operation;

            // Update operation states.
            UpdateOperationStates();
        }

        /// <summary>
        /// Handles the AnimatedZoomCompleted event of the ZoomAndPanControl.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the events data.</param>
        private void ZoomAndPanControl_AnimatedZoomCompleted(object sender, EventArgs e)
        {
            // Clear the active zoom operation.
            _activeZoomOperation = null;

            // Update operation states.
            UpdateOperationStates();
        }

        /// <summary>
        /// Handles the ContentScaleChanged event of the ZoomAndPanControl.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the events data.</param>
        private void ZoomAndPanControl_ContentScaleChanged(object sender, EventArgs e)
        {
            // Update operation states.
            UpdateOperationStates();
        }

        /// <summary>
        /// Updates the operation states of the controller.
        /// </summary>
        private void UpdateOperationStates()
        {
            // Check whether a zoom and pan control has just been detached.
            if (_zoomAndPanControl == null)
            {
                // Clear the active zoom operation.
                _activeZoomOperation = null;

                // Disable all zoom operations.
                ZoomInState = ZoomAndPanOperationState.Disabled;
                // With no control there are no scale limits to compare, so both zoom buttons are
                // disabled.
                ZoomOutState = ZoomAndPanOperationState.Disabled;
                ZoomButtonPanelVisibility = Visibility.Collapsed;

                // Leaving here is required, because the comparisons that follow read ContentScale
                // and its limits from the control.
                return;
            }

            // Update zoom in state.
            if (_activeZoomOperation == ZoomOperation.ZoomIn)
                ZoomInState = ZoomAndPanOperationState.Active;
            else if (_zoomAndPanControl.ContentScale < _zoomAndPanControl.MaxContentScale)
                ZoomInState = ZoomAndPanOperationState.Enabled;
            else ZoomInState = ZoomAndPanOperationState.Disabled;

            // Update zoom out state.
            if (_activeZoomOperation == ZoomOperation.ZoomOut)
                ZoomOutState = ZoomAndPanOperationState.Active;
            else if (_zoomAndPanControl.ContentScale > _zoomAndPanControl.MinContentScale)
                ZoomOutState = ZoomAndPanOperationState.Enabled;
            else ZoomOutState =  ZoomAndPanOperationState.Disabled;
        }

        #endregion

        #region ZoomIn Properties

        /// <summary>
        /// Only UpdateOperationStates assigns this. An equal value returns early, so unchanged
        /// states raise no notices; a real change also announces ZoomInImageSource, because that
        /// image is derived from this state.
        /// </summary>
        public ZoomAndPanOperationState ZoomInState
        {
            get { return _zoomInState; }
            private set
            {
                if (_zoomInState == value) return;
                _zoomInState = value;
                RaisePropertyChanged(ZoomInStatePropertyName);
                RaisePropertyChanged(ZoomInImageSourcePropertyName);
            }
        }

        /// <summary>
        /// Gets or sets the close state.
        /// </summary>
        public ZoomAndPanOperationState CloseState
        {
            // Unlike the zoom states, this setter is public, and nothing in this class sets it. A
            // change announces both the state and CloseImageSource, whose switch returns the
            // disabled image for any value other than Active or Enabled.
            get { return _closeState; }
            set
            {
                if (_closeState == value) return;
                _closeState = value;
                RaisePropertyChanged(CloseStatePropertyName);
                RaisePropertyChanged(CloseImageSourcePropertyName);
            }
        }

        /// <summary>
        /// Gets the image source of the Close state.
        /// </summary>
        public ImageSource CloseImageSource =>
                _closeState switch
                {
                    ZoomAndPanOperationState.Active => _closeImageActiveSource,
                    
                    ZoomAndPanOperationState.Disabled => _closeImageDisabledSource,
                    
                    ZoomAndPanOperationState.Enabled => _closeImageEnabledSource,
                    
                    _ => _closeImageDisabledSource,
                };
       
        /// <summary>
        /// Gets the image source of the ZoomIn state.
        /// </summary>
        public ImageSource ZoomInImageSource =>
            _zoomInState switch
            {
                ZoomAndPanOperationState.Active => _zoomInActiveImageSource,
                
                ZoomAndPanOperationState.Enabled => _zoomInEnabledImageSource,
                
                _ => _zoomInDisabledImageSource,
            };

        #endregion

        #region ZoomOutState Properties

        /// <summary>
        /// Mirrors ZoomInState: it is set only by UpdateOperationStates, and each real change also
        /// announces ZoomOutImageSource.
        /// </summary>
        public ZoomAndPanOperationState ZoomOutState
        {
            get { return _zoomOutState; }
            private set
            {
                if (_zoomOutState == value) return;
                _zoomOutState = value;
                RaisePropertyChanged(ZoomOutStatePropertyName);
                RaisePropertyChanged(ZoomOutImageSourcePropertyName);
            }
        }

        /// <summary>
        /// Gets the image source of the ZoomOut state.
        /// </summary>
        public ImageSource ZoomOutImageSource =>
            _zoomOutState switch
            {
                ZoomAndPanOperationState.Active => _zoomOutActiveImageSource,
                
                ZoomAndPanOperationState.Enabled => _zoomOutEnabledImageSource,
                
                _ => _zoomOutDisabledImageSource,
            };

        #endregion

        #region ZoomControl Visibility Properties

        /// <summary>
        /// Gets or sets the visibility of the zoom button panel.
        /// </summary>
        public Visibility ZoomButtonPanelVisibility
        {
            get
            {
                return _zoomButtonPanelVisibility;
            }
            set
            {
                // Notifies only on a real change, so setting Collapsed repeatedly while no control
                // is attached raises no events.
                if (_zoomButtonPanelVisibility != value)
                {
                    _zoomButtonPanelVisibility = value;
                    RaisePropertyChanged(ZoomButtonPanelVisibilityPropertyName);
                }
            }
        }

        #endregion

        #region Close Button Visibility Properties
        /// <summary>
        /// Gets the visibility of the close button panel.
        /// </summary>
        public Visibility CloseButtonPanelVisibility => (TypedPlayer.IsCloseControlVisible) ? Visibility.Visible : Visibility.Collapsed;

        #endregion

        #region INotifyPropertyChanged Members

        /// <summary>
        /// Routes through the virtual OnPropertyChanged, so a derived class can intercept every
        /// notice, including the paired state and image notices.
        /// </summary>
        protected void RaisePropertyChanged(string propertyName)
        {
            OnPropertyChanged(new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(System.ComponentModel.PropertyChangedEventArgs e)
        {
            // The null-conditional call reads the delegate once, so a notice with no subscribers
            // is dropped without error.
            PropertyChanged?.Invoke(this, e);
        }

        #endregion
    }
}
