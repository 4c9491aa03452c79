using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;

namespace ContentManager.DataModel
{
	/// <summary>
	/// Serializes lists of <see cref="PowerPointFileInfo"/> objects.
	/// </summary>
	[Serializable]
	public class PowerPointFileInfoDatabase
	{
		/// <summary>
		/// Readonly, so the list object never changes; XmlSerializer fills it through the getter.
		/// </summary>
		private readonly List<PowerPointFileInfo> _files = new List<PowerPointFileInfo>();

		/// <summary>
		/// Gets or sets the serializable list of <see cref="PowerPointFileInfo"/> objects.
		/// </summary>
		/// <value>A <see cref="List{T}"/> containing the <see cref="PowerPointFileInfo"/> objects.</value>
		/// <remarks>This is an independent copy of any items that may be assigned.</remarks>
		/// <seealso cref="PowerPointFileInfo"/>
		public List<PowerPointFileInfo> Files
		{
			get
			{
				return _files;
			}
			set
			{
				// Copies the items into the existing list, so later changes to the caller's list
				// do not affect this one; null leaves it empty.
				_files.Clear();
				if (value != null)
				{
					_files.AddRange(value);
				}
			}
		}

		/// <summary>
		/// Retrieves the <see cref="PowerPointFileInfo"/> entry for the path specified.
		/// </summary>
		/// <param name="sourcePath">A fully-qualified PowerPoint filename.</param>
		/// <returns>A <see cref="PowerPointFileInfo"/> object that corresponds to the path,
		/// or <see langword="null"/> if no matching object is found.</returns>
		public PowerPointFileInfo FileInfoByPath(string sourcePath)
		{
			// Case-insensitive, so paths that differ only in case map to the same entry; returns
			// the first match.
			return _files.Find(delegate(PowerPointFileInfo test) { return String.Equals(test.Path, sourcePath, StringComparison.OrdinalIgnoreCase); });
		}

		/// <summary>
		/// Updates the <see cref="PowerPointFileInfoDatabase"/> with entries corresponding to the specified item.
		/// </summary>
		/// <param name="newInfo">The <see cref="PowerPointFileInfo"/> entry to add or replace in the collection.</param>
		public void Update(PowerPointFileInfo newInfo)
		{
			if (newInfo == null)
			{
				return;
			}
			// Matching the old entry by path makes each path appear at most once, so the new entry
			// replaces it.
			PowerPointFileInfo ppi = FileInfoByPath(newInfo.Path);
			//having two in the list could cause us to get the wrong one later.
			if (ppi != null)
			{
				_files.Remove(ppi);
			}
			// Appended at the end, so a replaced entry moves from its old position to the end of
			// the list.
			_files.Add(newInfo);
		}
	}
}
