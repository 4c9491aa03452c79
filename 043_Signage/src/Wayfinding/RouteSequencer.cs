/*
 * Steps through one or more routes floor by floor. The first route is the master and decides which
 * floor is shown. Start and TransitionToNextFloor each rebuild CurrentEnumerators: the master is
 * limited to its current floor, and each other route is kept only if it can advance to that same
 * floor. CurrentRoutesChanged then fires. Once the master is complete, the current set is empty.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ZalvaTro.Wayfinding;

namespace Signage.Wayfinding
{
    public class RouteSequencer
    {
        private readonly List<RoutePointEnumerator> _allEnumerators;
        private RoutePointEnumerator MasterEnumerator
        {
            // Index 0 is valid because the constructor rejects an empty route list.
            get { return _allEnumerators[0]; }
        }

        public bool Started
        {
            get; private set;
        }

        public void Start()
        {
            // A second call logs an error and does nothing else.
            if( Started )
            {
                Logging.Logger.Error( "Start: already running. Ignoring request." );
                return;
            }

            Started = true;
            ShowCurrentFloor();
        }

        private void ShowCurrentFloor()
        {
            RoutePointEnumerator master = this.MasterEnumerator;
            if( master.IsComplete )
            {
                this.CurrentEnumerators = Enumerable.Empty<RoutePointEnumerator>();
            }
            else
            {
                var newEnumerators = new List<RoutePointEnumerator>();
                // The master is limited to its floor before its start floor is read, and the other
                // routes follow that floor index.
                master.RestrictToCurrentFloor();

                int floorIndex = master.StartPoint.Location.FloorIndex;
                newEnumerators.Add( master );

                // A secondary route that cannot reach the master's floor is left out of this
                // floor's set.
                foreach( RoutePointEnumerator enumerator in _allEnumerators.Skip( 1 ) )
                {
                    if( enumerator.TryAdvanceToFloor( floorIndex ) )
                    {
                        enumerator.RestrictToCurrentFloor();
                        newEnumerators.Add( enumerator );
                    }
                }

                this.CurrentEnumerators = newEnumerators;
            }

            OnCurrentRoutesChanged( EventArgs.Empty );
        }

        public RouteSequencer( IEnumerable<Route> routes )
        {
            if( routes == null )
            {
                throw new ArgumentNullException( "routes" );
            }
            if( !routes.Any() )
            {
                throw new ArgumentException( "RouteSequencer ctor: must provide at least one route.", "routes" );
            }

            _allEnumerators = routes.Select( r => new RoutePointEnumerator( r ) ).ToList();
        }

        /// <summary>
        /// Empty until Start runs.
        /// </summary>
        public IEnumerable<RoutePointEnumerator> CurrentEnumerators { get; private set; } = Enumerable.Empty<RoutePointEnumerator>();

        public event EventHandler CurrentRoutesChanged;
        protected virtual void OnCurrentRoutesChanged( EventArgs e )
        {
            CurrentRoutesChanged?.Invoke( this, e );
        }

        public void TransitionToNextFloor()
        {
            RoutePointEnumerator master = this.MasterEnumerator;
            // At the last floor, or once the master is complete, nothing changes and no event
            // fires.
            if( master.IsComplete )
            {
                return;
            }

            if( !master.HasMorePoints )
            {
                return;
            }

            master.AdvanceNextFloor();
            ShowCurrentFloor();
        }
    }
}
