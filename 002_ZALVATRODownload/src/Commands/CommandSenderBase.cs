/*
 * Shared plumbing for command senders: argument checks and optional attribute encryption at
 * construction, the four progress events, a lock shared with derived classes, and the lifecycle of
 * the temporary command file. Derived senders write one file per machine with CreateCommandFile,
 * keep its path in CommandPath, and call DisposeCommandFile before the next machine and at
 * disposal, so only one path is tracked at a time.
 */
using ContentManager.DataModel;
using ContentManager.Util;
using static Logging;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;

namespace ZalvaTro.Download.Commands
{
    /// <summary>
    /// Base class for command senders
    ///
    /// CommandSender - Sends commands to playhers managed by the CM server.
    /// LocalCommandSender - Sends commands directly to players connected to shared folders.
    /// </summary>
    public abstract class CommandSenderBase : IDisposable
    {
        /// <summary>
        /// Protected so that derived senders serialize their state changes and event raising on the
        /// same monitor that disposal uses.
        /// </summary>
        protected readonly object _lock = new object();

        public event EventHandler Completed;

        protected virtual void OnCompleted(EventArgs e)
        {
            Completed?.Invoke(this, e);
        }

        public event EventHandler Canceled;

        protected virtual void OnCanceled(EventArgs e)
        {
            Canceled?.Invoke(this, e);
        }

        public event EventHandler<FieldEventArgs<CommandSendInfo>> Sending;

        protected virtual void OnSending(FieldEventArgs<CommandSendInfo> e)
        {
            Sending?.Invoke(this, e);
        }

        /// <summary>
        /// Derived senders raise Sent after each machine attempt, including failed ones, so
        /// listeners can follow progress machine by machine.
        /// </summary>
        public event EventHandler<FieldEventArgs<Machine>> Sent;

        protected virtual void OnSent(FieldEventArgs<Machine> e)
        {
            Sent?.Invoke(this, e);
        }

        protected string CommandPath { get; set; }

        protected CommandProblemHandler ProblemHandler { get; }

        /// <summary>
        /// Throws ArgumentNullException for a null machine list, command list or problem handler.
        /// </summary>
        protected CommandSenderBase(IEnumerable<Machine> machines, IEnumerable<PlayerCommand> commands, bool encrypt, CommandProblemHandler problemHandler)
        {
            Machines = machines ?? throw new ArgumentNullException("machines");

            if (commands == null)
            {
                throw new ArgumentNullException("commands");
            }

            if (encrypt)
            {
                // Encrypting the attributes in this manner, using the same encryption
                // used in the player facilitates sending unencrypted commands on this machine
                // later.
                foreach (var command in commands)
                {
                    PlayerCommand.EncryptAttributes(command);
                }
            }

            Commands = commands;

            ProblemHandler = problemHandler ?? throw new ArgumentNullException("problemHandler");
        }

        protected bool IsDisposed { get; private set; }
        public IEnumerable<Machine> Machines { get; }
        protected IEnumerable<PlayerCommand> Commands { get; }

        /// <summary>
        /// Applies the machine-specific implicit attributes to each command, serializes the list as
        /// XML into a new temp-folder file named from the next serial, and returns its full path.
        /// The caller owns the file and must delete it, normally by storing the path in
        /// CommandPath.
        /// </summary>
        protected static string CreateCommandFile (Machine machine, IEnumerable<PlayerCommand> commands)
        {
            var commandList = commands.ToList();

            foreach (var command in commandList)
            {
                command.SetImplicitAttributes(machine);
            }

            var fileName = PlayerCommand.CommandFileName(NextCommandSerial);
            var returnValue = Path.Combine(Path.GetTempPath(), fileName);

            using (var stream = File.CreateText(returnValue))
            {
                new XmlSerializer<List<PlayerCommand>>().ToTextWriter(commandList, stream);
            }

            return returnValue;
        }

        /// <summary>
        /// Takes and clears CommandPath under the lock, then deletes the file outside the lock, so
        /// a second call finds nothing to delete. Delete failures are logged and swallowed.
        /// </summary>
        protected void DisposeCommandFile()
        {
            string commandFileLocation;

            lock (_lock)
            {
                commandFileLocation = CommandPath;
                CommandPath = null;
            }

            try
            {
                if (!string.IsNullOrEmpty(commandFileLocation)) File.Delete(commandFileLocation);
            }
            catch (Exception x)
            {
                Logger.Error("Error cleaning up command file.", x);
            }
        }

        /// <summary>
        /// Seeded from the current UTC ticks and advanced with Interlocked.Increment, so each call
        /// in the process yields a new, larger number, even across threads.
        /// </summary>
        private static long _commandSerial = DateTime.UtcNow.Ticks;

        private static long NextCommandSerial
        {
            get
            {
                return System.Threading.Interlocked.Increment(ref _commandSerial);
            }
        }

        /// <summary>
        /// IDisposable implementation - free resources.
        ///
        /// Override the protected virtual Dispose(bool) method if necessary in any derived classes, instead of this
        /// method.
        ///
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// Only the first call does any work, and the command file is deleted only when disposing
        /// is true.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            lock (_lock)
            {
                if (!IsDisposed)
                {
                    if (disposing)
                    {
                        DisposeCommandFile();
                    }

                    IsDisposed = true;
                }
            }
        }
    }
}
