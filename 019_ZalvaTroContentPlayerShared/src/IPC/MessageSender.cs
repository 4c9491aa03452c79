using System;
using ContentManager.Util;
using ZalvaTro.Base;

namespace ZalvaTro.ContentPlayerShared.IPC
{
	/// <summary>
	/// Contraption for one part of an application to send a request to another. This is the sender side, in that it serializes
	/// and sends an object and waits or listens for a response.
	/// </summary>
	/// <typeparam name="TRequest">The type of request object to send.</typeparam>
	/// <typeparam name="TResponse">The type of response expected back.</typeparam>
	internal class MessageSender<TRequest, TResponse, TResponseFailure>: IDisposable
		where TRequest: class
		where TResponse: class
		where TResponseFailure: TResponse, INamedPipeMessage, new()
	{
		private object _lock = new object();
		private ClientNamedPipe _clientPipe;
		private readonly string _pipeName;
		private XmlSerializer<TRequest> _requestSerializer = new XmlSerializer<TRequest>();
		private XmlSerializer<TResponse> _responseSerializer = new XmlSerializer<TResponse>();
		private bool _logRequests = true;
		private bool _logPipeNotFoundErrors = true;
		private DateTime _whenLastPipeNotFoundErrorLogged = DateTime.MinValue;
		private readonly TimeSpan _pipeNotFoundLogInteval = TimeSpan.FromMinutes( 10 );


		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="pipeName"></param>
		public MessageSender( string pipeName )
		{
			_pipeName = pipeName;
		}


		/// <summary>
		/// The name of the pipe the sender will connect to.
		/// </summary>
		public string PipeName
		{
			get { return _pipeName; }
		}


		/// <summary>
		/// Controls whether to log requests via the logging system. Useful for suppressing unimportant traffic.
		/// </summary>
		public bool LogRequests
		{
			get { lock ( _lock ){ return _logRequests; } }
			set { lock ( _lock ){ _logRequests = value; } }
		}


		/// <summary>
		/// Controls whether to log requests via the logging system when theyr result in a PipeNotFoundException.
		/// </summary>
		public bool LogPipeNotFoundErrors
		{
			get { lock ( _lock ) { return _logPipeNotFoundErrors; } }
			// The lock makes the flag safe to change while requests run on other threads.
			set { lock ( _lock ) { _logPipeNotFoundErrors = value; } }
		}


		/// <summary>
		/// The base class of the event args raised by the asynchronous events. Contains the original request object
		/// and the client data that was attached to that request, if any.
		/// </summary>
		public class BaseEventArgs: EventArgs
		{
			/// <summary>
			/// Constructor.
			/// </summary>
			/// <param name="request"></param>
			/// <param name="userData"></param>
			public BaseEventArgs( TRequest request, object userData )
			{
				Request = request;
				UserData = userData;
			}


			/// <summary>
			/// The request passed to one of the RequestAsync/RequestWithBytes() methdos.
			/// </summary>
			public readonly TRequest Request;


			/// <summary>
			/// A client data object that was attached to the request. This allows a client to attach a callback
			/// action to a request.
			/// </summary>
			public readonly object UserData;
		}


		public class ResponseEventArgs: BaseEventArgs
		{
			/// <summary>
			/// Consrtuctor.
			/// </summary>
			/// <param name="request"></param>
			/// <param name="response"></param>
			/// <param name="userData"></param>
			public ResponseEventArgs( TRequest request, TResponse response, object userData ) :
				base( request, userData )
			{
				Response = response;
			}


			/// <summary>
			/// The response returned from the server.
			/// </summary>
			public readonly TResponse Response;
		}


		public class FailureEventArgs: BaseEventArgs
		{
			/// <summary>
			/// Consrtuctor.
			/// </summary>
			/// <param name="request"></param>
			/// <param name="response"></param>
			/// <param name="userData"></param>
			public FailureEventArgs( TRequest request, TResponseFailure response, object userData ) :
				this( request, response, userData, null )
			{
			}


			/// <summary>
			/// Consrtuctor.
			/// </summary>
			/// <param name="request"></param>
			/// <param name="response"></param>
			/// <param name="userData"></param>
			/// <param name="exception"></param>
			public FailureEventArgs( TRequest request, TResponseFailure response, object userData, Exception exception ) :
				base( request, userData )
			{
				Response = response;
				Exception = exception;
			}


			/// <summary>
			/// The failure response returned from the server or generated locally because of some kind of failure in transmission.
			/// </summary>
			public readonly TResponseFailure Response;


			/// <summary>
			/// The exception encountered when sending the message, if any.
			/// </summary>
			public readonly Exception Exception;
		}


		/// <summary>
		/// Raised when a valid response is received from the server in response to an asynchronous request.
		/// The event args class contains the response object.
		/// </summary>
		public event EventHandler<ResponseEventArgs> AsyncResponse;
		protected virtual void OnAsyncResponse( ResponseEventArgs e )
		{
			var handler = AsyncResponse;
			if ( handler != null )
			{
				handler( this, e );
			}
		}


		/// <summary>
		/// Raised when a valid but unexpected response is received from the server in response to an asynchronous
		/// request.
		/// The event args class contains the response object.
		/// </summary>
		public event EventHandler<ResponseEventArgs> AsyncUnexpectedResponse;
		protected virtual void OnAsyncUnexpectedResponse( ResponseEventArgs e )
		{
			var handler = AsyncUnexpectedResponse;
			if ( handler != null )
			{
				handler( this, e );
			}
		}


		/// <summary>
		/// Raised when somthing's wrong with serializing or sending an asynchronous request. The exception is in the
		/// event args object.
		/// </summary>
		public event EventHandler<FailureEventArgs> AsyncRequestFailure;
		protected virtual void OnAsyncRequestFailure( FailureEventArgs e )
		{
			var handler = AsyncRequestFailure;
			if ( handler != null )
			{
				handler( this, e );
			}
		}


		/// <summary>
		/// Raised when a failure response is received from the server in response to an asynchronous request.
		/// The event args class contains the failure response object. Failure responses are, for example, due to
		/// bad data being sent or a failure of the server to fulfull a request.
		/// </summary>
		public event EventHandler<FailureEventArgs> AsyncResponseFailure;
		protected virtual void OnAsyncResponseFailure( FailureEventArgs e )
		{
			var handler = AsyncResponseFailure;
			if ( handler != null )
			{
				handler( this, e );
			}
		}


		private void InitializeClientPipe()
		{
			// The pipe is created lazily on the first request and reused afterwards. The lock is
			// re-entrant, so calling this from RequestWithBytesAsync while it holds the lock is
			// fine.
			lock ( _lock )
			{
				if ( _clientPipe == null )
				{
					_clientPipe = new ClientNamedPipe( PipeName );
					_clientPipe.MessageReceived += ClientPipe_MessageReceived;
					_clientPipe.SendAsyncError += ClientPipe_SendAsyncError;
				}
			}
		}


		private void ClientPipe_SendAsyncError( object sender, ClientNamedPipeErrorEventArgs e )
		{
            TRequest request;
            object userData;

			// Null user data gives a failure event with a null request, so handlers must tolerate
			// that.
			if ( e.UserData == null )
			{
				request = null;
				userData = null;
			}
			else
			{
				RequestPacket packet = (RequestPacket)e.UserData;
				request = packet.Request;
				userData = packet.UserData;
			}

			LogResponseException( request, e.Exception );
			// create a response
			TResponseFailure response = new TResponseFailure();
			response.Message = "Exception while sending on client pipe: " + e.Exception;
			OnAsyncRequestFailure( new FailureEventArgs( request, response, userData, e.Exception ) );
		}


		private void ClientPipe_MessageReceived( object sender, ClientNamedPipeResponseEventArgs e )
		{
			// User data is always a RequestPacket here, because only RequestWithBytesAsync sends
			// with user data.
			RequestPacket requestPacket = (RequestPacket)e.UserData;
			// If deserializing the response throws, no event is raised on this path, so the
			// caller's callback never fires.
			TResponse response = PipeUtil.ResponseFromBytes( e.Message, _responseSerializer );

			// if the sender got back a response that was our failure type object,
			if ( response is TResponseFailure failure )
			{
				// it's along the lines of, "I got your request, but I can't do anything about it." Maybe
				// the file arguments were invalid, the player wasn't there, etc.
				LogResponseException( requestPacket.Request, response );
				OnAsyncResponseFailure( new FailureEventArgs( requestPacket.Request, failure, requestPacket.UserData ) );
			}
			else
			{
				ResponseEventArgs args = new ResponseEventArgs( requestPacket.Request, response, requestPacket.UserData );
				// check if the sender sent back a response that we expected
				if ( requestPacket.ExpectedResponseType.IsAssignableFrom( response.GetType() ) )
				{
					// it's along the lines of, "Yes, I can do this."
					OnAsyncResponse( args );
				}
				else
				{
					LogResponseException( requestPacket.Request, response );
					OnAsyncUnexpectedResponse( args );
				}
			}
		}


		/// <summary>
		/// Serializes the given request object, sends it to the pipe server, and returns without waiting for a
		/// response. When the server responds, the AsyncResponse event will be raised. If there was a bad response,
		/// the AsyncResponseFailure event will raise.
		/// </summary>
		/// <typeparam name="T">Type of successful response to expect.</typeparam>
		/// <param name="request">The request to send to the server.</param>
		/// <param name="userData">Arbitrary data that could be used to identify this type of request later.</param>


		public void RequestAsync<T>( TRequest request, object userData ) where T : TResponse, new()
		{
			// If serialization fails, a failure event is raised before anything is sent, and
			// nothing reaches the pipe.
			byte[] requestBytes;
			try
			{
				requestBytes = RequestToBytes( request );
			} // try
			catch ( Exception ex )
			{
				LogResponseException( request, ex );
				// create a response
				TResponseFailure response = new TResponseFailure();
				response.Message = "Error performing RequestAsync() on client pipe: " + ex.Message;
				OnAsyncRequestFailure( new FailureEventArgs( request, response, userData, ex ) );
				return;
			} // catch

			RequestWithBytesAsync<T>( request, requestBytes, userData );
		}


		/// <summary>
		/// Sends the given serialized request to the pipe server and returns without waiting for a response.
		/// When the server responds, the AsyncResponse event will be raised. If there was a bad response,
		/// the AsyncResponseFailure event will raise.
		/// </summary>
		/// <typeparam name="T">Type of successful response to expect.</typeparam>
		/// <param name="requestBytes">The request bytes to send to the server, from RequestToBytes().</param>
		/// <param name="userData">Arbitrary data that could be used to identify this type of request later.</param>
		public void RequestWithBytesAsync<T>( TRequest request, byte[] requestBytes, object userData ) where T : TResponse, new()
		{
			if ( LogRequests )
			{
				LogRequest( request );
			}

			try
			{
				// The lock covers creating the pipe and sending, so concurrent callers cannot
				// interleave a send with disposal.
				lock ( _lock )
				{
					InitializeClientPipe();
					RequestPacket requestPacket = new RequestPacket();
					requestPacket.Request = request;
					requestPacket.ExpectedResponseType = typeof( T );
					requestPacket.UserData = userData;
					_clientPipe.SendAsync( requestBytes, requestPacket );
				}
			} // try
			catch ( Exception ex )
			{
				LogResponseException( request, ex );
				// create a response
				TResponseFailure response = new TResponseFailure();
				response.Message = "Error performing RequestAsync() on client pipe: " + ex.Message;
				OnAsyncRequestFailure( new FailureEventArgs( request, response, userData, ex ) );
			} // catch
		}


		private bool IsDebugLevelRequest( TRequest request )
		{
			bool debug;


			if ( request is PlayerRequestDeploymentProgress r )
			{
				debug = r.Message != null &&
						( r.Message.StartsWith( "Checking for new data", StringComparison.CurrentCultureIgnoreCase ) ||
						r.Message.StartsWith( "No new data", StringComparison.CurrentCultureIgnoreCase ) );
			}
			else
			{
				debug = false;
			}


			return debug;
		}


		private void LogRequest( TRequest request )
		{
			if ( IsDebugLevelRequest( request ) )
			{
				if ( Logging.IsDebugEnabled )
				{
					Logging.Logger.Debug( $"Sending IPC request to {_pipeName}: {request}" );
				}
			}
			else
			{
				Logging.Logger.Info( $"Sending IPC request to {_pipeName}: {request}" );
			}
		}


		private byte[] RequestToBytes( TRequest request )
		{
			return PipeUtil.RequestToBytes( request, _requestSerializer );
		}


		/// <summary>
		/// Serializes the given request object, sends it to the pipe server, and waits for a response.
		/// </summary>
		/// <typeparam name="T">Type of successful response to expect.</typeparam>
		/// <param name="request">The request to send to the server.</param>
		/// <returns>True on success, false on failure. Failures are logged.</returns>


		public bool Request<T>( TRequest request ) where T : class, TResponse, new()
		{
			return RequestWithBytes<T>( request, RequestToBytes( request ) );
		}


		/// <summary>
		/// Sends the given serialized request to the pipe server and waits for a response.
		/// </summary>
		/// <typeparam name="T">Type of successful response to expect.</typeparam>
		/// <param name="requestBytes">The request bytes to send to the server, from RequestToBytes().</param>
		/// <returns>True on success, false on failure. Failures are logged.</returns>
		public bool RequestWithBytes<T>( TRequest request, byte[] requestBytes ) where T : class, TResponse, new()
		{
			T response;
			return RequestWithBytes<T>( request, requestBytes, out response );
		}


		/// <summary>
		/// Serializes the given request object, sends it to the pipe server, and waits for a response.
		/// </summary>
		/// <typeparam name="T">Type of successful response to expect.</typeparam>
		/// <param name="request">The request to send to the server.</param>
		/// <param name="response">Receives the successful server response, if any.</param>
		/// <returns>True on success, false on failure. Failures are logged.</returns>


		public bool Request<T>( TRequest request, out T response ) where T : class, TResponse, new()
		{
			return RequestWithBytes<T>( request, RequestToBytes( request ), out response );
		}


		/// <summary>
		/// Sends the given serialized request to the pipe server and waits for a response.
		/// </summary>
		/// <typeparam name="T">Type of successful response to expect.</typeparam>
		/// <param name="requestBytes">The request bytes to send to the server, from RequestToBytes().</param>
		/// <param name="response">Receives the successful server response, if any.</param>
		/// <returns>True on success, false on failure. Failures are logged.</returns>
		public bool RequestWithBytes<T>( TRequest request, byte[] requestBytes, out T response ) where T : class, TResponse, new()
		{
			if ( LogRequests )
			{
				LogRequest( request );
			}

			bool result;
			try
			{
				TResponse temp = Request( requestBytes );
				// A response of a different type, including a failure response, becomes null here,
				// so the method returns false.
				response = temp as T;

				// result is false both for a wrong response type and for a null response.
				result = response != null;
				if ( !result )
				{
					LogResponseException( request, temp );
				}
			} // try
			catch ( Exception ex )
			{
				response = default(T);
				LogResponseException( request, ex );
				result = false;
			} // catch
			return result;
		}


		private TResponse Request( byte[] requestBytes )
		{
			// Unlike the async path, the send runs outside the lock, so a concurrent Dispose can
			// null _clientPipe just before Send.
			InitializeClientPipe();
			byte[] responseBytes = _clientPipe.Send( requestBytes );
			return PipeUtil.ResponseFromBytes( responseBytes, _responseSerializer );
		}


		private void LogResponseException( TRequest request, Exception exception )
		{
			// Pipe-not-found errors are routed to the throttled handler instead of being logged on
			// every failed request.
			if ( exception is NamedPipeNotFoundException )
			{
				HandleNamedPipeNotFoundException( request );
				return;
			}

			LogResponseException( request, new TResponseFailure() { Message = exception.ToString() } );
		}


		private void HandleNamedPipeNotFoundException( TRequest request )
		{
			DateTime now = DateTime.UtcNow;

			// is it time to log the "pipe not found" message again?
			bool timeToLog = now - _whenLastPipeNotFoundErrorLogged > _pipeNotFoundLogInteval;

			// The timestamp is updated only when a message is actually logged, so turning logging
			// back on logs the next not-found error at once.
			if ( LogPipeNotFoundErrors & timeToLog )
			{
				_whenLastPipeNotFoundErrorLogged = now;
				LogResponseException( request, new TResponseFailure() { Message = "Named pipe not found. Is the service running?" } );
			}
		}


		private void LogResponseException( TRequest request, TResponse response )
		{
			// a failure response logs its message; any other response is logged as unexpected.
			if ( response is TResponseFailure r )
			{
				Logging.Logger.Error( "Error when requesting " + request + ": " + r.Message );
			}
			else
			{
				Logging.Logger.Error( "Unexpected response when requesting " + request + ": " + response );
			}
		}


		private class RequestPacket
		{
			internal TRequest Request;
			internal Type ExpectedResponseType;
			internal object UserData;
		}



		/* IDisposable and dispose pattern */
		~MessageSender()
		{
			Dispose( false );
		}


		// IDisposable.Dispose()
		public void Dispose()
		{
			Dispose( true );

			// the finalizer no longer needs to run
			GC.SuppressFinalize( this );
		}


		// Releases the client pipe when called from Dispose().
		protected virtual void Dispose( bool disposing )
		{
			if ( disposing )
			{
				// free the client pipe
				DisposeClientPipe();
			}
		}


		private void DisposeClientPipe()
		{
			ClientNamedPipe temp;
			lock ( _lock )
			{
				temp = _clientPipe;
				_clientPipe = null;
			}

			if ( temp != null )
			{
				temp.Dispose();
			}
		}
	}
}
