/*
 * Sends text requests to the Relauncher over a ClientNamedPipe and exposes each reply as a Task.
 * Requests and replies are UTF-16 strings. Each send wraps its request in a RequestPacket that
 * goes to the pipe as user data; the MessageReceived or SendAsyncError handler then completes that
 * packet's TaskCompletionSource. The pipe is created on the first request and shared by later
 * ones, with _lock guarding its creation, use and release.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;
using ContentManager.Util;

namespace ZalvaTro.ContentPlayerShared.IPC
{
    /// <summary>
    /// Sends messages to Relauncher application.
    /// </summary>
    /// <remarks>
    /// <para>
    /// API Warning: The API may change is the future.
    /// </para>
    /// <para>
    /// This class may throw any exception thrown from ClientNamedPipe.Send.
    /// In addition, you may be interested in these likely exceptions:
    /// </para>
    /// <list type="bullet">
    /// <item>
    /// <term>NamedPipeNotFoundException</term>
    /// <description>if the Relauncher application isn't running yet.</description>
    /// </item>
    /// </list>
    /// </remarks>
    public class RelauncherMessageSender : IDisposable
    {
        public RelauncherMessageSender(string pipeName)
        {
            _pipeName = pipeName;
        }

        private readonly string _pipeName;
        private readonly object _lock = new object();
        private ClientNamedPipe _clientPipe;

        public async Task<IEnumerable<string>> GetRegisteredApplications() {

            string response = await RequestAsync("GetRegisteredApplications");

            // The reply lists one application per line; empty lines are dropped, so "a\r\nb\r\n"
            // on Windows yields ["a", "b"] and an empty reply yields an empty sequence.
            return response.Split(new string[]{Environment.NewLine}, StringSplitOptions.RemoveEmptyEntries);
        }

        public async Task RegisterApplication(string commandLine) {

            // Reusing ArgsToRelaunch as the Relauncher isn't impacted by using aruments of uneven length.
            string request = ArgsToRequest(new string[] { "dummy", commandLine });

            // The reply text is not used, but awaiting still propagates any failure that the pipe
            // reported for this request.
            string ignored = await RequestAsync(request);
        }

        /// <summary>
        /// Prefixes "args:" to the XML form of the array without an XML declaration, so {"dummy",
        /// "app.exe -x"} goes out as "args:" followed by an XML string array of those two items.
        /// </summary>
        private string ArgsToRequest(string[] args) {
            return "args:" + new XmlSerializer<string[]>().ToStringNoHeader(args);
        }

        /// <summary>
        /// Errors are reported through the returned task.
        /// </summary>
        public Task<String> SendUpdateComplete()
        {
            return this.RequestAsync("UpdateComplete");
        }

        /// <summary>
        /// Errors are reported through the returned task.
        /// </summary>
        private Task<String> RequestAsync(String request)
        {
            var requestBytes = this.RequestToBytes(request);

            // Creating or reusing the pipe and queuing the send happen under one lock, so
            // DisposeClientPipe cannot null the pipe between the two steps. The lock is reentrant,
            // so InitializeClientPipe taking it again does not block.
            lock (_lock)
            {
                this.InitializeClientPipe();

                var requestPacket = new RequestPacket(request);

                _clientPipe.SendAsync(requestBytes, requestPacket);

                return requestPacket.Tcs.Task;
            }
        }

        private byte[] RequestToBytes(String request)
        {
            return Encoding.Unicode.GetBytes(request);
        }

        private void InitializeClientPipe()
        {
            lock (_lock)
            {
                if (_clientPipe == null)
                {
                    _clientPipe = new ClientNamedPipe(_pipeName);
                    _clientPipe.MessageReceived += new EventHandler<ClientNamedPipeResponseEventArgs>(this.ClientPipe_MessageReceived);
                    _clientPipe.SendAsyncError += new EventHandler<ClientNamedPipeErrorEventArgs>(this.ClientPipe_SendAsyncError);
                }
            }
        }

        /// <summary>
        /// The packet round-trips through the pipe as UserData, which ties each reply to the task
        /// of the request that produced it. If decoding or completing fails, the error goes onto
        /// that task when it is still incomplete.
        /// </summary>
        private void ClientPipe_MessageReceived(object sender, ClientNamedPipeResponseEventArgs e)
        {
            var requestPacket = (RequestPacket)e.UserData;
            try
            {
                String response = this.ResponseFromBytes(e.Message);
                requestPacket.Tcs.SetResult(response);
            }
            catch (Exception ex)
            {
                requestPacket.Tcs.TrySetException(ex);
            }
        }

        private string ResponseFromBytes(byte[] bytes)
        {
            return Encoding.Unicode.GetString(bytes);
        }

        private void ClientPipe_SendAsyncError(object sender, ClientNamedPipeErrorEventArgs e)
        {
            var requestPacket = e.UserData as RequestPacket;
            if (e.UserData == null)
            {
                Logging.Logger.Error("RelauncherMessageSender: ClientPipe_SendAsyncError returned null for UserData. Ignoring.");
                return;
            }

            requestPacket.Tcs.TrySetException(e.Exception);
        }

        ~RelauncherMessageSender()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                DisposeClientPipe();
            }
        }

        /// <summary>
        /// Detaches the pipe under the lock and disposes it outside, so Dispose of the pipe runs
        /// without holding _lock.
        /// </summary>
        private void DisposeClientPipe()
        {
            ClientNamedPipe localClientPipe;
            lock (_lock)
            {
                localClientPipe = _clientPipe;
                _clientPipe = null;
            }
            if (localClientPipe != null)
            {
                localClientPipe.Dispose();
            }
        }

        /// <summary>
        /// Pairs a request string with the TaskCompletionSource that its caller awaits.
        /// </summary>
        private class RequestPacket
        {
            public string Request { get; }
            public TaskCompletionSource<string> Tcs { get; } = new TaskCompletionSource<string> ();

            public RequestPacket(string request) {
                this.Request = request;
            }
        }
    }
}
