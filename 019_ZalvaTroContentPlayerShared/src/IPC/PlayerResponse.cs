/*
 * Defines the replies returned for pipe requests: an abstract base that numbers each instance from
 * a process-wide Interlocked counter, plus success and failure subclasses registered through
 * XmlInclude.
 */
using System;
using System.Threading;
using System.Xml.Serialization;

namespace ZalvaTro.ContentPlayerShared.IPC
{
    [Serializable]
    [XmlInclude(typeof(PlayerResponseSuccess))]
    [XmlInclude(typeof(PlayerResponseFailure))]
    public abstract class PlayerResponse
    {
        public int Id { get; set; }

        public PlayerResponse()
        {
            this.Id = Interlocked.Increment(ref _globalId);
        }
        private static int _globalId = 0;
    }

    [Serializable]
    public class PlayerResponseSuccess : PlayerResponse
    {
    }

    [Serializable]
    public class PlayerResponseFailure : PlayerResponse, INamedPipeMessage
    {
        /// <summary>
        /// The parameterless constructor that XmlSerializer uses to rebuild a failure reply.
        /// </summary>
        public PlayerResponseFailure() { }
        public string Message { get; set; }
    }
}
