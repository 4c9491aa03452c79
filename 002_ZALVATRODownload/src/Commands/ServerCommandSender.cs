/*
 * Delivers commands to Sftp machines through remote deployment servers, with one connection per
 * distinct set of connection properties. Send groups machines by their properties and marks
 * machines with invalid properties as failed at once; ConnectToServer then opens a server for each
 * group in turn. Each server's events drive a per-machine cycle: Ready or a commit starts the next
 * machine, an upload triggers the commit, and an exhausted group disposes its server and starts
 * the next group. Completed fires after the last group, and a fatal error marks the group's
 * remaining machines as failed and moves on.
 */
using System;
using ContentManager.DataModel;
using ContentManager.Util;
using ZalvaTro.Download.Layers;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace ZalvaTro.Download.Commands
{
    /// <summary>
    ///
    /// Usage: Create an instance of the class, attach event handlers, and call Send
    /// </summary>
    class ServerCommandSender : CommandSenderBase
    {
        public ServerCommandSender(IEnumerable<Machine> machines, IEnumerable<PlayerCommand> commands, CommandProblemHandler problemHandler, ILayerFactory layerFactory)
            : base(machines, commands, false, problemHandler)
        {
            LayerFactory = layerFactory;
        }

        public void Send()
        {
            // The comparer decides which properties count as the same server; machines whose
            // properties compare equal share one connection.
            var connectionProperties = new Dictionary<SftpConnectionProperties, List<Machine>>(SftpConnectionPropertiesComparer.Default);

            // Group machines by connection properties
            foreach (var machine in Machines)
            {
                var properties = SftpConnectionProperties.FindRemoteConnectionProperties(machine);

                if(SftpConnectionProperties.IsValid(properties))
                {
                    if (!connectionProperties.ContainsKey(properties))
                    {
                        connectionProperties[properties] = new List<Machine>();
                    }

                    connectionProperties[properties].Add(machine);
                }
                else
                {
                    // Machines without valid properties are reported through Sent immediately,
                    // before any connection is attempted.
                    ProblemHandler.AddProblem(machine, new CommandInvalidDeploymentPropertiesProblem());
                    OnSent(FieldEventArgs.Create(machine));
                }
            }

            foreach (var pair in connectionProperties)
            {
                _connectionMachines.Add(Tuple.Create(pair.Key, pair.Value));
            }

            _done = false;
            _connectionIndex = -1;
            ConnectToServer();
        }

        private void ConnectToServer()
        {
            _connectionIndex++;

            if (_connectionIndex < _connectionMachines.Count)
            {
               var server = new RemoteDeployServer(RemoteDeployServer.RemoteDeploymentType.Commands, LayerFactory)
                {
                    ConnectionProperties = _connectionMachines[_connectionIndex].Item1
                };

                server.ConnectionClosed += Server_ConnectionClosed;
                server.FatalError += Server_FatalError;
                server.CommandsUploaded += Server_CommandsUploaded;
                server.CommandUploadCommitted += Server_CommandUploadCommitted;
                server.Ready += Server_Ready;
                // Reset for each connection so that the first Ready event selects machine 0 of
                // this group.
                _machineIndex = -1;
                server.Connect();
            }
            else
            {
                Complete();
            }
        }

        private void Server_Ready(object sender, EventArgs e)
        {
            lock (_lock)
            {
                var server = (RemoteDeployServer)sender;

                // Each server callback first checks disposal: a disposed sender cancels, and a
                // disposed server is handled as a server error.
                if (CheckDisposed(server)) return;

                SendToMachine(server);
            }
        }

        /// <summary>
        /// Called with the lock held from the Ready and commit handlers. It deletes the previous
        /// machine's file and then either uploads for the next machine or, past the end of the
        /// group, disposes this server and starts the next group.
        /// </summary>
        private void SendToMachine(RemoteDeployServer server)
        {
            DisposeCommandFile();

            var machines = _connectionMachines[_connectionIndex].Item2;

            _machineIndex++;

            if (_machineIndex < machines.Count)
            {
                var machine = machines[_machineIndex];
                OnSending(FieldEventArgs.Create(new CommandSendInfo(machine, Commands)));

                // Create the command file
                CommandPath = CreateCommandFile(machine, Commands);

                server.UploadCommands(CommandPath, machine);
            }
            else
            {
                DisposeServer(server);
                ConnectToServer();
            }
        }

        private void Server_CommandsUploaded(object sender, EventArgs e)
        {
            lock (_lock)
            {
                var server = (RemoteDeployServer)sender;

                if (CheckDisposed(server)) return;

                var machine = _connectionMachines[_connectionIndex].Item2[_machineIndex];
                // The commit names the file by its name only, taken from the CommandPath set in
                // SendToMachine.
                server.CommitUploadedCommands(machine.DeploymentId, Path.GetFileName(CommandPath));
            }
        }

        private void Server_CommandUploadCommitted(object sender, EventArgs e)
        {
            lock (_lock)
            {
                var server = (RemoteDeployServer)sender;

                if (CheckDisposed(server)) return;

                var machine = _connectionMachines[_connectionIndex].Item2[_machineIndex];
                // Sent is raised only after the server confirms the commit; then the next machine
                // in the group is started.
                OnSent(FieldEventArgs.Create(machine));
                SendToMachine(server);
            }
        }

        private void Server_ConnectionClosed(object sender, EventArgs e)
        {
            lock (_lock)
            {
                var server = (RemoteDeployServer)sender;

                if (IsDisposed)
                {
                    CheckCancel(server);
                }
                else
                {
                    // A close while still active only disposes the server; it does not advance to
                    // the next group or complete on its own.
                    DisposeServer(server);
                }
            }
        }

        private void Server_FatalError(object sender, FatalErrorEventArgs e)
        {
            lock (_lock)
            {
                var server = (RemoteDeployServer)sender;

                if (IsDisposed)
                {
                    CheckCancel(server);
                }
                else
                {
                    Logging.Logger.Error($"{nameof(ServerCommandSender)}: Fatal error.", e.Exception);

                    // A fatal error without an exception object is wrapped from its message, so
                    // the failure can still be recorded for each machine.
                    HandleServerError(server, e.Exception ?? new Exception(e.Message));
                }
            }
        }

        private void Complete()
        {
            _done = true;
            OnCompleted(EventArgs.Empty);
        }

        /// <summary>
        /// The done flag makes Canceled fire at most once, however many server callbacks arrive
        /// after disposal, and it suppresses Canceled after Completed.
        /// </summary>
        private void CheckCancel(RemoteDeployServer server)
        {
            DisposeServer(server);

            if (!_done)
            {
                _done = true;
                OnCanceled(EventArgs.Empty);
            }
        }

        private bool CheckDisposed(RemoteDeployServer server)
        {
            if (IsDisposed)
            {
                CheckCancel(server);
                return true;
            }

            if (server.IsDisposed)
            {
                HandleServerError(server, new System.Exception("Server canceled the operation."));
                return true;
            }

            return false;
        }

        /// <summary>
        /// Marks the current machine and the rest of its group as failed, then moves to the next
        /// group. For example, in a group of three, an error with the index at 1 flags machines 1
        /// and 2, because machine 0 was already committed. Before the first Ready the index is -1,
        /// so Math.Max starts the loop at 0 and all three are flagged.
        /// </summary>
        private void HandleServerError(RemoteDeployServer server, Exception ex)
        {
            var machines = _connectionMachines[_connectionIndex].Item2;

            // Treat any unsent commands as errors and move on
            for (var i = Math.Max(_machineIndex, 0); i < machines.Count; ++i)
            {
                var machine = machines[i];
                ProblemHandler.AddProblem(machine, new CommandExceptionProblem(ex));
                OnSent(FieldEventArgs.Create(machine));
            }

            DisposeServer(server);
            ConnectToServer();
        }

        /// <summary>
        /// Skips null or already disposed servers and swallows exceptions from Dispose, so cleanup
        /// does not stop the move to the next group.
        /// </summary>
        private void DisposeServer(RemoteDeployServer server)
        {
            if (server == null || server.IsDisposed) return;

            try
            {
                server.Dispose();
            }
            catch
            { }
        }

        private bool _done;
        private int _connectionIndex;
        private readonly List<Tuple<SftpConnectionProperties, List<Machine>>> _connectionMachines
            = new List<Tuple<SftpConnectionProperties, List<Machine>>>();
        private int _machineIndex;

        private ILayerFactory LayerFactory { get; }
    }
}
