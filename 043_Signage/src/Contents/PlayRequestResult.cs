/*
 * Whether a play request starts now or waits.
 */
namespace Signage.Contents {
	public enum PlayRequestResult {
		Start,
		Wait
	}
}
