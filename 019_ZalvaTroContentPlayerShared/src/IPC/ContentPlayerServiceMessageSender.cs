using System;
using System.Linq;
using System.ServiceProcess;
using ContentManager.Util;


namespace ZalvaTro.ContentPlayerShared.IPC
{
	/// <summary>
	/// A copy of ContentPlayerMessageSender tailored for the content player service. Useful for
	/// sending requests from the player program to its service.
	/// </summary>
	public class ContentPlayerServiceMessageSender : IDisposable
	{
		/// <summary>
		/// Constructor.
		/// </summary>
		public ContentPlayerServiceMessageSender()
		{
			// The sender always uses the fixed service pipe name, unlike
			// ContentPlayerMessageSender, which takes its pipe name from the caller.
			InitializeMessageSender();
		}


		/// <summary>
		/// The service name of this content player's service.
		/// </summary>
		public static readonly string ServiceName = "ContentPlayerService";


		/// <summary>
		/// Checks the status and ability of the content player service.
		/// </summary>
		/// <param name="status">Receives the status of the service: Running, Stopped, etc.</param>
		/// <param name="exists">Indicates if the service is installed on the machine.</param>
		/// <param name="canControl">If true, the process has permission to query the service's Status property
		/// and call Start() on it.</param>
		public void GetServiceStatus( out ServiceControllerStatus status, out bool exists, out bool canControl )
		{
			// The outer catch is for a failure before or while constructing the controller, and
			// reports the service as not installed. A failure to read the status is handled by the
			// inner catch instead, which still counts the service as existing.
			try
			{
				// ServiceController is created lazily, so a missing service usually surfaces on
				// the Status read below. Installation is therefore checked against the list of
				// installed services instead.
				exists = ServiceController.GetServices().Any( s => string.Equals( s.ServiceName, ServiceName, StringComparison.OrdinalIgnoreCase ) );
				ServiceController sc = new ServiceController( ServiceName );
				try
				{
					// this line throws if the service can't be queried.
					status = sc.Status;

					canControl = true;
				}
				catch ( Exception )
				{
					// the status could not be read.

					// set results to the default values
					status = ServiceControllerStatus.Stopped;
					// Stopped is only a placeholder here; callers should check canControl before
					// trusting status.
					canControl = false;
				}
				finally
				{
					// The controller is disposed on both the success path and the failure path.
					sc.Dispose();
				}
			}
			catch ( Exception )
			{
				// results from constructor call.
				status = ServiceControllerStatus.Stopped;
				exists = false;
				canControl = false;
			}
		}


		/// <summary>
		/// Starts the service.
		/// </summary>
		/// <remarks>
		/// This op is async, meaning that the service doesn't start "immediately." If you would like to check when the service is running, call WaitForServiceStatus().
		/// </remarks>
		public void StartService()
		{
			using ( ServiceController service = new ServiceController( ServiceName ) )
			{
				// Start throws if the service is missing, already running or not permitted;
				// nothing here catches it, so the caller must.
				service.Start();
			}
		}


		/// <summary>
		/// Stops the service.
		/// </summary>
		/// <remarks>
		/// This op is async, meaning that the service doesn't stop "immediately." If you would like to check when the service is stopped, call WaitForServiceStatus().
		/// </remarks>
		public void StopService()
		{
			using ( ServiceController service = new ServiceController( ServiceName ) )
			{
				// Stop throws under the same conditions as Start, and the exception goes straight
				// to the caller.
				service.Stop();
			}
		}

		/// <summary>
		/// Waits (for up to the timeout) for the service to finish transitioning between service states
		/// (Running, Stopped, etc.).
		/// </summary>
		/// <param name="isRunning">If false, waits for service to stop. If true, waits for service to start.</param>
		/// <param name="timeout">Timeout to wait for service changing states.</param>
		public void WaitForServiceStatus( bool isRunning, TimeSpan timeout )
		{
			using ( ServiceController service = new ServiceController( ServiceName ) )
			{
				ServiceControllerStatus status = isRunning ? ServiceControllerStatus.Running : ServiceControllerStatus.Stopped;
				// WaitForStatus throws System.ServiceProcess.TimeoutException when the timeout
				// passes before the target state is reached; it does not return a flag.
				service.WaitForStatus( status, timeout );
			}
		}



		private void InitializeMessageSender()
		{
			// called when the message sender is created.


			if ( _messageSender == null )
			{
				// create the message sender connected to its pipe name, and hook up event handlers to receive responses
				// from it.


				_messageSender = new MessageSender<ServiceRequest, ServiceResponse, ServiceResponseFailure>( PipeNames.ContentPlayerServiceServerPipeName );
				// Unlike the player sender, pipe-not-found errors are logged here, limited by
				// MessageSender to one message every ten minutes.
				_messageSender.LogPipeNotFoundErrors = true;
				_messageSender.AsyncResponse += MessageSender_AsyncResponse;
				_messageSender.AsyncRequestFailure += MessageSender_AsyncRequestFailure;
				_messageSender.AsyncResponseFailure += MessageSender_AsyncResponseFailure;
				_messageSender.AsyncUnexpectedResponse += MessageSender_AsyncUnexpectedResponse;
			}
		}


