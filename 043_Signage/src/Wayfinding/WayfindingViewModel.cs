/*
 * Sits between a MapPlayer and the map view. It tracks destination markers, the route sequence and
 * the selected floor, and reports changes through events. Player notifications that arrive while
 * the player is not playing only set dirty flags; Player_AfterStart later clears them by
 * rebuilding the markers and routes. A RouteSequencer built from the player's routes drives floor
 * changes, and its event moves SelectedFloorIndex to the new floor. Delayed floor transitions are
 * cancelled by bumping a token, and a pan/zoom command can be held until the next map load asks
 * for it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ContentManager.Util;
using ZalvaTro.Download.LiveData;
using ZalvaTro.Download.Wayfinding;
using ZalvaTro.Wayfinding;
using Signage.Contents;
using Signage.LiveData;

namespace Signage.Wayfinding
{
    public class WayfindingViewModel : IDisposable
    {
        private readonly MapPlayer _player;
        private RouteSequencer _sequencer;
        private bool _areDestinationMarkersDirty;
        private bool _isSequencerDirty;
        private IEnumerable<MarkerViewModel> _destinationMarkers;
        /// <summary>
        /// Counter that identifies the latest delayed transition; any increment cancels waits
        /// already pending.
        /// </summary>
        private int _transitionDelayToken;
        private PanZoomCommand _onLoadPanZoomCommand;
        /// <summary>
        /// Tracks whether any map has loaded yet, so that only the first load falls back to the
        /// player's initial pan/zoom.
        /// </summary>
        private enum MapContentLoadState
        {
            NotLoaded,
            InitialFloorLoaded,
            SubsequentFloorLoaded
        }
        private MapContentLoadState _mapContentLoadState;

        public WayfindingViewModel( MapPlayer player )
        {
            _player = player;

            _player.AfterStart += Player_AfterStart;
            _player.DestinationMarkersChanged += Player_DestinationMarkersChanged;
            _player.MapResetRequested += Player_MapResetRequested;
            _player.RouteDestinationsChanged += Player_RouteDestinationsChanged;
        }

        private void Player_AfterStart( object sender, AfterStartEventArgs e )
        {
            if( _isDisposed )
            {
                return;
            }

            // Runs the work postponed while the player was not playing.
            if( _areDestinationMarkersDirty )
            {
                UpdateDestinationMarkers();
            }

            if( _isSequencerDirty )
            {
                RefreshSequencer();
            }
        }

        /// <summary>
        /// -1 means no floor is selected; CurrentTopology returns null in that case.
        /// </summary>
        private int _selectedFloorIndex = -1;
        public int SelectedFloorIndex
        {
            get { return _selectedFloorIndex; }
            set
            {
                if( _selectedFloorIndex != value )
                {
                    _selectedFloorIndex = value;
                    OnSelectedFloorIndexChanged( EventArgs.Empty );
                }
            }
        }

        public event EventHandler SelectedFloorIndexChanged;
        protected virtual void OnSelectedFloorIndexChanged( EventArgs e )
        {
            SelectedFloorIndexChanged?.Invoke( this, e );
        }

        public event EventHandler DestinationMarkersChanged;
        protected virtual void OnDestinationMarkersChanged( EventArgs e )
        {
            DestinationMarkersChanged?.Invoke( this, e );
        }

        private void Player_DestinationMarkersChanged( object sender, EventArgs e )
        {
            if( _isDisposed )
            {
                return;
            }

            // Markers are rebuilt at once while playing; otherwise the rebuild waits for the next
            // AfterStart.
            if( _player.IsPlaying )
            {
                UpdateDestinationMarkers();
            }
            else
            {
                _areDestinationMarkersDirty = true;
            }
        }

        private void Player_RouteDestinationsChanged( object sender, EventArgs e )
        {
            if( _player.IsPlaying )
            {
                RefreshSequencer();
            }
            else
            {
                _isSequencerDirty = true;
            }
        }

        /// <summary>
        /// Builds markers from the player's destination markers, then from the visible events of a
        /// live-data view model that a listener supplies through
        /// AssociatedLiveDataViewModelRequested. If no listener fills in Value, only the player's
        /// markers are used.
        /// </summary>
        public void UpdateDestinationMarkers()
        {
            if( _isDisposed )
            {
                return;
            }

            _areDestinationMarkersDirty = false;

            List<MarkerViewModel> newMarkers = new List<MarkerViewModel>();

            foreach( GeneratedMapMarkerData markerData in _player.DestinationMarkers )
            {
                LiveDataContainer container = _player.CreateEventDataContainer();
                container.Event = markerData.Source;

                newMarkers.Add( new MarkerViewModel( markerData, container ) );
            }

            var liveDataVmArgs = new FieldEventArgs<LiveDataViewModel>();
            this.OnAssociatedLiveDataViewModelRequested( liveDataVmArgs );
            LiveDataViewModel liveDataVm = liveDataVmArgs.Value;
            if( liveDataVm != null )
            {
                foreach( ContentManager.DataModel.Event evt in liveDataVm.VisibleEvents )
                {
                    GeneratedMapMarkerData data = _player.MarkerFromEvent( evt );
                    if( data != null )
                    {
                        LiveDataContainer eventContainer = _player.CreateEventDataContainer();
                        eventContainer.ParentEvent = liveDataVm.ParentEvent;
                        eventContainer.Event = data.Source;

                        newMarkers.Add( new MarkerViewModel( data, eventContainer ) );
                    }
                }
            }

            // The list is replaced as a whole and exposed read-only, so readers of
            // DestinationMarkersOnCurrentFloor never see a half-built list.
            _destinationMarkers = newMarkers.AsReadOnly();

            OnDestinationMarkersChanged( EventArgs.Empty );
        }

        /// <summary>
        /// Drops any old sequencer first. If there are no destinations or no routes,
        /// CurrentRoutesChanged is raised with false, so listeners still learn that the routes
        /// changed.
        /// </summary>
        private void RefreshSequencer()
        {
            _isSequencerDirty = false;

            DisposeSequencer();

            var locations = _player.RouteDestinations.Select( x => x.Location.ToImpl() ).ToList();

            if( locations.Any() )
            {
                IEnumerable<Route> routes = _player.Routes( locations );
                if( routes.Any() )
                {
                    _sequencer = new RouteSequencer( routes );
                    _sequencer.CurrentRoutesChanged += Sequencer_CurrentRoutesChanged;
                    _sequencer.Start();
                }
            }

            if( _sequencer is null )
            {
                this.OnCurrentRoutesChanged( FieldEventArgs.Create( false ) );
            }
        }

        public IEnumerable<MarkerViewModel> DestinationMarkersOnCurrentFloor
        {
            get
            {
                IEnumerable<MarkerViewModel> markers = _destinationMarkers;
                int currentFloorIndex = SelectedFloorIndex;

                // Keeps only markers on the selected floor and removes duplicates using
                // MarkerViewModelComparer.
                return ( markers is null ) ? Enumerable.Empty<MarkerViewModel>() :
                    markers.Where( x => x.FloorIndex == currentFloorIndex ).Distinct( MarkerViewModelComparer.Instance );
            }
        }

        public IEnumerable<RoutePointEnumerator> CurrentRouteEnumerators
        {
            get { return _sequencer?.CurrentEnumerators ?? Enumerable.Empty<RoutePointEnumerator>(); }
        }

        public Topology CurrentTopology
        {
            get
            {
                int currentFloorIndex = SelectedFloorIndex;
                if( currentFloorIndex < 0 )
                {
                    return null;
                }

                return _player.TopologyForFloor( currentFloorIndex );
            }
        }

        /// <summary>
        /// Bumping the token makes any pending WaitAndTransitionToNextFloor return without acting
        /// on a new sequencer.
        /// </summary>
        private void DisposeSequencer()
        {
            if( !( _sequencer is null ) )
            {
                CreateNewTransitionDelayToken();
                _sequencer.CurrentRoutesChanged -= Sequencer_CurrentRoutesChanged;
                _sequencer = null;
            }
        }

        /// <summary>
        /// shouldPanAndZoom is worked out against the old floor before SelectedFloorIndex is
        /// updated. For example, moving from floor 0 to floor 2 raises CurrentRoutesChanged with
        /// true, and then SelectedFloorIndex becomes 2.
        /// </summary>
        private void Sequencer_CurrentRoutesChanged( object sender, EventArgs e )
        {
            bool shouldPanAndZoom = false;

            RoutePointEnumerator primaryEnumerator = CurrentRouteEnumerators.FirstOrDefault();
            if( !( primaryEnumerator is null ) )
            {
                int newFloorIndex = primaryEnumerator.StartPoint.Location.FloorIndex;
                shouldPanAndZoom = ( newFloorIndex != SelectedFloorIndex );
            }

            this.OnCurrentRoutesChanged( FieldEventArgs.Create( shouldPanAndZoom ) );

            if( !( primaryEnumerator is null ) )
            {
                this.SelectedFloorIndex = primaryEnumerator.StartPoint.Location.FloorIndex;
            }
        }

        public event EventHandler<FieldEventArgs<bool>> CurrentRoutesChanged;
        protected virtual void OnCurrentRoutesChanged( FieldEventArgs<bool> e )
        {
            CurrentRoutesChanged?.Invoke( this, e );
        }

        /// <summary>
        /// Acts only while playing and only when the You-Are-Here floor differs from the selected
        /// one. Listeners can set Value to false to stop the floor from changing.
        /// </summary>
        private void Player_MapResetRequested( object sender, EventArgs e )
        {
            if( !_player.IsPlaying || _isDisposed )
            {
                return;
            }

            MapLocation youAreHereLocation = _player.YouAreHereLocation;
            if( !( youAreHereLocation is null ) && ( _selectedFloorIndex != youAreHereLocation.FloorIndex ) )
            {
                FieldEventArgs<bool> args = new FieldEventArgs<bool>( true );
                OnResetRequested( args );

                if( args.Value )
                {
                    this.SelectedFloorIndex = youAreHereLocation.FloorIndex;
                }
            }
        }

        public event EventHandler<FieldEventArgs<bool>> ResetRequested;
        protected virtual void OnResetRequested( FieldEventArgs<bool> e )
        {
            ResetRequested?.Invoke( this, e );
        }

        public event EventHandler<FieldEventArgs<LiveDataViewModel>> AssociatedLiveDataViewModelRequested;
        protected virtual void OnAssociatedLiveDataViewModelRequested( FieldEventArgs<LiveDataViewModel> e )
        {
            AssociatedLiveDataViewModelRequested?.Invoke( this, e );
        }

        private int CreateNewTransitionDelayToken()
        {
            return ++_transitionDelayToken;
        }

        /// <summary>
        /// Each delayed call takes a new token. If call A takes token 1 and call B then takes token
        /// 2, A finds a mismatch when it wakes and returns, so only B advances. A zero or negative
        /// duration advances at once.
        /// </summary>
        public async Task WaitAndTransitionToNextFloor( TimeSpan duration )
        {
            if( duration > TimeSpan.Zero )
            {
                int thisCallToken = CreateNewTransitionDelayToken();
                await Task.Delay( duration );

                if( _isDisposed || ( thisCallToken != _transitionDelayToken ) )
                {
                    return;
                }
            }

            _sequencer?.TransitionToNextFloor();
        }

        /// <summary>
        /// NotLoaded moves to InitialFloorLoaded, and then to SubsequentFloorLoaded, where it
        /// stays.
        /// </summary>
        public void NotifyMapLoaded()
        {
            switch( _mapContentLoadState )
            {
                case MapContentLoadState.NotLoaded:
                    _mapContentLoadState = MapContentLoadState.InitialFloorLoaded;
                    break;

                case MapContentLoadState.InitialFloorLoaded:
                    _mapContentLoadState = MapContentLoadState.SubsequentFloorLoaded;
                    break;
            }
        }

        /// <summary>
        /// The first load uses a buffered command if there is one, otherwise the player's initial
        /// command. Later loads use only a buffered command, and before any load the result is
        /// null.
        /// </summary>
        public PanZoomCommand ComputeOnLoadPanZoomCommand()
        {
            switch( _mapContentLoadState )
            {
                case MapContentLoadState.InitialFloorLoaded:
                    return UnbufferPanZoomCommand() ?? _player.InitialPanZoomCommand;

                case MapContentLoadState.SubsequentFloorLoaded:
                    return UnbufferPanZoomCommand();

                default:
                    return null;
            }
        }

        /// <summary>
        /// A newer command replaces an older one, and ComputeOnLoadPanZoomCommand uses each
        /// buffered command at most once.
        /// </summary>
        public void BufferPanZoomCommand( PanZoomCommand panZoomCommand )
        {
            _onLoadPanZoomCommand = panZoomCommand;
        }

        private PanZoomCommand UnbufferPanZoomCommand()
        {
            PanZoomCommand panZoom = _onLoadPanZoomCommand;
            _onLoadPanZoomCommand = null;

            return panZoom;
        }

        #region IDisposable Support
        private bool _isDisposed;

        ~WayfindingViewModel()
        {
            Dispose( false );
        }

        public void Dispose()
        {
            Dispose( true );
            GC.SuppressFinalize( this );
        }

        /// <summary>
        /// Event handlers are removed only on explicit Dispose; the finalizer path just sets the
        /// flag that the handlers check.
        /// </summary>
        protected virtual void Dispose( bool disposing )
        {
            if( _isDisposed )
            {
                return;
            }

            if( disposing )
            {
                _player.AfterStart -= Player_AfterStart;
                _player.DestinationMarkersChanged -= Player_DestinationMarkersChanged;
                _player.MapResetRequested -= Player_MapResetRequested;
                _player.RouteDestinationsChanged -= Player_RouteDestinationsChanged;

                DisposeSequencer();
            }

            _isDisposed = true;
        }
        #endregion IDisposable Support
    }
}
