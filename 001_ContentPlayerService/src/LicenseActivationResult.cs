using ZALVATRO.DeviceManagement.Interface;
namespace ContentPlayerService
{
	/// <summary>
	/// Represents the outcome of a specific license activation operation.
	/// </summary>
	internal class LicenseActivationResult
	{
		/// <summary>
		/// Creates a new <see cref="LicenseActivationResult"/>
		/// that represents a success.
		/// </summary>
		/// <returns>The activation result representing a success.</returns>
		public static LicenseActivationResult CreateSuccess()
		{
			// Success never carries a message, so its ErrorMessage is null. Fail and Error keep
			// whatever message the caller passes, including null.
			return new LicenseActivationResult(
					LicenseActivationResultKind.Success, null);
		}

		/// <summary>
		/// Creates a new <see cref="LicenseActivationResult"/>
		/// that represents a failure.
		/// </summary>
		/// <param name="message">A message describing the failure.</param>
		/// <returns>The activation result representing a failure.</returns>
		public static LicenseActivationResult CreateFail(string message)
		{
			return new LicenseActivationResult(
					LicenseActivationResultKind.Fail, message);
		}

		/// <summary>
		/// Creates a new <see cref="LicenseActivationResult"/>
		/// that represents a failure caused by an error.
		/// </summary>
		/// <param name="message">A message describing the
		/// error that caused the failure.</param>
		/// <returns>The activation result representing a failure
		/// caused by an error.</returns>
		public static LicenseActivationResult CreateError(string message)
		{
			return new LicenseActivationResult(
					LicenseActivationResultKind.Error, message);
		}

		/// <summary>
		/// Constructor.
		/// </summary>
		private LicenseActivationResult(
				LicenseActivationResultKind kind, string message)
		{
			// The constructor is private, so results come only from the three factory methods and
			// Kind is always one of their three values.
			Kind = kind;
			ErrorMessage = message;
		}

		/// <summary>
		/// Gets the kind of activation result.
		/// </summary>
		public LicenseActivationResultKind Kind { get; }

		/// <summary>
		/// Gets the error message associated with this result, if any.
		/// </summary>
		public string ErrorMessage { get; }
	}
}
