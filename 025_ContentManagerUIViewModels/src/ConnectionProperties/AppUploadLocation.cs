/*
 * Where an app is uploaded: a cloud target (zero), upload location, or other.
 */
namespace ContentManager.UI.ViewModels.ConnectionProperties;

public enum AppUploadLocation
{
   ZALVATROCloud = 0,
   UploadLocation,
   Other
}
