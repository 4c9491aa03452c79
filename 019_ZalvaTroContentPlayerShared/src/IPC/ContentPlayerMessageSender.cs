using System;
using System.Linq;


using ContentManager.Util;


namespace ZalvaTro.ContentPlayerShared.IPC
{
	/// <summary>
	/// Contraption for the player to send requests to the server. Handles creating the underlying
	/// serialization (XML) and communication (name pipes) mechanisms.
	///
	/// Request*() methods are synchronous. They block the current thread until or if a server response is
	/// received. Request*Async() methods return without waiting.
	/// </summary>
	public class ContentPlayerMessageSender : IDisposable
	{

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="pipeName">The pipe name the sender connects to.</param>
		public ContentPlayerMessageSender( string pipeName )
		{
			// Only one message sender is ever created, and it stays bound to this pipe name for
			// the life of the object.
			InitializeIpcMessageSender( pipeName );
		}


		private MessageSender<PlayerRequest, PlayerResponse, PlayerResponseFailure> _ipcMessageSender;


		/// <summary>
		/// The pipe name the underlying message sender is connected with.
		/// </summary>
		public string ClientPipeName
		{
			get
			{
				// note: since MessageSender doesn't allow you to change its pipe name on the fly, an instance of
				// this class stays connected to the pipe name it was created with.
				return _ipcMessageSender.PipeName;
			}
		}


		private void InitializeIpcMessageSender( string pipeName )
		{
			// called when the message sender is created.


			if ( _ipcMessageSender == null )
			{
				// create the message sender connected to its pipe name, and hook up event handlers to receive responses
				// from it.


				_ipcMessageSender = new MessageSender<PlayerRequest, PlayerResponse, PlayerResponseFailure>( pipeName );
				// Pipe-not-found errors are not logged for player pipes, so a sender aimed at an
				// absent server stays quiet instead of logging on each request.
				_ipcMessageSender.LogPipeNotFoundErrors = false;
				// Successful async responses are received but ignored; only the failure paths
				// reach the caller, through the callback passed to RequestAsync.
				_ipcMessageSender.AsyncResponse += IpcMessageSender_AsyncResponse;
				_ipcMessageSender.AsyncRequestFailure += IpcMessageSender_AsyncRequestFailure;
				_ipcMessageSender.AsyncResponseFailure += IpcMessageSender_AsyncResponseFailure;
				_ipcMessageSender.AsyncUnexpectedResponse += IpcMessageSender_AsyncUnexpectedResponse;
			}
		}


		/// <summary>
		/// An unexpected response type is treated the same as a failure, so the caller's failure
		/// callback also runs when the server answers with the wrong response type.
		/// </summary>
		private void IpcMessageSender_AsyncUnexpectedResponse( object sender, MessageSender<PlayerRequest, PlayerResponse, PlayerResponseFailure>.ResponseEventArgs e )
		{
			CallFailureAlternative( e );
		}


		private void IpcMessageSender_AsyncRequestFailure( object sender, MessageSender<PlayerRequest, PlayerResponse, PlayerResponseFailure>.FailureEventArgs e )
		{
			CallFailureAlternative( e );
		}


		private void IpcMessageSender_AsyncResponseFailure( object sender, MessageSender<PlayerRequest, PlayerResponse, PlayerResponseFailure>.FailureEventArgs e )
		{
			CallFailureAlternative( e );
		}


		private void IpcMessageSender_AsyncResponse( object sender, MessageSender<PlayerRequest, PlayerResponse, PlayerResponseFailure>.ResponseEventArgs e )
		{
		}


		/// <summary>
		/// The callback travels as the sender's user data. Anything other than an
		/// Action&lt;PlayerRequest&gt;, including null from the callback-less overloads, is ignored
		/// silently.
		/// </summary>
		private void CallFailureAlternative( MessageSender<PlayerRequest, PlayerResponse, PlayerResponseFailure>.BaseEventArgs e )
		{
			// The callback receives the original request, not the failure response, so the caller
			// can retry or reroute that same request.
			if ( e.UserData is Action<PlayerRequest> failureAlternativeCallback )
			{
				failureAlternativeCallback.Invoke( e.Request );
			}
		}


