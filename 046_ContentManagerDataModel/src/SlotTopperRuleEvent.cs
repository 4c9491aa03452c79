/*
 * Rule events: jackpot hit, meter threshold hit, lost contact.
 */
namespace ContentManager.DataModel {

	public enum SlotTopperRuleEvent {
		JackpotHit,
		MeterThresholdHit,
		LostContact,
	}
}
