/*
 * Holds the pipe name that HSP sends in its initialization request. HspContainerService stores the
 * latest one and opens every outgoing request on that pipe. Create throws ArgumentException when
 * the "pipeName" string is absent, and the service turns that into a failed reply to HSP.
 */
using System;
using System.Text.Json;
using ContentManager.Util;

namespace ZALVATRO.WpfPlayerPreview.Hsp;

/// <summary>
/// The initialization data sent by the HSP container process.
/// </summary>
internal class HspInitialization : HspContainerRequest
{
    private HspInitialization(string pipeName)
    {
        PipeName = pipeName;
    }

    public string PipeName { get; }

    internal static HspInitialization Create(JsonElement element)
    {
        if (element.TryGetString("pipeName", out string pipeName))
        {
            return new HspInitialization(pipeName);
        }

        throw new ArgumentException(
            $"{nameof(HspInitialization)}: JSON did not contain pipeName key.");
    }

    public override string ToString()
    {
        return "Initialization data.";
    }
}
