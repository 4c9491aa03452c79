/*
 * Holds one fatal error with a fixed id, message and optional dynamic URL path; only its time,
 * When, can be changed after construction.
 */
using System;

namespace Signage.Contents
{
    public class FatalErrorInfo
    {
        public Guid Id { get; }
        public DateTime When { get; set; }
        public string Message { get; }
        public string? DynamicUrlPath { get; }

        public FatalErrorInfo(Guid id, DateTime when, string message, string? dynamicUrlPath = null)
        {
            Id = id;
            When = when;
            Message = message;
            DynamicUrlPath = dynamicUrlPath;
        }
    }
}
