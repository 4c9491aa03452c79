using System;

namespace ContentManager.UI.Utilities;

/// <summary>
/// An error entry of a player's runtime log: a RuntimeMessage written under a "RuntimeError"
/// element.
/// </summary>
[Serializable]
public class RuntimeError : RuntimeMessage
{
}
