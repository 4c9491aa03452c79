using System;
using System.IO;
using System.Xml.Serialization;
using System.Collections.Generic;
using static Logging;
namespace ContentManager.DataModel
{
	/// <summary>
	/// Serializes information needed to be sure that a PowerPoint file is the file for a playlist.
	/// </summary>
	[Serializable]
	public class PowerPointFileInfo
	{
		/// <summary>
		/// Do a parameterless constructor to pacify the compiler for serialization
		/// </summary>
		public PowerPointFileInfo()	{}
		/// <summary>
		/// Constructs a new <see cref="PowerPointFileInfo"/> instance.
		/// </summary>
		/// <param name="sourceInfo"><see cref="FileInfo"/> of the PowerPoint source file.</param>
		/// <param name="hashValue">The hash value of the PowerPoint source file.</param>
		public PowerPointFileInfo(FileInfo sourceInfo, string hashValue)
		{
			// Captures size, UTC write time and hash so a later check can tell whether the source
			// file changed since conversion.
			Path = sourceInfo.FullName;
			Length = sourceInfo.Length;
			LastModifiedDate = sourceInfo.LastWriteTimeUtc;
			HashValue = hashValue;
		}

		private string _path = string.Empty;
		private long _length;
		private int _duration;
		private DateTime _lastModifiedDate;
		private List<string> _discardedFiles;

		/// <summary>
		/// Gets or sets a fully-qualified PowerPoint Show / SlideShow filename.
		/// </summary>
		/// <value>A fully-qualified PowerPoint Show / SlideShow filename.</value>
		public string Path
		{
			get { return _path; }
			set { _path = value; }
		}

		/// <summary>
		/// Gets or sets a serializable length from <see cref="FileInfo"/>.
		/// </summary>
		public long Length
		{
			get { return _length; }
			set { _length = value; }
		}

		/// <summary>
		/// Gets or sets the duration of the converted movie for the PowerPoint File.
		/// </summary>
		public int Duration
		{
			get { return _duration; }
			set { _duration = value; }
		}

		/// <summary>
		/// Gets or sets a serializable time/date from <see cref="FileInfo.LastWriteTimeUtc "/>.
		/// </summary>
		public DateTime LastModifiedDate
		{
			get { return _lastModifiedDate; }
			set { _lastModifiedDate = value; }
		}

		/// <summary>
		/// Gets or sets the hash value of the PowerPoint source file.
		/// </summary>
		public string HashValue{ get; set; }

		/// <summary>
		/// Gets or sets a <see cref="String"/> that represents the filename of an output from the conversion process.
		/// </summary>
		/// <remarks>
		/// Using this value as an intermediate allows us to keep track of the pending file
		/// in order to cleanup if there is a conversion interruption.
		/// </remarks>
		public string PendingConvertedFile{ get; set; }

		/// <summary>
		/// Sets <see cref="PendingConvertedFile"/> to the specified value, and discards a record of the previously
		/// pending value.
		/// </summary>
		/// <param name="value">The value to which <see cref="PendingConvertedFile"/> will be set.</param>
		public void SetPendingConvertedFileAndDiscardPrevious(string value)
		{
			// Setting the same name again, ignoring case, must not discard it, or the current
			// output would be queued for deletion.
			if (String.Equals(PendingConvertedFile, value, StringComparison.OrdinalIgnoreCase))
			{
				return;
			}
			// A null or empty previous value names no file, so nothing is queued.
			if (!String.IsNullOrEmpty(PendingConvertedFile))
			{
				// The old pending output is queued, not deleted, so removal happens later through
				// PurgeDiscardedFiles.
				DiscardFile(PendingConvertedFile);
			}
			PendingConvertedFile = value;
		}

