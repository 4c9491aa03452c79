/*
 * Runs one command batch against a set of machines in two stages: Lan and Custom machines first
 * through a LocalCommandSender, then Sftp machines through a ServerCommandSender. Both inner
 * senders get the same CommandProblemHandler, so failures from either stage are found through
 * ProblemFor. The inner senders' Sending, Sent and Canceled events are passed outward, and their
 * Completed events either start the next stage or complete this sender. A done flag guarded by the
 * shared lock, together with Monitor.Pulse on completion or cancel, lets UploadSynchronously block
 * the caller until the batch ends.
 */
using ContentManager.DataModel;
using ContentManager.Util;
using ZalvaTro.Download.Layers;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ZalvaTro.Download.Commands
{
    /// <summary>
    /// Sends commands to players managed by ContentManager Server or directly.
    ///
    /// Usage: Create an instance of the class, attach event handlers, and call UploadAsynchronously
    /// </summary>
    public class CommandSender : CommandSenderBase
    {
        /// <summary>
        /// Passing true makes the base constructor encrypt the command attributes here; the inner
        /// senders receive these same commands with encryption turned off.
        /// </summary>
        public CommandSender(IEnumerable<Machine> machines, IEnumerable<PlayerCommand> commands, ILayerFactory layerFactory) : base(
            machines, commands, true, new CommandProblemHandler())
        {
            LayerFactory = layerFactory;
        }

        public void UploadSynchronously()
        {
            UploadSynchronously(TimeSpan.FromSeconds(90));
        }

        /// <summary>
        /// The caller holds the lock while starting the upload, and Monitor.Wait releases it so
        /// completion callbacks on other threads can enter Complete or Cancel, which set the flag
        /// and pulse. If the batch already finished inside UploadAsynchronously, the flag is set
        /// and no wait happens. A wait that ends by timeout leaves the flag clear and throws
        /// ApplicationException, with no retry.
        /// </summary>
        public void UploadSynchronously(TimeSpan timeout)
        {
            lock (_lock)
            {
                UploadAsynchronously();

                while (!_done)
                {
                    System.Threading.Monitor.Wait(_lock, timeout);

                    if (!_done)
                    {
                        throw new System.ApplicationException("Operation timed out.");
                    }
                }
            }
        }

        /// <summary>
        /// Send Commands to Machines
        ///
        /// Usage: Create an instance of the class, attach event handlers, and call UploadAsynchronously
        /// </summary>
        public void UploadAsynchronously()
        {
            lock (_lock)
            {
                // Cleared so that a repeated upload waits again instead of seeing the previous
                // run's completion.
                _done = false;

                var machinesForLocalSend = new List<Machine>();
                var machinesForServerSend = new List<Machine>();

                // Lan and Custom machines are written straight to their shares; Sftp machines go
                // through the deployment server; any other type is logged and gets no problem
                // entry and no Sent event.
                foreach (var machine in Machines)
                {
                    if (machine.DeploymentType == MachineDeploymentType.Lan
                        || machine.DeploymentType == MachineDeploymentType.Custom)
                    {
                        machinesForLocalSend.Add(machine);
                    }
                    else if (machine.DeploymentType == MachineDeploymentType.Sftp)
                    {
                        machinesForServerSend.Add(machine);
                    }
                    else
                    {
                        Logging.Logger.Info(
                            $"Unsupported deployment type {machine.DeploymentType} for machine {machine}. Ignoring.");
                    }
                }

                // The server machines are stored only when a local stage runs, so
                // LocalSender_Completed can start the server stage afterwards. With no local
                // machines the server stage starts at once, and with neither kind the batch
                // completes immediately.
                if (machinesForLocalSend.Count > 0)
                {
                    _serverMachines = machinesForServerSend;
                    UploadLocal(machinesForLocalSend);
                }
                else if (machinesForServerSend.Count > 0)
                {
                    UploadServer(machinesForServerSend);
                }
                else
                {
                    Complete();
                }
            }
        }

        /// <summary>
        /// Complete and Cancel both end the run: they set the flag, wake any synchronous waiter,
        /// then raise the outward event while still holding the lock.
        /// </summary>
        private void Complete()
        {
            lock (_lock)
            {
                _done = true;
                System.Threading.Monitor.Pulse(_lock);
                OnCompleted(EventArgs.Empty);
            }
        }

        private void Cancel()
        {
            lock (_lock)
            {
                _done = true;
                System.Threading.Monitor.Pulse(_lock);
                OnCanceled(EventArgs.Empty);
            }
        }

        private void UploadLocal(IEnumerable<Machine> machines)
        {
            _localSender = new LocalCommandSender(machines, Commands, ProblemHandler);
            _localSender.Sending += Sender_Sending;
            _localSender.Sent += Sender_Sent;
            _localSender.Canceled += Sender_Canceled;
            _localSender.Completed += LocalSender_Completed;
            _localSender.Send();
        }

        /// <summary>
        /// Runs when the local stage finishes; it continues with the stored server machines if
        /// there are any, otherwise it completes.
        /// </summary>
        private void LocalSender_Completed(object sender, EventArgs e)
        {
            lock (_lock)
            {
                if (_serverMachines != null && _serverMachines.Any())
                {
                    UploadServer(_serverMachines);
                }
                else
                {
                    Complete();
                }
            }
        }

        private void Sender_Sent(object sender, FieldEventArgs<Machine> e)
        {
            OnSent(e);
        }

        private void Sender_Sending(object sender, FieldEventArgs<CommandSendInfo> e)
        {
            OnSending(e);
        }

        /// <summary>
        /// Cancellation of either inner sender ends the whole batch, and no later stage runs.
        /// </summary>
        private void Sender_Canceled(object sender, EventArgs e)
        {
            Cancel();
        }

        private void UploadServer(IEnumerable<Machine> machines)
        {
            _serverSender = new ServerCommandSender(machines, Commands, ProblemHandler, LayerFactory);
            _serverSender.Sending += Sender_Sending;
            _serverSender.Sent += Sender_Sent;
            _serverSender.Canceled += Sender_Canceled;
            _serverSender.Completed += ServerSender_Completed;
            _serverSender.Send();
        }

        private void ServerSender_Completed(object sender, EventArgs e)
        {
            Complete();
        }

        public CommandProblem ProblemFor(Machine machine)
        {
            return ProblemHandler.ProblemFor(machine);
        }

        /// <summary>
        /// Disposing the inner senders makes them raise Canceled at their next step, which reaches
        /// Cancel here. The base call then deletes any command file this instance holds and marks
        /// it disposed.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            lock (_lock)
            {
                if (!IsDisposed)
                {
                    if (_localSender != null)
                    {
                        _localSender.Dispose();
                        _localSender = null;
                    }

                    if (_serverSender != null)
                    {
                        _serverSender.Dispose();
                        _serverSender = null;
                    }
                }
            }

            // Invoke base class implementation.
            base.Dispose(disposing);
        }

        private bool _done;
        private IEnumerable<Machine>  _serverMachines;
        private LocalCommandSender _localSender;
        private ServerCommandSender _serverSender;
        private ILayerFactory LayerFactory { get; }
    }
}
