/*
 * Holds the base address, token container and company id for cloud access.
 */
using ZalvaTro.Base;
using System;

namespace ContentManager.UI.Shared.Settings;

public class CloudAccessSettings
{
    public string? BaseUrl { get; set; }
    public IAccessTokenContainer? TokenContainer { get; set; }
    public Guid CompanyId { get; set; }
}
