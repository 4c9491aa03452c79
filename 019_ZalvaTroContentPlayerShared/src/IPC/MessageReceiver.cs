using System;

using ContentManager.Util;
using ZalvaTro.Base;


namespace ZalvaTro.ContentPlayerShared.IPC
{
	/// <summary>
	/// Receives serialized message requests sent over a named pipe by a MessageSender of the same type parameters
	/// and sends a serialized response back.
	/// 
	/// The user of this class creates it and is expected to hook up to the RequestReceived event, then call Open(),
	/// and then call Dispose() when done. The response is filled in in the RequestReceived handler. This class then
	/// transmits that response back to the message sender.
	/// </summary>
	/// <typeparam name="TRequest">The type of request object received from the client side.</typeparam>
	/// <typeparam name="TResponse">The type of response serialized and sent back to the client side.</typeparam>
	public class MessageReceiver<TRequest, TResponse, TResponseFailure>: IDisposable
		where TRequest: class
		where TResponse: class
		where TResponseFailure: TResponse, INamedPipeMessage, new()
	{
		private object _lock = new object();
		private ServerNamedPipe _serverPipe = null;
		private readonly string _pipeName;
		private XmlSerializer<TRequest> _requestSerializer = new XmlSerializer<TRequest>();
		private XmlSerializer<TResponse> _responseSerializer = new XmlSerializer<TResponse>();



		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="pipeName"></param>
		public MessageReceiver( string pipeName )
		{
			_pipeName = pipeName;
			// The pipe is created here but only starts listening when Open is called, so
			// RequestReceived can be hooked up before any message arrives.
			_serverPipe = new ServerNamedPipe( _pipeName );
			_serverPipe.ClientConnected += new EventHandler( _serverPipe_ClientConnected );
			_serverPipe.ClientDisconnected += new EventHandler( _serverPipe_ClientDisconnected );
			_serverPipe.ConnectionError += new EventHandler<ServerNamedPipeErrorEventArgs>( _serverPipe_ConnectionError );
			_serverPipe.MessageReceived += new EventHandler<ServerNamedPipeReplyEventArgs>( _serverPipe_MessageReceived );
			_serverPipe.WaitingForClientToConnect += new EventHandler( _serverPipe_WaitingForClientToConnect );
			_serverPipe.ReceiveError += new EventHandler<ServerNamedPipeErrorEventArgs>( _serverPipe_ReceiveError );
		}


		/// <summary>
		/// The name of the pipe the receiver will listen on.
		/// </summary>
		public string PipeName
		{
			get { return _pipeName; }
		}


		/// <summary>
		/// Opens a named pipe on the local computer for a client to send serialized requests to and
		/// receive responses from.
		/// </summary>
		public void Open()
		{
			ServerNamedPipe serverPipe;

			// The field is read under the lock, but Open runs outside it, so a concurrent Dispose
			// is not blocked by a slow Open.
			lock ( _lock )
			{
				serverPipe = _serverPipe;
			}

			serverPipe.Open();

			lock ( _lock )
			{
				// Dispose may have nulled the field while Open was running, so it is checked again
				// before logging.
				if ( _serverPipe != null )
				{
					Logging.Logger.Info( $"Created server pipe named {_serverPipe.Name}" );
				}
			}
		}


		private void DisposeServerPipe()
		{
			lock ( _lock )
			{
				// do nothing if there is no server pipe to free
				if ( _serverPipe != null )
				{
					// The field is cleared under the lock before Dispose runs, so repeated or
					// concurrent calls dispose the pipe only once.
					ServerNamedPipe temp = _serverPipe;
					_serverPipe = null;
					temp.Dispose();
				}
			}
		}


		private void _serverPipe_ReceiveError( object sender, ServerNamedPipeErrorEventArgs e )
		{
			Logging.Logger.Error( "Pipe receive error", e.Exception );
		}


		private void _serverPipe_ClientConnected( object sender, EventArgs e )
		{
		}


		private void _serverPipe_ClientDisconnected( object sender, EventArgs e )
		{
		}


		private void _serverPipe_WaitingForClientToConnect( object sender, EventArgs e )
		{
		}


		private void _serverPipe_ConnectionError( object sender, ServerNamedPipeErrorEventArgs e )
		{
			Logging.Logger.Error( "Pipe connection error", e.Exception );
		}


		private void _serverPipe_MessageReceived( object sender, ServerNamedPipeReplyEventArgs e )
		{
			// deserialize the request
			TRequest request = default(TRequest);
			TResponse response;


			// Any exception, whether from deserializing or from a subscriber, is turned into a
			// failure response, so the client always gets a reply.
			try
			{
				request = PipeUtil.RequestFromBytes( e.Message, _requestSerializer );

				LogRequest( request );

				// since it deserialized, send to all subscribers and get back the response
				RequestReceivedEventArgs<TRequest, TResponse> args = new RequestReceivedEventArgs<TRequest, TResponse>( request );
				OnRequestReceived( args );
				// With no subscriber, Response stays at its default and that value is what gets
				// serialized back to the client.
				response = args.Response;

				// also copy the response-post-processing properties
				e.Callback = args.Callback;
				e.CallbackArg = args.CallbackArg;
			} // try
			catch ( Exception ex )
			{
				Logging.Logger.Error( "Error in MessageReceived handler", ex );
				TResponseFailure tempResponse = new TResponseFailure();
				tempResponse.Message = ex.Message;
				response = tempResponse;
			}

			// If deserialization failed, request is still null and is logged that way.
			LogResponse( request, response );
			// serialize the response to send back
			e.Reply = PipeUtil.ResponseToBytes( response, _responseSerializer );
		}


		private bool IsDebugLevelRequest( TRequest request )
		{
			bool debug;


			// Routine deployment progress messages are logged at debug level so periodic polling
			// does not flood the info log.
			if ( request is PlayerRequestDeploymentProgress r )
			{
				// A progress request whose Message is null is logged at info level.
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
					Logging.Logger.Debug( "IPC request received: " + request );
				}
			}
			else
			{
				Logging.Logger.Info( "IPC request received: " + request );
			}
		}


