using System;
using System.Collections.Generic;
using System.ComponentModel;
using ZalvaTro.Download;
using ContentManager.DataModel;
using ZalvaTro.Download.LiveData;
using ContentManager.Util;
using Signage.Playlists;
using ZalvaTro.Download.Wayfinding;
using ZalvaTro.Base;
using ZalvaTro.Wayfinding;
using MapLocation = ZalvaTro.Wayfinding.MapLocation;

namespace Signage.Wayfinding
{
    /// <summary>
    /// Provides the view model for a map marker.
    /// </summary>
    public class MarkerViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Gets the name of the ActualX field.
        /// </summary>
        public const string ActualXFieldName = "ActualX";

        /// <summary>
        /// Gets the name of the ActualY field.
        /// </summary>
        public const string ActualYFieldName = "ActualY";

        /// <summary>
        /// Gets the name of the Text property.
        /// </summary>
        public const string TextPropertyName = "Text";

        /// <summary>
        /// Gets the name of the LocationX property.
        /// </summary>
        public const string LocationXPropertyName = "LocationX";

        /// <summary>
        /// Gets the name of the LocationY property.
        /// </summary>
        public const string LocationYPropertyName = "LocationY";

        /// <summary>
        /// Gets the name of the FloorIndex property.
        /// </summary>
        public const string FloorIndexPropertyName = "FloorIndex";
        
        /// <summary>
        /// Gets the data the view model represents.
        /// </summary>
        public MapMarkerData Data { get; }

        /// <summary>
        /// Gets the container providing live data for the marker.
        /// </summary>
        public LiveDataContainer Container { get; }

        /// <summary>
        /// Gets the text to display next to the icon.
        /// </summary>
        public string Text
        {
            get
            {
                // This is evaluated on every read through the live data evaluator, so the text can
                // change with no PropertyChanged raised.
                return Settings.DownloadService.LiveDataEvaluator.FieldDataValue(Data, Container);
            }
        }

        /// <summary>
        /// Gets the X-posiion of the marker in the coordinate system of the map.
        /// </summary>
        public double LocationX
        {
            get
            {
                return Data.Location.X;
            }
        }

        /// <summary>
        /// Gets the Y-position of the marker in the coordinate system of the map.
        /// </summary>
        public double LocationY
        {
            get
            {
                return Data.Location.Y;
            }
        }
        /// <summary>
        /// Gets the index of the floor on which the marker lies.
        /// </summary>
        public int FloorIndex
        {
            get
            {
                return Data.Floor;
            }
        }

        /// <summary>
        /// Populates the specified dynamic data container with map marker data.
        /// </summary>
        /// <param name="container">
        /// The container to populate.
        /// </param>
        /// <param name="location">
        /// The location of the marker.
        /// </param>
        public static void PopulateContainer(LiveDataContainer container, MapLocation location)
        {
            // The marker's coordinates are published as string fields. Without an event object
            // nothing is set and no error occurs.
            container.Event?.SetValue(ActualXFieldName, location.X.ToString());
            // ToString uses the current culture, so decimal separators in ActualY and ActualX
            // follow the machine's locale.
            container.Event?.SetValue(ActualYFieldName, location.Y.ToString());
        }

        /// <summary>
        /// Initializes a new instance of the MarkerViewModel class.
        /// </summary>
        /// <param name="data">
        /// The marker data to model.
        /// </param>
        /// <param name="container">
        /// The container through which live data can be fetched for the marker.
        /// </param>
        public MarkerViewModel(MapMarkerData data, LiveDataContainer container)
        {
            if (data == null)
            {
                throw new ArgumentNullException("data");
            }
            if (container == null)
            {
                throw new ArgumentNullException("container");
            }
            
            Data = data;
            Container = container;

            // Set up fields that may be used by live data connectors for the map marker
            // portion of text.

            PopulateContainer(container, data.Location.ToImpl());
        }

        /// <summary>
        /// Occurs when a property has changed.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises the PropertyChanged event.
        /// </summary>
        /// <param name="e">
        /// A PropertyChangedEventArgs that contains the event data.
        /// </param>
        protected virtual void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, e);
            }
        }

        /// <summary>
        /// Raises the PropertyChanged event for the specified property.
        /// </summary>
        /// <param name="propertyName">
        /// The name of the property.
        /// </param>
        protected void InvokePropertyChanged(string propertyName)
        {
            this.OnPropertyChanged(new PropertyChangedEventArgs(propertyName));
        }
    }

    /// <summary>
    /// Compares MarkerViewModels to support efficient refresh of a view model collection.
    /// </summary>
    class MarkerViewModelComparer : IEqualityComparer<MarkerViewModel>
    {
        /// <summary>
        /// Backing field for Instance.
        /// </summary>
        static MarkerViewModelComparer _instance;

        /// <summary>
        /// Initializes a new instance of the MarkerViewModelComparer class.
        /// </summary>
        MarkerViewModelComparer()
        {
        }

        /// <summary>
        /// Determines if two view models are the same for purposes of knowing their view state
        /// does not have to be updated.
        /// <para>
        /// Implementation: As long as our display text and underlying object are the same
        /// we consider ourselves equal. That way the object's location can move around and we won't
        /// regenerate our view model view model (causing a map refresh), but as soon as anything
        /// changes with our icon or text, we'll consider ourselves changed and refresh again.
        /// </para>
        /// </summary>
        /// <param name="x">
        /// A MarkerViewModel object to compare to y.
        /// </param>
        /// <param name="y">
        /// A MarkerViewModel object to compare to x.
        /// </param>
        /// <returns>
        /// True if the specified objects are equal; otherwise,
        /// false.
        /// </returns>
        public bool Equals(MarkerViewModel x, MarkerViewModel y)
        {
            // Reference equality handles the same instance and the case where both are null.
            if (x == y)
            {
                return true;
            }

            if (x == null || y == null)
            {
                return false;
            }

            // The location is not compared separately. Only the text and Data.Equals decide
            // equality, so whether a moved marker counts as equal depends on Data.Equals.
            return x.Text == y.Text &&
                x.Data.Equals(y.Data);
        }

        /// <summary>
        /// Gets a hash code for the specified object.
        /// </summary>
        /// <param name="viewModel">
        /// The object to generate a hash code for.
        /// </param>
        /// <returns>
        /// Hash code for the specified object.
        /// </returns>
        public int GetHashCode(MarkerViewModel viewModel)
        {
            if (viewModel != null)
            {
                // The hash uses the same two values as Equals, which keeps equal view models in
                // the same hash bucket.
                return HashHelper.GetHashCode(viewModel.Text, viewModel.Data);
            }

            return 0;
        }

        /// <summary>
        /// Gets the singleton comparer instance.
        /// </summary>
        public static MarkerViewModelComparer Instance
        {
            get
            {
                // This lazy creation has no locking, so concurrent first calls may create separate
                // instances. Since the comparer holds no state, that has no effect.
                if (_instance == null)
                {
                    _instance = new MarkerViewModelComparer();
                }
                return _instance;
            }
        }
    }
}
