using System;
using System.Xml.Serialization;

namespace ContentManager.DataModel;

/// <summary>
/// A serializable class that contains all the data necessary for SignageServer to
/// replicate a remote deployment.  This includes catalog data, the content manifest, and any
/// uploadable server attributes.
/// </summary>
[Serializable]
public class SftpDeploymentData : IDeploymentDataContainer
{
    /// <summary>
    /// Gets or sets catalog data groups
    /// </summary>
    [XmlElement("DeploymentData")]
    public DeploymentData Deployment
    {
        get => _deploymentData;
        set => _deploymentData = value;
    }

    private ContentManifestOptions _manifestOptions = new();

    /// <summary>
    /// Gets or sets content manifest creation options.
    /// </summary>
    public ContentManifestOptions ManifestOptions
    {
        get => _manifestOptions;
        // A null assigned here, for example from XML, is replaced with default options, so
        // ManifestOptions is never null.
        set => _manifestOptions = value ?? new ContentManifestOptions();
    }

    /// <summary>
    /// Gets or sets the manifest for all items in this deployment (except macros, at present).
    /// </summary>
    public ContentManifest ContentManifest
    {
        get => _contentManifest;
        set => _contentManifest = value;
    }

    /// <summary>
    /// Gets or sets deployment attribute values.
    /// </summary>
    public DeploymentAttributes DeploymentAttributes
    {
        get => _deploymentAttributes;
        set => _deploymentAttributes = value;
    }

    private DeploymentData _deploymentData;
    private ContentManifest _contentManifest;
    private DeploymentAttributes _deploymentAttributes;

    /// <summary>
    /// Constructs a new instance of SftpDeploymentData.
    /// </summary>
    public SftpDeploymentData()
    {
    }
}
