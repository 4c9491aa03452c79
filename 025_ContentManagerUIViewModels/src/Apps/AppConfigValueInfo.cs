/*
 * Holds a configuration value with the fallback value and the source it would come from. The
 * constructor takes the fallback value before the fallback source, and all three fields are set
 * only there.
 */
namespace ContentManager.UI.ViewModels.Apps;

public class AppConfigValueInfo {
    public readonly string? CurrentValue;
    public readonly string? FallbackSource;
    public readonly string? FallbackValue;

    public AppConfigValueInfo(string? currentValue, string? fallbackValue, string? fallbackSource) {
        CurrentValue = currentValue;
        FallbackValue = fallbackValue;
        FallbackSource = fallbackSource;
    }
}
