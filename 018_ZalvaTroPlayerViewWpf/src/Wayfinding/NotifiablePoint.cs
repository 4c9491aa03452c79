using System.ComponentModel;

namespace ZalvaTro.PlayerViewWpf.Wayfinding
{
	// Allows the x,y position of a ViewModel to be bound to
	// an animation's target property
	internal class NotifiablePoint : INotifyPropertyChanged
	{
		private double _x;
		private double _y;

		public NotifiablePoint(double x, double y)
		{
			_x = x;
			_y = y;
		}

		#region INotifyPropertyChanged Members

		/// <summary>
		/// Raised with the property name constants below, which bindings match by name.
		/// </summary>
		public event PropertyChangedEventHandler PropertyChanged;

		protected virtual void OnPropertyChanged(PropertyChangedEventArgs e)
		{
			if (PropertyChanged != null)
			{
				PropertyChanged(this, e);
			}
		}

		private void RaisePropertyChanged(string propertyName)
		{
			OnPropertyChanged(new PropertyChangedEventArgs(propertyName));
		}

		public const string XPropertyName = "X";
		public double X
		{
			get
			{
				return _x;
			}
			set
			{
				// Equal assignments raise no notification, which avoids redundant binding updates
				// during animations.
				if (_x == value)
				{
					return;
				}

				_x = value;

				//  Notify subscribers that this property has been modified.
				RaisePropertyChanged(XPropertyName);
			}
		}

		public const string YPropertyName = "Y";
		public double Y
		{
			get
			{
				return _y;
			}
			set
			{
				if (_y == value)
				{
					return;
				}

				_y = value;

				// Notify subscribers that this property has been modified.
				RaisePropertyChanged(YPropertyName);
			}
		}

		#endregion
	}
}
