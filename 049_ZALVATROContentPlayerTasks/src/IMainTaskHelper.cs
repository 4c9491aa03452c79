/*
 * Hooks for the main task: creating a drive detector and a certificate repository, rebooting, and
 * restarting the service.
 */
using ZALVATRO.DeviceManagement;

namespace ZALVATRO.ContentPlayerTasks
{
  public interface IMainTaskHelper
  {
    DriveDetector CreateDriveDetector();
    void Reboot();
    void RestartService();
    ICloudLicenseCertificateRepository CreateCertRepo();
  }
}