		private void MessageSender_AsyncUnexpectedResponse( object sender, MessageSender<ServiceRequest, ServiceResponse, ServiceResponseFailure>.ResponseEventArgs e )
		{
			InvokeFailureCallback( e );
		}


		private void MessageSender_AsyncRequestFailure( object sender, MessageSender<ServiceRequest, ServiceResponse, ServiceResponseFailure>.FailureEventArgs e )
		{
			InvokeFailureCallback( e );
		}


		private void MessageSender_AsyncResponseFailure( object sender, MessageSender<ServiceRequest, ServiceResponse, ServiceResponseFailure>.FailureEventArgs e )
		{
			InvokeFailureCallback( e );
		}


		private void MessageSender_AsyncResponse( object sender, MessageSender<ServiceRequest, ServiceResponse, ServiceResponseFailure>.ResponseEventArgs e )
		{
			// Only this wrapper turns success events into callbacks; ContentPlayerMessageSender
			// ignores them.
			InvokeSuccessCallback( e );
		}


		private void InvokeFailureCallback( MessageSender<ServiceRequest, ServiceResponse, ServiceResponseFailure>.BaseEventArgs e )
		{
			// User data that is not a RequestPacket, such as the null passed by the callback-less
			// overloads, means no callback runs.
			if ( e.UserData is RequestPacket p )
			{
				if ( p.FailureCallback != null )
				{
					// Failure callbacks get the original request; success callbacks get the
					// server's response.
					p.FailureCallback( this, e.Request );
				}
			}
		}


		private void InvokeSuccessCallback( MessageSender<ServiceRequest, ServiceResponse, ServiceResponseFailure>.ResponseEventArgs e )
		{
			if ( e.UserData is RequestPacket p )
			{
				if ( p.SuccessCallback != null )
				{
					p.SuccessCallback( this, e.Response );
				}
			}
		}


		private void DisposeMessageSender()
		{
			// called when the message sender should be closed and freed.


			MessageSender<ServiceRequest, ServiceResponse, ServiceResponseFailure> temp = _messageSender;
			// The field is cleared before Dispose runs, so a second Dispose call does nothing.
			_messageSender = null;


			if ( temp != null )
			{
				temp.Dispose();
			}
		}



		/* MessageSender method wrappers */
		/*=================================*/

		/// <summary>
		/// Converts the given request object to the transportable, serialized bytes that will be sent to the server.
		/// </summary>
		public byte[] RequestToBytes( ServiceRequest request )
		{
			// called when the caller wants to reuse a serialized request rather than serialize a fresh one.
			return PipeUtil.RequestToBytes( request, _serviceRequestSerializer );
		}


		/// <summary>
		/// Serializes the given request object, sends it to the pipe server, and waits for a response.
		/// </summary>
		/// <typeparam name="T">Type of successful response to expect.</typeparam>
		/// <param name="request">The request to send to the server.</param>
		/// <returns>True on success, false on failure. Failures are logged.</returns>
		public bool Request<T>( ServiceRequest request ) where T : ServiceResponse, new()
		{
			return _messageSender.Request<T>( request );
		}


		/// <summary>
		/// Sends the given serialized request to the pipe server and waits for a response.
		/// </summary>
		/// <typeparam name="T">Type of successful response to expect.</typeparam>
		/// <param name="requestBytes">The request bytes to send to the server, from RequestToBytes().</param>
		/// <returns>True on success, false on failure. Failures are logged.</returns>
		public bool RequestWithBytes<T>( ServiceRequest request, byte[] requestBytes ) where T : ServiceResponse, new()
		{
			return _messageSender.RequestWithBytes<T>( request, requestBytes );
		}


		/// <summary>
		/// Serializes the given request object, sends it to the pipe server, and waits for a response.
		/// </summary>
		/// <typeparam name="T">Type of successful response to expect.</typeparam>
		/// <param name="request">The request to send to the server.</param>
		/// <param name="response">Receives the successful server response, if any.</param>
		/// <returns>True on success, false on failure. Failures are logged.</returns>
		public bool Request<T>( ServiceRequest request, out T response ) where T : ServiceResponse, new()
		{
			return _messageSender.Request<T>( request, out response );
		}


		/// <summary>
		/// Sends the given serialized request to the pipe server and waits for a response.
		/// </summary>
		/// <typeparam name="T">Type of successful response to expect.</typeparam>
		/// <param name="requestBytes">The request bytes to send to the server, from RequestToBytes().</param>
		/// <param name="response">Receives the successful server response, if any.</param>
		/// <returns>True on success, false on failure. Failures are logged.</returns>
		public bool RequestWithBytes<T>( ServiceRequest request, byte[] requestBytes, out T response ) where T : ServiceResponse, new()
		{
			return _messageSender.RequestWithBytes<T>( request, requestBytes, out response );
		}


