/*
 * Lists the target properties that a CSV column can be mapped onto, with None as the default.
 */
namespace ContentManager.Loader;

public enum PlayerMappedProperty
{
    None,
    Name,
    ParentLocation,
    ContentScalingBehavior,
    DeleteUnusedContent,
    DeploymentId,
    DeploymentType,
    DisplayId,
    DisplayType,
    Port,
    VariableName,
    VariableValue,
    VariableColumn
}