		/// <summary>
		/// Records the file in <see cref="DiscardedFiles"/> so that it is deleted by <see cref="PurgeDiscardedFiles"/>.
		/// </summary>
		/// <param name="path">The path of the file to discard.</param>
		public void DiscardFile(string path)
		{
			EnsureDiscardedFilesExists();
			// Duplicates are not filtered; a path added twice is deleted twice, and the second
			// delete does nothing if the file is gone.
			DiscardedFiles.Add(path);
		}
		/// <summary>
		/// Gets or sets a list of discarded files related to this PowerPoint file's conversion process.
		/// The value is <see langword="null"/> while no file has been discarded.
		/// </summary>
		[XmlArray("DiscardedFiles")]
		public List<string> DiscardedFiles
		{
			get
			{
				return _discardedFiles;
			}
			set
			{
				_discardedFiles = value;
			}
		}

		private void EnsureDiscardedFilesExists()
		{
			if (_discardedFiles == null)
			{
				_discardedFiles = new List<string>();
			}
		}
		/// <summary>
		/// Deletes the <see cref="DiscardedFiles"/> and clears the list.
		/// </summary>
		public void PurgeDiscardedFiles()
		{
			if (_discardedFiles == null)
			{
				return;
			}
			// Each delete is caught and logged on its own, so one failure does not stop the
			// remaining files from being deleted.
			foreach (string discardedPath in _discardedFiles)
			{
				try
				{
					File.Delete(discardedPath);
				}
				catch(Exception ex)
				{
					Logger.Error("PowerPointFileInfo: Error deleting discarded file \"" + discardedPath + "\".", ex);
				}
			}
			// Null rather than an empty list restores the "nothing discarded" state; paths that
			// failed to delete are dropped too and are not retried.
			_discardedFiles = null; //simplest way to clear and prevent null exceptions that won't automatically serialize.
		}
		/// <summary>
		/// Overrides the base to determine whether two instances of this class are equal, surfacing the ability
		/// to compare contents.
		/// </summary>
		/// <param name="obj">An Object reference to compare to.</param>
		/// <returns><see langword="true"/> if the specified object is equal to this instance.</returns>
		public override bool Equals(object obj)
		{
			PowerPointFileInfo ppi = obj as PowerPointFileInfo;
			if (ppi == null)
			{
				return false;
			}

			// Path is compared with case, unlike the case-insensitive lookup in the database.
			// Duration is not compared.
			bool result =
				(Path == ppi.Path) &&
				(Length == ppi.Length) &&
				(DateTime.Equals(LastModifiedDate, ppi.LastModifiedDate)) &&
				(String.Equals(HashValue, ppi.HashValue)) &&
				String.Equals(PendingConvertedFile, ppi.PendingConvertedFile);
			if (result)
			{
				// List<T>.Equals compares references, so two separate lists with the same paths
				// are not equal.
				result =
					(DiscardedFiles == null && ppi.DiscardedFiles == null)
					|| (DiscardedFiles != null && ppi.DiscardedFiles != null && DiscardedFiles.Equals(ppi.DiscardedFiles));
			}

			return result;
		}
		/// <summary>
		/// Overrides the base in order to provide a working hash for serialization and comparing.
		/// </summary>
		/// <returns>A <see langword="Int32"/> hash code representing these contents.</returns>
		public override int GetHashCode()
		{
			int hashCode = Length.GetHashCode();

			string path = Path;
			if (path != null)
			{
				hashCode ^= path.GetHashCode();
			}

			DateTime dateTime = LastModifiedDate;
			hashCode ^= dateTime.GetHashCode();

			string hashValue = HashValue;
			if (hashValue != null)
			{
				hashCode ^= hashValue.GetHashCode();
			}

			string pendingConvertedFile = PendingConvertedFile;
			if (pendingConvertedFile != null)
			{
				hashCode ^= pendingConvertedFile.GetHashCode();
			}

			var discardedFiles = DiscardedFiles;
			if (discardedFiles != null)
			{
				// Uses the list's reference hash, which matches how the list is compared in
				// Equals.
				hashCode ^= discardedFiles.GetHashCode();
			}

			return hashCode;
		}
	}
}