		private void LogResponse( TRequest request, TResponse response )
		{
			if ( IsDebugLevelRequest( request ) )
			{
				if ( Logging.IsDebugEnabled )
				{
					Logging.Logger.Debug( "IPC response: " + response );
				}
			}
			else
			{
				Logging.Logger.Info( "IPC response: " + response );
			}
		}


		/// <summary>
		/// This event is raised when a client sends a request over the pipe.
		/// The handler must fill in the Response property to send a response back to it.
		/// </summary>
		public event EventHandler<RequestReceivedEventArgs<TRequest, TResponse>> RequestReceived;
		protected virtual void OnRequestReceived( RequestReceivedEventArgs<TRequest, TResponse> e )
		{
			var handler = RequestReceived;
			if ( handler != null )
			{
				handler( this, e );
			}
		}



		/* Dispose pattern */
		/*===================*/
		/*
		 * These Dispose() methods allow this object to release its managed sub-objects when the object is no longer
		 * needed. Good practice to put objects like this in a device, command, form, etc.'s own Dispose() method.
		 */
		~MessageReceiver()
		{
			// Unlike the senders, the finalizer also disposes the server pipe, because
			// Dispose(bool) ignores the disposing flag.
			Dispose( false );
		}


		// IDisposable.Dispose()
		public void Dispose()
		{
			Dispose( true );

			// the finalizer no longer needs to run
			GC.SuppressFinalize( this );
		}


		// Releases the server pipe. Called from Dispose() and from the finalizer.
		protected virtual void Dispose( bool disposing )
		{
			// free the server pipe
			DisposeServerPipe();
		}
	}
}
