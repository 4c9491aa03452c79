/*
 * Delivers the command batch to share-connected machines one at a time by copying a per-machine
 * XML command file into each machine's deployment folder. Send picks the next machine under the
 * shared lock and hands the copy to the thread pool. That task records any failure, raises Sent
 * and calls Send again, so each copy finishes before the next starts, and Completed fires after
 * the last machine.
 */
using ContentManager.DataModel;
using ContentManager.Util;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace ZalvaTro.Download.Commands
{
    /// <summary>
    /// Sends commands to machines connected to shared folders
    ///
    /// Usage: Create an instance of the class, attach event handlers, and call Send
    /// </summary>
    internal class LocalCommandSender : CommandSenderBase
    {
        /// <summary>
        /// Passes false for encryption, so the commands are sent with their attributes as received.
        /// </summary>
        public LocalCommandSender(IEnumerable<Machine> machines, IEnumerable<PlayerCommand> commands, CommandProblemHandler problemHandler) : base(machines, commands, false, problemHandler)
        {
        }

        /// <summary>
        /// Send Commands to Machines (asynchronous)
        /// </summary>
        public void Send()
        {
            CommandSendInfo info;

            lock (_lock)
            {
                // Deletes the previous machine's file first, so each step leaves at most one
                // temporary file behind.
                DisposeCommandFile();

                // After disposal the chain stops at its next step and reports Canceled instead of
                // Completed.
                if (IsDisposed)
                {
                    OnCanceled(EventArgs.Empty);
                    return;
                }

                // The index starts at -1, so the first call selects machine 0. Count and ElementAt
                // enumerate Machines again on every step.
                _machineIndex++;

                if (_machineIndex < Machines.Count())
                {
                    var machine = Machines.ElementAt(_machineIndex);
                    info = new CommandSendInfo(machine, Commands);
                    OnSending(FieldEventArgs.Create(info));

                    Task.Run(() => SendCommandDirectly(info));
                }
                else
                {
                    OnCompleted(EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Any failure while building or copying the file becomes a CommandExceptionProblem for
        /// this machine. Sent is raised either way, and then the next machine is started.
        /// </summary>
        private void SendCommandDirectly(CommandSendInfo sendInfo)
        {
            var machine = sendInfo.Machine;

            try
            {
                SendUsingFile(sendInfo);
            }
            catch (Exception ex)
            {
                ProblemHandler.AddProblem(machine, new CommandExceptionProblem(ex));
            }

            OnSent(FieldEventArgs.Create(machine));

            // Async recursion
            Send();
        }

        private void SendUsingFile(CommandSendInfo sendInfo)
        {
            var machine = sendInfo.Machine;
            // Storing the path in CommandPath lets the next Send, or disposal, delete the temp
            // file.
            var source = CommandPath = CreateCommandFile(machine, sendInfo.Commands);
            var destination = IO.ChangeDirectory(source, ContentManager.DataModel.Deployment.NewDeploymentPath(machine));

            // Only Custom machines with a user name open an authenticated connection to the share
            // before copying.
            if (machine.DeploymentType == MachineDeploymentType.Custom && !string.IsNullOrEmpty(machine.UserName))
            {
                // A connection failure is only logged, and only when the error code calls for it.
                // The copy is still attempted, and any copy failure becomes the machine's problem.
                ConnectToMachine(machine, Path.GetDirectoryName(destination));
            }

            // Commit the file - copy into place.
            using (var destinationStream = new FileStream(destination, FileMode.Create, FileAccess.Write, FileShare.None))
            using (var sourceStream = new FileStream(source, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                sourceStream.CopyTo(destinationStream);
            }
        }

        private static void ConnectToMachine(Machine machine, string dir)
        {
            var resource = new NETRESOURCE
            {
                RType = 1,
                LocalName = string.Empty,
                Provider = string.Empty,
                RemoteName = dir
            };

            var result = Net.WNetAddConnection2(resource, machine.Password, machine.UserName, 0);

            if(Net.ShouldLogNetError(result))
            {
                Logging.Logger.Warn("LanLayer->WNetAddConnection2 failed with error code " + result + " Path: \"" + dir + "\"",
                    new System.ComponentModel.Win32Exception(result));
            }
        }

        #region Data members

        private int _machineIndex = -1;

        #endregion
    }
}
