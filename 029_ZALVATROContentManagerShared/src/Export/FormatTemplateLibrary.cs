using ZalvaTro.Download;
using ZalvaTro.Download.Context;
using ZalvaTro.Download.Deployment;
using ZalvaTro.WebServicesClient;
using ContentManager.DataModel;
using ContentManager.Services;
using ContentManager.Util;

using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Security;

namespace ZALVATRO.ContentManagerShared.Export
{
	/// <summary>
	/// Collection of format templates.
	/// Library is saved as a zip format and include definitions of the templates
	/// as well as supporting content such as external assets (e.g. images).
	/// </summary>
	public class FormatTemplateLibrary : IDisposable
	{
		protected static readonly string ManifestName = "Manifest.xml";
		public static readonly string DefaultExtension = ".ftl";

		private string _path;
		private ZipArchive _zipFile;
		private List<FormatTemplate> _formatTemplates;
		private Stream _stream;
		private bool _isDisposed;
		private readonly object _lock = new();

		//
		// Constructors
		//

		public FormatTemplateLibrary(string path)
		{
			_path = path;
		}

		public FormatTemplateLibrary(Stream stream)
		{
			// ZipArchive needs a seekable stream. A non-seekable stream is read to its end into
			// memory; a seekable stream is used in place and is not disposed here.
			if (stream.CanSeek)
			{
				_stream = stream;
			}
			else
			{
				// Need to copy the stream as zip cannot handle non-seekable streams.
				var ms = new MemoryStream();
				stream.CopyTo(ms);
				_stream = ms;
			}
		}

		~FormatTemplateLibrary()
		{
			Dispose();
		}

		//
		// Properties
		//

		public virtual string Path
		{
			get { return _path; }
		}

		private ZipArchive Zip
		{
			get
			{
				if (_zipFile == null)
				{
					// With no path, the zip is read from the stream given to the constructor; the
					// archive opens lazily on first use and is then cached.
					ZipArchive archive = string.IsNullOrEmpty(Path) ? new ZipArchive(_stream) : System.IO.Compression.ZipFile.OpenRead(Path);

                    // The archive is validated before it is cached, so a rejected archive is never
                    // stored and each access checks it again.
                    if (!ZipUtil.IsZipArchiveValid(archive))
					{
						throw new SecurityException("Zip archive for template library is determined to pose a security threat.");
					}

					_zipFile = archive;
				}
				return _zipFile;
			}
		}

		protected virtual ZipArchiveEntry ManifestEntry
		{
			get
			{
				ZipArchiveEntry entry = Zip.GetEntry(ManifestName);
				if (entry == null)
				{
					throw new ApplicationException("Invalid template library: "+ Path);
				}
				return entry;
			}
		}

		public virtual ICollection<FormatTemplate> FormatTemplates
		{
			get
			{
				if (_formatTemplates == null)
				{
					// Deserialize the list from stream
					_formatTemplates = new List<FormatTemplate>();
					using (Stream stream = ManifestEntry.Open())
					{
						var serializer = new XmlSerializer<List<FormatTemplate>>();
						_formatTemplates = serializer.FromStream(stream);
					}
				}

				// The manifest is deserialized once; later calls return the cached list as a
				// read-only view.
				return _formatTemplates.AsReadOnly();
			}
		}

		//
		// Methods
		//

