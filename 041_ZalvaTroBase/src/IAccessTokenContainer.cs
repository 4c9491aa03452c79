namespace ZalvaTro.Base;

/// <summary>
/// This is intended for use with ILoggingProviders that can optionally contain
/// customer-specific logger implementations. To use this from common code, the
/// implementing type should have a public, non-static AccessToken property.
/// </summary>
public interface IAccessTokenContainer {
	#region Public Properties

	/// <summary>
	/// Common code reads this token to select a customer-specific logger implementation.
	/// </summary>
	string? AccessToken { get; }

	#endregion
}