		/// <summary>
		/// The field is cleared before Dispose runs, so a second call finds null and does nothing.
		/// Requests made after disposal find a null sender.
		/// </summary>
		private void DisposeIpcMessageSender()
		{
			// called when the message sender should be closed and freed.


			MessageSender<PlayerRequest, PlayerResponse, PlayerResponseFailure> temp = _ipcMessageSender;
			_ipcMessageSender = null;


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
		public static byte[] RequestToBytes( PlayerRequest request )
		{
			// called when the caller wants to reuse a serialized request rather than serialize a fresh one.
			return PipeUtil.RequestToBytes( request, _requestSerializer );
		}


		/// <summary>
		/// Serializes the given request object, sends it to the pipe server, and waits for a response.
		/// </summary>
		/// <typeparam name="T">Type of successful response to expect. Can be PlayerResponse so as to expect any
		/// valid response.</typeparam>
		/// <param name="request">The request to send to the server.</param>
		/// <returns>True on success, false on failure. Failures are logged.</returns>
		public bool Request<T>( PlayerRequest request ) where T : PlayerResponse, new()
		{
			// Synchronous overloads pass no user data, so failures here only show up in the return
			// value and the log, never in a callback.
			return _ipcMessageSender.Request<T>( request );
		}


		/// <summary>
		/// Sends the given serialized request to the pipe server and waits for a response.
		/// </summary>
		/// <typeparam name="T">Type of successful response to expect. Can be PlayerResponse so as to expect any
		/// valid response.</typeparam>
		/// <param name="requestBytes">The request bytes to send to the server, from RequestToBytes().</param>
		/// <returns>True on success, false on failure. Failures are logged.</returns>
		public bool RequestWithBytes<T>( PlayerRequest request, byte[] requestBytes ) where T : PlayerResponse, new()
		{
			return _ipcMessageSender.RequestWithBytes<T>( request, requestBytes );
		}


		/// <summary>
		/// Serializes the given request object, sends it to the pipe server, and waits for a response.
		/// </summary>
		/// <typeparam name="T">Type of successful response to expect. Can be PlayerResponse so as to expect any
		/// valid response.</typeparam>
		/// <param name="request">The request to send to the server.</param>
		/// <param name="response">Receives the successful server response, if any.</param>
		/// <returns>True on success, false on failure. Failures are logged.</returns>
		public bool Request<T>( PlayerRequest request, out T response ) where T : PlayerResponse, new()
		{
			return _ipcMessageSender.Request<T>( request, out response );
		}


		/// <summary>
		/// Sends the given serialized request to the pipe server and waits for a response.
		/// </summary>
		/// <typeparam name="T">Type of successful response to expect. Can be PlayerResponse so as to expect any
		/// valid response.</typeparam>
		/// <param name="requestBytes">The request bytes to send to the server, from RequestToBytes().</param>
		/// <param name="response">Receives the successful server response, if any.</param>
		/// <returns>True on success, false on failure. Failures are logged.</returns>
		public bool RequestWithBytes<T>( PlayerRequest request, byte[] requestBytes, out T response ) where T : PlayerResponse, new()
		{
			return _ipcMessageSender.RequestWithBytes<T>( request, requestBytes, out response );
		}


		/// <summary>
		/// Serializes the given request object, sends it to the pipe server, and returns without waiting for a
		/// response. When the server responds, the AsyncResponse event will be raised. If there was a bad response,
		/// the AsyncResponseFailure event will raise.
		/// </summary>
		/// <typeparam name="T">Type of successful response to expect. Can be PlayerResponse so as to expect any
		/// valid response.</typeparam>
		/// <param name="request">The request to send to the server.</param>
		public void RequestAsync<T>( PlayerRequest request ) where T : PlayerResponse, new()
		{
			// With null user data, a failure raises the event but CallFailureAlternative finds no
			// callback to invoke.
			_ipcMessageSender.RequestAsync<T>( request, null );
		}


		/// <summary>
		/// Sends the given serialized request to the pipe server and returns without waiting for a response.
		/// When the server responds, the AsyncResponse event will be raised. If there was a bad response,
		/// the AsyncResponseFailure event will raise.
		/// </summary>
		/// <typeparam name="T">Type of successful response to expect. Can be PlayerResponse so as to expect any
		/// valid response.</typeparam>
		/// <param name="requestBytes">The request bytes to send to the server, from RequestToBytes().</param>
		public void RequestWithBytesAsync<T>( PlayerRequest request, byte[] requestBytes ) where T : PlayerResponse, new()
		{
			_ipcMessageSender.RequestWithBytesAsync<T>( request, requestBytes, null );
		}


		/// <summary>
		/// Serializes the given request object, sends it to the pipe server, and returns without waiting for a
		/// response. When the server responds, the AsyncResponse event will be raised. If there was a bad response,
		/// the AsyncResponseFailure event will raise.
		/// </summary>
		/// <typeparam name="T">Type of successful response to expect. Can be PlayerResponse so as to expect any
		/// valid response.</typeparam>
		/// <param name="request">The request to send to the server.</param>
		/// <param name="failureCallback">A method to invoke if the network request fails.</param>
		public void RequestAsync<T>( PlayerRequest request, Action<PlayerRequest> failureCallback ) where T : PlayerResponse, new()
		{
			_ipcMessageSender.RequestAsync<T>( request, failureCallback );
		}


		/// <summary>
		/// Sends the given serialized request to the pipe server and returns without waiting for a response.
		/// When the server responds, the AsyncResponse event will be raised. If there was a bad response,
		/// the AsyncResponseFailure event will raise.
		/// </summary>
		/// <typeparam name="T">Type of successful response to expect. Can be PlayerResponse so as to expect any
		/// valid response.</typeparam>
		/// <param name="requestBytes">The request bytes to send to the server, from RequestToBytes().</param>
		/// <param name="failureCallback">A method to invoke if the network request fails.</param>
		public void RequestWithBytesAsync<T>( PlayerRequest request, byte[] requestBytes, Action<PlayerRequest> failureCallback ) where T : PlayerResponse, new()
		{
			_ipcMessageSender.RequestWithBytesAsync<T>( request, requestBytes, failureCallback );
		}



		/* Dispose pattern */
		/*===================*/
		/*
		 * These Dispose() methods allow this object to release its managed sub-objects when the object is no longer
		 * needed. Good practice to put objects like this in a device, command, form, etc.'s own Dispose() method.
		 */
		~ContentPlayerMessageSender()
		{
			// The finalizer also disposes the message sender; that object's own Dispose(false)
			// frees nothing, so only the reference is dropped here.
			Dispose( false );
		}


		// IDisposable.Dispose()
		public void Dispose()
		{
			Dispose( true );

			// the finalizer no longer needs to run
			GC.SuppressFinalize( this );
		}

		
		// Releases the message sender. Called from Dispose() and from the finalizer.
		protected virtual void Dispose( bool disposing )
		{
			// free the message sender
			DisposeIpcMessageSender();
		}

		/// <summary>
		/// Static and shared by every instance because RequestToBytes is static; the serializer
		/// must not hold per-call state.
		/// </summary>
		private static XmlSerializer<PlayerRequest> _requestSerializer = new XmlSerializer<PlayerRequest>();
	}
}