		/// <summary>
		/// Serializes the given request object, sends it to the pipe server, and returns without waiting for a
		/// response. When the server responds, the AsyncResponse event will be raised. If there was a bad response,
		/// the AsyncResponseFailure event will raise.
		/// </summary>
		/// <typeparam name="T">Type of successful response to expect.</typeparam>
		/// <param name="request">The request to send to the server.</param>
		public void RequestAsync<T>( ServiceRequest request ) where T : ServiceResponse, new()
		{
			// Passing null user data means neither callback can fire for this request; the result
			// is visible only in the log.
			_messageSender.RequestAsync<T>( request, null );
		}


		/// <summary>
		/// Sends the given serialized request to the pipe server and returns without waiting for a response.
		/// When the server responds, the AsyncResponse event will be raised. If there was a bad response,
		/// the AsyncResponseFailure event will raise.
		/// </summary>
		/// <typeparam name="T">Type of successful response to expect.</typeparam>
		/// <param name="requestBytes">The request bytes to send to the server, from RequestToBytes().</param>
		public void RequestWithBytesAsync<T>( ServiceRequest request, byte[] requestBytes ) where T : ServiceResponse, new()
		{
			_messageSender.RequestWithBytesAsync<T>( request, requestBytes, null );
		}


		/// <summary>
		/// Serializes the given request object, sends it to the pipe server, and returns without waiting for a
		/// response. When the server responds, the AsyncResponse event will be raised. If there was a bad response,
		/// the AsyncResponseFailure event will raise.
		/// </summary>
		/// <typeparam name="T">Type of successful response to expect. Can be ServiceResponse so as to expect any
		/// valid response.</typeparam>
		/// <param name="request">The request to send to the server.</param>
		/// <param name="successCallback">A method to invoke if the network request succeeds. The callback parameter
		/// is the success response from the server.</param>
		/// <param name="failureCallback">A method to invoke if the network request fails. The callback parameter is
		/// the request that failed.</param>
		public void RequestAsync<T>( ServiceRequest request,
										RequestCallback<ServiceResponse> successCallback,
										RequestCallback<ServiceRequest> failureCallback )
			where T : ServiceResponse, new()
		{
			var requestPacket = new RequestPacket();
			requestPacket.SuccessCallback = successCallback;
			requestPacket.FailureCallback = failureCallback;
			_messageSender.RequestAsync<T>( request, requestPacket );
		}


		/// <summary>
		/// Sends the given serialized request to the pipe server and returns without waiting for a response.
		/// When the server responds, the AsyncResponse event will be raised. If there was a bad response,
		/// the AsyncResponseFailure event will raise.
		/// </summary>
		/// <typeparam name="T">Type of successful response to expect. Can be ServiceResponse so as to expect any
		/// valid response.</typeparam>
		/// <param name="requestBytes">The request bytes to send to the server, from RequestToBytes().</param>
		/// <param name="successCallback">A method to invoke if the network request succeeds. The callback parameter
		/// is the success response from the server.</param>
		/// <param name="failureCallback">A method to invoke if the network request fails. The callback parameter is
		/// the request that failed.</param>
		public void RequestWithBytesAsync<T>( ServiceRequest request,
												byte[] requestBytes,
												RequestCallback<ServiceResponse> successCallback,
												RequestCallback<ServiceRequest> failureCallback )
			where T : ServiceResponse, new()
		{
			var requestPacket = new RequestPacket();
			requestPacket.SuccessCallback = successCallback;
			requestPacket.FailureCallback = failureCallback;
			_messageSender.RequestWithBytesAsync<T>( request, requestBytes, requestPacket );
		}



		/* Dispose pattern */
		/*===================*/
		/*
		 * These Dispose() methods allow this object to release its managed sub-objects when the object is no longer
		 * needed. Good practice to put objects like this in a device, command, form, etc.'s own Dispose() method.
		 */
		~ContentPlayerServiceMessageSender()
		{
			// This runs only during finalization, with disposing false, so the message sender is
			// left to its own finalizer.
			Dispose( false );
		}


		// IDisposable.Dispose()
		public void Dispose()
		{
			Dispose( true );

			// the finalizer no longer needs to run
			GC.SuppressFinalize( this );
		}


		// Releases the message sender when called from Dispose().
		protected virtual void Dispose( bool disposing )
		{
			// Managed objects are only touched on an explicit Dispose; during finalization they
			// may already have been collected.
			if ( disposing )
			{
				// free the message sender
				DisposeMessageSender();
			}
		}



		// private fields
		/*================*/
		// a private class to send back to the low-level sender on a success/failure event so this high-level wrapper can translate
		// that response into callbacks.
		private class RequestPacket
		{
			/// <summary>
			/// Either field may be null; InvokeSuccessCallback and InvokeFailureCallback check for
			/// that before calling.
			/// </summary>
			internal RequestCallback<ServiceResponse> SuccessCallback;
			internal RequestCallback<ServiceRequest> FailureCallback;
		}


		public delegate void RequestCallback<T>( ContentPlayerServiceMessageSender sender, T e );

		private MessageSender<ServiceRequest, ServiceResponse, ServiceResponseFailure> _messageSender = null;
		private XmlSerializer<ServiceRequest> _serviceRequestSerializer = new XmlSerializer<ServiceRequest>();
	}
}
