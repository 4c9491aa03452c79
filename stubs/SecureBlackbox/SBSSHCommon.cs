// Stand-in for SecureBlackbox's SSH tunnel classes (not served by any registry). A tunnel list joins an SSH client
// to the subsystem tunnels (here: SFTP) that run over its connection.
using System.Collections.Generic;
using SBSSHClient;

namespace SBSSHCommon
{
    public class TElSSHTunnelList
    {
        private readonly List<TElSubsystemSSHTunnel> _tunnels = new List<TElSubsystemSSHTunnel>();

        /// <summary>
        /// The client whose connection the tunnels use; set when the list is given to a client.
        /// </summary>
        internal TElSSHClient Owner { get; set; }

        internal IEnumerable<TElSubsystemSSHTunnel> Tunnels
        {
            get
            {
                lock (_tunnels)
                {
                    return _tunnels.ToArray();
                }
            }
        }

        internal void Add(TElSubsystemSSHTunnel tunnel)
        {
            lock (_tunnels)
            {
                if (!_tunnels.Contains(tunnel))
                {
                    _tunnels.Add(tunnel);
                }
            }
        }

        internal void Remove(TElSubsystemSSHTunnel tunnel)
        {
            lock (_tunnels)
            {
                _tunnels.Remove(tunnel);
            }
        }
    }

    public class TElSubsystemSSHTunnel
    {
        private TElSSHTunnelList _tunnelList;

        public TElSSHTunnelList TunnelList
        {
            get { return _tunnelList; }
            set
            {
                _tunnelList?.Remove(this);
                _tunnelList = value;
                _tunnelList?.Add(this);
            }
        }

        /// <summary>
        /// The SFTP client using this tunnel, told when the SSH connection opens and closes.
        /// </summary>
        internal ITunnelUser User { get; set; }
    }

    internal interface ITunnelUser
    {
        void ConnectionOpened(Renci.SshNet.SftpClient client);
        void ConnectionClosed();
    }
}
