/*
 * Event-argument types carried by data-provider events for lock prompts, connection failures,
 * phased progress, entity changes and provider notices, each holding the values passed to its
 * constructor.
 */
using System;
using ContentManager.DataModel;
using ZALVATRO.CmCpWebShared;

namespace ContentManager.Services
{
	/// <summary>
	/// Handlers receive the lock details and may set Override, which starts as false and stays
	/// false unless a handler sets it.
	/// </summary>
	public class DatabaseLockedEventArgs : EventArgs
	{
		public DatabaseLockedEventArgs(LockInfo lockInfo)
		{
			LockInfo = lockInfo;
		}

		/// <summary>
		/// Set this to true if user confirms OK to open
		/// </summary>
		public bool Override { get; set; }

		public LockInfo LockInfo { get; }
	}

	public class DataProviderEventArgs : EventArgs
	{
		public readonly ConnectionInfo ConnectionInfo;

		public DataProviderEventArgs(ConnectionInfo ci)
		{
			ConnectionInfo = ci;
		}
	}

	/// <summary>
	/// PhaseNumber and TotalPhases are stored as given, with no range check, so a handler that
	/// computes a fraction must guard against a TotalPhases of zero.
	/// </summary>
	public class DataProviderProgressEventArgs : EventArgs
	{
		private string _phaseName;
		private int _phaseNumber;
		private int _totalPhases;

		public string PhaseName
		{
			get { return _phaseName; }
			set { _phaseName = value; }
		}

		public int PhaseNumber
		{
			get { return _phaseNumber; }
			set { _phaseNumber = value; }
		}

		public int TotalPhases
		{
			get { return _totalPhases; }
			set { _totalPhases = value; }
		}

		public DataProviderProgressEventArgs(string name, int phase, int totalPhases)
		{
			PhaseName = name;
			PhaseNumber = phase;
			TotalPhases = totalPhases;
		}
	}

	public class DataChangedEventArgs : EventArgs
	{
		private ILevel _source;

		public ILevel Source
		{
			get { return _source; }
		}

		/// <summary>
		/// Deleted stays false unless it is set directly or passed to the two-argument constructor.
		/// </summary>
		public bool Deleted { get; set; }

		public DataChangedEventArgs(ILevel source)
		{
			_source = source;
		}

		public DataChangedEventArgs(ILevel source, bool deleted)
		{
			_source = source;
			Deleted = deleted;
		}
	}

	public class DataProviderServiceEventArgs : DataProviderEventArgs
	{
		/// <summary>
		/// A public mutable field that carries the provider, while the base class stores the
		/// connection.
		/// </summary>
		public IDataProviderService DataProvider;

		public DataProviderServiceEventArgs(IDataProviderService dps, ConnectionInfo ci)
			: base(ci)
		{
			DataProvider = dps;
		}
	}
}
