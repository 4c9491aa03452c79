using ContentManager.DataModel;
using ContentManager.Util;
using ZALVATRO.ContentManagerShared.ContentStore;
using System;
using System.Linq;
using System.Text;
using System.Net;
using System.IO;
using System.Xml;

namespace ZALVATRO.ContentManagerShared.Upload
{
	/// <summary>
	/// Provides flexible uploading to a Content Store server.
	/// </summary>
	public class ContentStoreUploader : FileUploader
	{
		private CoarseTimer _timer;
		private int _progress;
		private string _contentStoreServer;
		private int _contentStorePort = 80;
		private readonly string _name;
		private readonly string _description;
		private readonly string _userName;
		private readonly string _password;

		/// <summary>
		/// Initializes a new instance of ContentStoreUploader using specified parameters.
		/// </summary>
		/// <param name="id">The ID number which uniquely identifies the file being uploaded.</param>
		/// <param name="uploadedFile">The file to upload to the content store server.</param>
		/// <param name="csServer">The Content Store server to upload to.</param>
		public ContentStoreUploader(string id, IUploadFile uploadedFile, string csServer,
			int csPort, string csUserName, string csPassword, string name, string description) :
			base(id, uploadedFile)
		{
			_contentStoreServer = csServer;
			_contentStorePort = csPort;
			_name = name;
			_description = description;
			_userName = csUserName;
			_password = csPassword;
		}

		public ContentStoreUploader(string filePath, string csServer, int csPort,
			string csUserName, string csPassword, string name, string description) : this(
			Guid.NewGuid().ToString(), new LocalFile(filePath), csServer, csPort, csUserName,
			csPassword, name, description)
		{
		}

		/// <summary>
		/// The content store server that the image file should be uploaded to.
		/// </summary>
		public string ContentStoreServer
		{
			get { return _contentStoreServer; }
			set { _contentStoreServer = value; }
		}

		public int ContentStorePort
		{
			get { return _contentStorePort; }
			set { _contentStorePort = value; }
		}

		protected override void Dispose(bool disposing)
		{
			DisposeTimer();
		}

		protected override void Start(object arg)
		{
			try
			{
				ContentStoreUpload();
			}
			catch (Exception e)
			{
				lock (_lock)
				{
					State = UploadState.Error;
					Logging.Logger.Error("Error while connecting to Content Store server.", e);
					ErrorMessage = e.Message;
					ProgressCounter = 0;
				}
				OnError(e);
			}
		}

		/// <summary>
		/// Seconds; multiplied by 1000 below, this gives a 3,600,000 ms (one hour) request timeout.
		/// </summary>
		private int Timeout { get { return 3600; } }

