/*
 * Names a log file and a Guid public identifier in one request.
 */
using System;

namespace ZalvaTro.WebServicesShared
{
    public class ProcessLogRequest
    {
        public string FileName { get; set; }
        public Guid PublicId { get; set; }
    }
}
