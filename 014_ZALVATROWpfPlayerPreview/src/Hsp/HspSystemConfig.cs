/*
 * Edits the SystemConfig XML that configures HSP's cloud download client. The constructor loads
 * the file at the given path when it exists and parses; otherwise it loads a copy embedded in the
 * assembly. Properties read and write elements directly under the root through three path helpers:
 * Child throws on a missing element, MaybeChild returns null and GetOrCreateChild adds missing
 * elements. Nothing touches disk until Save writes the edited tree.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;

namespace ZALVATRO.WpfPlayerPreview.Hsp;

internal class HspSystemConfig
{
    private readonly XElement _doc;
    
    private const string CloudBaseUrlElementName = "CloudBaseUrl";
    private const string CloudHostsElementName = "CloudHosts";
    private const string StringElementName = "string";
    
    public HspSystemConfig(string path)
    {
        _doc = LoadFromFile(path) ?? LoadFromResource();
    }

    private static XElement LoadFromFile(string path)
    {
        try
        {
            if (System.IO.File.Exists(path))
            {
                using var stream = System.IO.File.OpenText(path);
                return XElement.Load(stream);
            }
            return null;
        }
        catch (Exception e)
        {
            // A parse error is logged and yields null, so the embedded default is used instead of
            // construction failing.
            Logging.Logger.Error($"{nameof(HspSystemConfig)}: could not parse existing SystemConfig XML at {path}."
                + $"Using default config instead.", e);
            return null;
        }
    }

    private static XElement LoadFromResource()
    {
        using var stream = Assembly.GetExecutingAssembly().GetManifestResourceStream("ZALVATRO.WpfPlayerPreview.Hsp.HspSystemConfig.xml")
            ?? throw new InvalidOperationException("ZALVATRO.WpfPlayerPreview.Hsp.HspSystemConfig.xml resource not found in assembly.");
        return XElement.Load(stream);
    }

    /// <summary>
    /// Walks the names in order from container, e.g. LoggerConfig, then Logger, then Level, and
    /// throws at the first missing one.
    /// </summary>
    private static XElement Child(XElement container, params string[] names)
    {
        return names.Aggregate(container, (current, name) =>
            current.Element(name) ?? throw new InvalidOperationException($"{name} element not found in container {container}."));
    }
    
    /// <summary>
    /// Returns null as soon as a step is missing, so getters can report an absent setting without
    /// throwing.
    /// </summary>
    private static XElement MaybeChild(XElement container, params string[] names)
    {
        XElement current = container;
        foreach (var name in names)
        {
            current = current.Element(name);
            if (current is null)
            {
                break;
            }
        }
        return current;
    }
    
    /// <summary>
    /// Creates any missing step along the path, so a setter works even on a config that lacks the
    /// element.
    /// </summary>
    private static XElement GetOrCreateChild(XElement container, params string[] names)
    {
        XElement current = container;
        foreach (var name in names)
        {
            var next = current.Element(name);
            if (next is null)
            {
                next = new XElement(name);
                current.Add(next);
            }
            current = next;
        }
        return current;
    }

    public string LoggerLevel
    {
        get => LoggerLevelElement.Value;
        set => LoggerLevelElement.Value = value;
    }
    
    private XElement LoggerLevelElement => Child(_doc, "LoggerConfig", "Logger", "Level");

    public string CloudBaseUrl
    {
        get => MaybeChild(_doc, CloudBaseUrlElementName)?.Value;
        set => GetOrCreateChild(_doc, CloudBaseUrlElementName).Value = value;
    }

    public IEnumerable<string> CloudHosts
    {
        // Yields null rather than an empty sequence when CloudHosts is absent.
        get => MaybeChild(_doc, CloudHostsElementName)?.Elements(StringElementName)
                                                      .Select(xe => xe.Value);
        set
        {
            XElement cloudHostsElement = GetOrCreateChild(_doc, CloudHostsElementName);
            // RemoveAll clears both child elements and attributes before the new list is written.
            // Duplicates are dropped, e.g. [a, b, a] becomes two string elements, and a null value
            // leaves the element empty.
            cloudHostsElement.RemoveAll();
            if (value is not null)
            {
                cloudHostsElement.Add(value.Distinct().Select(s
                    => new XElement(StringElementName, s)));
            }
        }
    }

    public void Save(System.IO.TextWriter writer)
    {
        _doc.Save(writer);
    }
}
