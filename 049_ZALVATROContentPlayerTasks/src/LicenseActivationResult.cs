/*
 * Holds the outcome of a license activation. The constructor is private, so results come only from
 * the three factories: success carries a null message, while fail and error carry the message they
 * are given.
 */
using ZALVATRO.DeviceManagement.Interface;

namespace ZALVATRO.ContentPlayerTasks
{
    class LicenseActivationResult
    {
        private LicenseActivationResult(LicenseActivationResultKind kind, string message)
        {
            Kind = kind;
            ErrorMessage = message;
        }

        public LicenseActivationResultKind Kind { get; }

        public string ErrorMessage { get; }

        public static LicenseActivationResult CreateSuccess() => new LicenseActivationResult(LicenseActivationResultKind.Success, null);

        public static LicenseActivationResult CreateFail(string message) => new LicenseActivationResult(LicenseActivationResultKind.Fail, message);

        public static LicenseActivationResult CreateError(string message) => new LicenseActivationResult(LicenseActivationResultKind.Error, message);
    }
}