		public virtual Tuple<FormatTemplate, IList<string>> ExtractFormatTemplate(FormatTemplate template, string outputDirectory, IDataProviderHelper dataHelper)
		{
			// Check whether the template exists in the library
			if (!FormatTemplates.Contains(template))
			{
				// Contains compares with the templates read from the manifest, so the argument
				// must be one of those instances or compare equal to one.
				throw new ArgumentException("Template '" + template + "' is not in library.");
			}
			// A null outputDirectory is allowed and means no supporting files are extracted.
			if (outputDirectory != null && !Directory.Exists(outputDirectory))
			{
				throw new ArgumentException("Invalid output directory: " + outputDirectory);
			}

			ZipArchive archive = Zip;
			List<string> extractedFiles = null;
			if (outputDirectory != null)
			{
				// Create files from the supporting content
				extractedFiles = ContentLibrary.ExtractSupportingFiles(archive, template, outputDirectory, dataHelper);

				// Include the supporting content in the template after 
				// any error checking since any extraction will fail.
				IPlayerContext globalContext = new BasicContext(Machine.CreatePreviewMachine(dataHelper), dataHelper);
				PathIterator pathIterator = new PathIterator();

				pathIterator.IteratePathsContent(globalContext, template, delegate(DynamicUrl location, IPlayerContext iterContext, ref string specifiedPath, string actualPath, object container, ILevel source, bool processDirectories)
				{
					// Entries were stored under bare file names, so each non-empty path is pointed
					// at that name in the output directory; an empty path stays empty.
					specifiedPath = string.IsNullOrEmpty(specifiedPath) ? string.Empty : System.IO.Path.Combine(outputDirectory, System.IO.Path.GetFileName(specifiedPath));
				});

				foreach (FormatTemplateRegion formatTemplateRegion in template.FormatTemplateRegions)
				{
					List<string> files = ContentLibrary.ExtractSupportingFiles(archive, formatTemplateRegion, outputDirectory, dataHelper);

					pathIterator.IteratePathsContent(globalContext, formatTemplateRegion, delegate(DynamicUrl location, IPlayerContext iterContext, ref string specifiedPath, string actualPath, object container, ILevel source, bool processDirectories)
					{
						specifiedPath = string.IsNullOrEmpty(specifiedPath) ? string.Empty : System.IO.Path.Combine(outputDirectory, System.IO.Path.GetFileName(specifiedPath));
					});

					// extractedFiles is non-null here, since this loop only runs when
					// outputDirectory is given.
					extractedFiles.AddRange(files);
				}
			}

			// Parent must be a library (repository)
			if (dataHelper.FindTemplate(template.UniqueId) != null)
			{
				template = BaseLevel.CopyLevel<FormatTemplate>(template);
			}
			if (template.Parent is FormatTemplateCategory)
			{
				((FormatTemplateCategory)template.Parent).AddTemplate(template);
			}
			else
			{
				dataHelper.AddTemplate(template);
			}

			// The file list is null when outputDirectory is null; in that case only the template
			// is added and no files are written.
			return new Tuple<FormatTemplate, IList<string>>(template, extractedFiles);
		}

		public void Dispose()
		{
			ZipArchive za;

			// Copy so things work when dispose is called by the Finalize method.
			lock (_lock)
			{
				if (_isDisposed)
				{
					return;                    // The object has already been disposed.
				}

				_isDisposed = true;
				za = _zipFile;                // Copy the handle to dispose outside of lock
				_zipFile = null;               // and remove it while in the lock
			}

			if (za != null)
			{
				za.Dispose();
			}

			// Also reached when Dispose runs from the finalizer, where the call has no further
			// effect.
			GC.SuppressFinalize(this);
		}

		protected static string WriteFile(ZipArchive archive, string fileName, byte[] buffer, ICollection<string> entryNames)
		{
			if (string.IsNullOrEmpty(fileName))
			{
				return null;
			}
			// Only a file the lookup resolves is added to the archive; if it resolves nothing, the
			// file is skipped silently and no entry name is returned.
			fileName = DynamicUrlUtil.FindFileOrDirectory(fileName, null, true, false);
			if (string.IsNullOrEmpty(fileName))
			{
				return null;
			}

			// Entries sit at the archive root and are extracted into one folder, so a file whose
			// name another file already took (ignoring case) gets a numbered name of its own.
			string entryName = System.IO.Path.GetFileName(fileName);
			for (int i = 1; entryNames.Any(n => string.Equals(n, entryName, StringComparison.OrdinalIgnoreCase)); i++)
			{
				entryName = System.IO.Path.GetFileNameWithoutExtension(fileName) + "_" + i + System.IO.Path.GetExtension(fileName);
			}

			// Compress source to target
			archive.CreateEntryFromFile(fileName, entryName);
			return entryName;
		}

