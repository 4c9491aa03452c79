namespace ZALVATRO.WpfPlayerPreview;

/// <summary>
/// JSON entity serialized on the players' REST API version endpoint.
/// </summary>
public class WebApplicationVersion
{
    /// <summary>
    /// Bound from the JSON body; stays null if the response lacks the field.
    /// </summary>
    public string Version { get; set; }
}
