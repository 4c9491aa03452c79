using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using ContentManager.Util;
using static Logging;

namespace ContentManager.DataModel;

/// <summary>
/// Provides a utility for validating deployments.
/// </summary>
public static class DeploymentValidator
{
    /// <summary>
    /// Validates the supplied raw deployment data, repairing as necessary.
    /// </summary>
    /// <typeparam name="T">Deployment type</typeparam>
    /// <param name="deploymentDataText">XML data</param>
    /// <returns></returns>
    public static T ValidateDeploymentFromString<T>(string deploymentDataText) where T:IDeploymentDataContainer
    {
        var serializer = new LenientXmlSerializer<T>();
        try
        {
            T deployment;
            try
            {
                // Only InvalidOperationException, which XmlSerializer throws for bad or unknown
                // data, leads to a repair attempt. Other exceptions propagate.
                deployment = serializer.FromString(deploymentDataText);
            }
            catch (InvalidOperationException ex)
            {
                Logger.Warn("Deployment is either invalid or incompatible with current version. Will attempt to remove incompatible items.", ex);
                // The text is parsed again, this time as a tree. Badly formed XML throws
                // XmlException here, and it is not caught.
                deployment = RemoveIncompatibleItems(XDocument.Parse(deploymentDataText), serializer);
            }

            return deployment;
        }
        finally
        {
            (serializer as IDisposable)?.Dispose();
        }
    }

    /// <summary>
    /// Validates raw deployment data contained in the specified file, repairing as necessary.
    /// </summary>
    /// <typeparam name="T">Deployment type</typeparam>
    /// <param name="deploymentDataFilePath">File path</param>
    /// <returns></returns>
    public static T ValidateDeploymentFromFile<T>(string deploymentDataFilePath) where T:IDeploymentDataContainer
    {
        var serializer = new LenientXmlSerializer<T>();
        try
        {
            T deployment;
            try
            {
                deployment = serializer.FromFile(deploymentDataFilePath, null);
            }
            catch (InvalidOperationException ex)
            {
                Logger.Warn("Deployment is either invalid or incompatible with current version. Will attempt to remove incompatible items.", ex);
                deployment = RemoveIncompatibleItems(XDocument.Load(deploymentDataFilePath), serializer);
            }

            return deployment;
        }
        finally
        {
            (serializer as IDisposable)?.Dispose();
        }
    }

    /// <summary>
    /// Validates raw deployment data contained in the specified stream, repairing as necessary.
    /// </summary>
    /// <typeparam name="T">Deployment type</typeparam>
    /// <param name="deploymentDataStream">XML stream compatible with the deployment type and TextReader</param>
    /// <returns></returns>
    public static T ValidateDeploymentFromStream<T>(Stream deploymentDataStream) where T:IDeploymentDataContainer
    {
        var serializer = new LenientXmlSerializer<T>();
        try
        {
            T deployment;
            try
            {
                deployment = serializer.FromStream(deploymentDataStream);
            }
            catch (InvalidOperationException ex)
            {
                Logger.Warn("Deployment is either invalid or incompatible with current version. Will attempt to remove incompatible items.", ex);
                // The first attempt has read the stream, so it is rewound before reloading.
                deploymentDataStream.Seek(0, SeekOrigin.Begin);
                deployment = RemoveIncompatibleItems(XDocument.Load(deploymentDataStream), serializer);
            }

            return deployment;
        }
        finally
        {
            (serializer as IDisposable)?.Dispose();
        }
    }

    /// <summary>
    /// Drops every Content element whose "type" attribute names no type in the Content namespace of
    /// this assembly, then deserializes again. If that still fails, it throws InvalidDataException.
    /// </summary>
    private static T RemoveIncompatibleItems<T>(XDocument deploymentDoc, LenientXmlSerializer<T> serializer) where T:IDeploymentDataContainer
    {
        T deployment = default;

        // first pass: find and remove bad content items
        var contentElements = deploymentDoc.Descendants("Content").Select(el => el);
        var contentType = typeof(Content);
        var currentAsm = Assembly.GetAssembly(contentType);
        // This is the namespace of Content plus a trailing dot, so a type attribute of
        // "ExcelContent" resolves to the full name in that namespace.
        var prefix = contentType.FullName.Substring(0, contentType.FullName.LastIndexOf(".") + 1);

        // The sequence is copied first, because removing elements while enumerating Descendants
        // would break the iteration.
        foreach (var contentEl in contentElements.ToList())
        {
            foreach (var attr in contentEl.Attributes())
            {
                if (attr.Name.LocalName == "type")
                {
                    // check the type of the content by name
                    var typeName = prefix + attr.Value;
                    var type = currentAsm.GetType(typeName);

                    // A Content element with no type attribute is kept. Only names that fail to
                    // resolve are removed.
                    if (type == null)
                    {
                        Logger.Warn("Unsupported content type \"" + typeName + "\". Removing item from deployment.");
                        contentEl.Remove();
                    }

                    // Only the first "type" attribute is checked. The break also stops reading the
                    // attributes of an element that was just removed.
                    break;
                }
            }
        }

        // re-serialize the loaded xml to pass back from the method
        try
        {
            deployment = serializer.FromString(deploymentDoc.ToString());
        }
        catch (Exception ex)
        {
            Logger.Warn("Unable to process deployment.", ex);
            throw new InvalidDataException("Unable to process deployment.", ex);
        }

        return deployment;
    }
}
