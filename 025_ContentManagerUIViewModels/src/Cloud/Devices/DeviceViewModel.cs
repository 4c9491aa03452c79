using System;
using System.Collections.Generic;
using ZalvaTro.UtilWpf.ViewModels;

namespace ContentManager.UI.ViewModels.Cloud.Devices
{
	/// <summary>
	/// ViewModel for devices.
	/// <note>
	/// If the Id is equal to <see cref="DeviceConstants.DefaultId"/>,
	/// then the device is undefined or variable, and does not exist.
	/// </note> 
	/// </summary>
	public class DeviceViewModel : MvvmViewModelBase
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="DeviceViewModel"/> class.
		/// </summary>
		public DeviceViewModel()
			: this(DeviceConstants.DefaultId, DeviceConstants.DefaultId.ToString(), DeviceConstants.DefaultName, string.Empty, null, string.Empty)
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="DeviceViewModel"/> class.
		/// </summary>
		/// <param name="id">Id of device.</param>
		/// <param name="deviceId">Id of device.</param>
		/// <param name="name">Name of device.</param>
		/// <param name="deviceType">Type of device.</param>
		/// <param name="labels">Device labels</param>
		/// <param name="combinedLabels">Combined text of labels.</param>
		public DeviceViewModel(Guid id, String deviceId, String name, string deviceType, IDictionary<String, List<String>> labels, string combinedLabels)
		{
			Id = id;
			DeviceId = deviceId;
			Name = name;
			DeviceType = deviceType;
			CombinedLabels = combinedLabels;
			// A null labels argument becomes an empty dictionary, so Labels is never null.
			Labels = labels ?? new Dictionary<String, List<String>>();
		}



		/// <summary>
		/// The ID of this instance.
		/// </summary>
		public Guid Id { get; }
		/// <summary>
		/// The Device Id of this instance.
		/// </summary>
		public string DeviceId { get; }

		/// <summary>
		/// The Name of this instance.
		/// </summary>
		public string Name { get; }

		/// <summary>
		/// The default device sorts by char.MinValue as a one-character string, which orders ahead
		/// of ordinary names, so the undefined entry stays first when sorting by SortName.
		/// </summary>
		public string SortName { get { return Id == DeviceConstants.DefaultId ? char.MinValue.ToString() : Name; } }

		/// <summary>
		/// Device type
		/// </summary>
		public string DeviceType { get; }

		/// <summary>
		/// Labels.
		/// </summary>
		public IDictionary<String, List<String>> Labels { get; }

		/// <summary>
		/// Combined and formetted labels, for grid column
		/// </summary>
		public string CombinedLabels { get; }
	}
}