		public static IDictionary<Content, IEnumerable<string>> CheckSupportingFiles(ICollection<FormatTemplate> templates, IDataLookupHelper dataHelper)
		{
			List<string> checkedFiles = new List<string>();
			IDictionary<Content, IEnumerable<string>> cntFilesMissing = new Dictionary<Content, IEnumerable<string>>();
			IPlayerContext globalContext = new BasicContext(Machine.CreatePreviewMachine(dataHelper), dataHelper);
			PathIterator pathIterator = new PathIterator();

			foreach (FormatTemplate template in templates)
			{
				List < string> missingFiles = new List<string>();

				pathIterator.IteratePathsContent(globalContext, template, delegate(DynamicUrl location, IPlayerContext iterContext, ref string specifiedPath, string actualPath, object container, ILevel source, bool processDirectories)
				{
					if (!string.IsNullOrEmpty(specifiedPath))
					{
						string fileName = actualPath;

						if (string.IsNullOrEmpty(fileName))
						{
							fileName = specifiedPath;
							missingFiles.Add(fileName);
						}
						else
						{
							if (!(checkedFiles.Contains(fileName)))
							{
								if (!(new FileInfo(fileName).Exists))
								{
									missingFiles.Add(fileName);
								}
							}
						}

						// Files found missing are recorded too, so later templates never report
						// the same file a second time; a path with no resolved file is added under
						// its specified path, which the check above does not skip.
						checkedFiles.Add(fileName);
					}
				});

				if (missingFiles.Count > 0)
				{
					// Only templates with at least one missing file get an entry, so an empty
					// dictionary means nothing is missing.
					cntFilesMissing[template] = missingFiles;
				}
			}

			return cntFilesMissing;
		}

		protected static void WriteSupportingFiles(ZipArchive archive, ICollection<FormatTemplate> templates, IDataLookupHelper dataHelper)
		{
			Dictionary<string, string> filesWritten = new Dictionary<string, string>();
			byte[] buffer = new byte[65 * 1024];
			BasicContext globalContext = new BasicContext(Machine.CreatePreviewMachine(dataHelper), dataHelper);
			PathIterator pathIterator = new PathIterator();

			foreach (var template in templates)
			{
				pathIterator.IteratePathsContent(globalContext, template, delegate(DynamicUrl location, IPlayerContext iterContext, ref string specifiedPath, string actualPath, object container, ILevel source, bool processDirectories)
				{
					if (!string.IsNullOrEmpty(specifiedPath))
					{
						string fileName = actualPath;

						if (!string.IsNullOrEmpty(fileName))
						{
							// If supporting content has already been written, skip it.
							string entryName;
							if (!(filesWritten.TryGetValue(fileName, out entryName)))
							{
								entryName = WriteFile(archive, fileName, buffer, filesWritten.Values);
								filesWritten.Add(fileName, entryName);
							}
							// Must run after the file is written: the callback takes the full
							// specified path, and here it is cut to the entry name WriteFile gave
							// the file inside the archive (the bare file name if nothing was written).
							specifiedPath = entryName ?? System.IO.Path.GetFileName(specifiedPath);
						}
					}
				});
			}
		}

		protected static void WriteManifest(ZipArchive archive, ICollection<FormatTemplate> templates)	
		{
			// No direct way to get a stream from the manifest with ZipFileExtensions.
			List<FormatTemplate> templatesAsList = new List<FormatTemplate>(templates);
			// The manifest has no source file, so it is created as a new entry and serialized
			// straight into that entry's stream.
			ZipArchiveEntry entry = archive.CreateEntry(ManifestName);
			using (Stream entryStream = entry.Open())
			{
				new XmlSerializer<List<FormatTemplate>>().ToStream(templatesAsList, entryStream);
			}
		}

		public static void Save(string fileName, ICollection<FormatTemplate> templates, IDataLookupHelper dataHelper)
		{
			using (ZipArchive archive = new ZipArchive(File.Create(fileName), ZipArchiveMode.Create))
			{
				// Supporting files go first because their callback rewrites each specified path to
				// a bare file name; the manifest written next then stores those shortened paths.
				WriteSupportingFiles(archive, templates, dataHelper);
				WriteManifest(archive, templates);
			}
		}

		public static string FileDialogFilter
		{
			get
			{
				return string.Format("Template Libraries (*{0})|*{0}|All Files (*.*)|*.*", DefaultExtension);
			}
		}
	}
}
