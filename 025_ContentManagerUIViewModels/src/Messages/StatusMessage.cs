/*
 * Pairs a Guid with status text; the one-argument constructor sets AddStatus false and leaves
 * Status null.
 */
using System;

namespace ContentManager.UI.ViewModels.Messages;

public class StatusMessage
{
    public StatusMessage(Guid id, string status)
    {
        AddStatus = true;
        Id = id;
        Status = status;
    }

    public StatusMessage(Guid id)
    {
        AddStatus = false;
        Id = id;
    }

    public bool AddStatus { get; }

    public Guid Id { get; }

    public string Status { get; }
}
