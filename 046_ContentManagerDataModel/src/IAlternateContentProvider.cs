/*
 * Links to alternate and fallback content by id string, each with its own play-behavior forwarding
 * flag.
 */
namespace ContentManager.DataModel {
	public interface IAlternateContentProvider {
		string AlternateContentUniqueId {
			get;
			set;
		}
		bool ForwardPlayBehaviors {
			get;
			set;
		}
		string FallbackContentUniqueId {
			get;
			set;
		}
		bool ForwardFallbackPlayBehaviors {
			get;
			set;
		}
	}
}