		private void ContentStoreUpload()
		{
			try
			{
				// build up the request
				var request = (HttpWebRequest)WebRequest.Create(
					"http://" + ContentStoreServer + ":" + ContentStorePort + "/TestUpload.ashx");
				request.Method = "POST";
				request.ContentType = "multipart/form-data; boundary=" + PostData.Boundary;
				Encoding enc = Encoding.UTF8;
				request.Timeout = Timeout * 1000;

				var postData = new PostData();
				postData.Params.Add(new TextPostDataParam("name", _name));
				postData.Params.Add(new TextPostDataParam("description", _description));
				// User name, password and the current local time string are each sent as separate
				// fields after ContentStoreUtil.Encrypt.
				postData.Params.Add(new TextPostDataParam("ID", ContentStoreUtil.Encrypt(_userName)));
				postData.Params.Add(new TextPostDataParam("KEY",
					ContentStoreUtil.Encrypt(DateTime.Now.ToString())));
				postData.Params.Add(new TextPostDataParam("VAL", ContentStoreUtil.Encrypt(_password)));
				// Content-Length is worked out before writing. Each parameter, including the file
				// parameter added later (hence Count + 1), is preceded by one Delimiter, and one
				// EndBoundary closes the body. With five text fields: 6 × 40 + 42 = 282 bytes.
				long length = (postData.Params.Count + 1) * enc.GetByteCount(PostData.Delimiter) +
					enc.GetByteCount(PostData.EndBoundary);
				// Only the text fields are in the list yet; the file part is measured separately
				// below.
				foreach (PostDataParam param in postData.Params)
				{
					var textParam = param as TextPostDataParam;
					if (textParam != null)
					{
						length += enc.GetByteCount(textParam.GetText());
					}
				}
				var fsp = new FileStreamPostDataParam("file", _files[0].FileName, _files[0].InputStream);

				// A negative ContentLength means the size is unknown. The file is then buffered
				// through GetBytes just to measure it, which rewinds the stream for the real
				// write.
				if (_files[0].ContentLength < 0)
				{
					length += fsp.GetBytes(enc).Length;
				}
				else
				{
					// Known size: header bytes, then the raw content, then the trailing CRLF,
					// matching what FileStreamPostDataParam.ToStream writes.
					length += enc.GetByteCount(fsp.Header) + _files[0].ContentLength +
						enc.GetByteCount("\r\n");
				}
				postData.Params.Add(fsp);
				// Must equal the bytes written exactly; HttpWebRequest rejects a body that is
				// longer or shorter than the declared length.
				request.ContentLength = length;

				lock (_lock)
				{
					State = UploadState.Uploading;
				}

				// five updates per second
				_timer = new CoarseTimer(TimeSpan.FromMilliseconds(200));
				_timer.Elapsed += Timer_Elapsed;
				_timer.Start();

				Stream outStream = request.GetRequestStream();
				postData.ToStream(enc, outStream);
				outStream.Close();

				using (Stream inStream = request.GetResponse().GetResponseStream())
				{
					// DTDs are refused and no resolver is set, so the response cannot make the
					// reader fetch external entities.
					var settings = new XmlReaderSettings
					{
						DtdProcessing = DtdProcessing.Prohibit,
						XmlResolver = null
					};
					XmlReader xmlReader = XmlReader.Create(inStream, settings);

					var doc = new XmlDocument();
					doc.Load(xmlReader);

					// An html root means the server sent a web page instead of the XML reply.
					if (doc.DocumentElement.Name == "html")
					{
						throw new Exception("Content Store returned invalid data.");
					}

					// A missing success attribute reads as an empty string, which XmlConvert
					// rejects with a FormatException that lands in the catch below.
					if (XmlConvert.ToBoolean(doc.DocumentElement.GetAttribute("success")))
					{
						XmlNodeList tmpList = doc.DocumentElement.GetElementsByTagName("url");
						if (tmpList.Count > 0 && tmpList[0].FirstChild != null)
						{
							string contentItemUrl = tmpList[0].FirstChild.Value;
							lock (_lock)
							{
								Location = new DynamicUrl(contentItemUrl)
								{
									DeploymentBehavior = DeploymentBehavior.AlwaysInclude
								};

								if (Location.Path.StartsWith("~"))
								{
									Location.Path = "http://" + _contentStoreServer + (_contentStorePort == 80 ? "" : ":" + _contentStorePort) + Location.Path.Substring(1);
								}
								// The Falcon Server needs to know if the file is supposed to be a video. The only
								// hook we have is the mime type, which the Content Store will send upon request.
								Location.Query["ZALVATROIncludeMimetype"] = new DynamicUrlLiteral("true");

								ProgressCounter = 100;
								State = UploadState.Complete;
							}
							OnComplete();
						}
						else
						{
							throw new Exception("Unexpected response from Content Store. URL is missing.");
						}
					}
					else
					{
						string errorMessage = "An unknown error occurred while uploading to Content Store.";
						XmlNodeList tmpList = doc.DocumentElement.GetElementsByTagName("error");
						if (tmpList.Count > 0 && tmpList[0].FirstChild != null)
						{
							errorMessage = tmpList[0].FirstChild.Value;
						}
						Logging.Logger.Error("An error occurred while uploading to Content Store: \"" + errorMessage + "\".");
						lock (_lock)
						{
							ErrorMessage = errorMessage;
							State = UploadState.Error;
							ProgressCounter = 0;
						}
						OnError(new Exception(errorMessage));
					}
				}
			}
			catch (Exception e)
			{
				lock (_lock)
				{
					Logging.Logger.Error("Error while uploading file to Content Store.", e);
					ErrorMessage = e.Message;
					State = UploadState.Error;
				}
				OnError(e);
			}

			// Reached after success and after caught errors alike, so the progress timer stops
			// either way.
			DisposeTimer();
		}

		private void Timer_Elapsed(object sender, CoarseTimerElapsedEventArgs e)
		{
			OnProgress(ProgressCounter);
		}

		/// <summary>
		/// A value from 0 to 100 describing the progress of the upload in percent.
		/// If the upload is not yet complete, this value will never exceed 50 since
		/// there is still the actual file transfer to complete. It creates a halting
		/// progress bar which is easier on the user rather than have it continue from
		/// 50-100. If the upload is complete, then this value will represent that it
		/// is complete.
		/// </summary>
		public override int ProgressCounter
		{
			get
			{
				lock (_lock)
				{
					// Below 50, the base value is halved: a base of 80 reads as 40. Once the
					// setter stores 50 or more, such as 100 on completion, that value is returned
					// directly.
					return (_progress >= 50) ? _progress : (base.ProgressCounter / 2);
				}
			}
			protected set
			{
				lock (_lock)
				{
					_progress = value;
					base.ProgressCounter = value;
				}
			}
		}

		/// <summary>
		/// The timer is taken and cleared under the lock, so Dispose and the end of an upload
		/// racing here dispose it only once. Disposal itself happens outside the lock.
		/// </summary>
		private void DisposeTimer()
		{
			CoarseTimer timerToDispose = null;
			lock (_lock)
			{
				timerToDispose = _timer;
				_timer = null;
			}
			if (timerToDispose != null)
			{
				timerToDispose.Elapsed -= Timer_Elapsed;
				timerToDispose.Dispose();
			}
		}
	}
}
