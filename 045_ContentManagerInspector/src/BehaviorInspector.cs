/*
 * Converts one click, play or triggered behavior into a ComponentReference, as the shared base of
 * the behavior inspectors. The subclass passes the behavior, the node that owns it and a
 * ContextType. The context sets the ReferenceContext label and whether the gesture is shown, and
 * the behavior's runtime type sets the primary context and the description. With ScriptsOnly set,
 * every non-script behavior yields null, so callers skip null results.
 */
using System.Linq;
using ContentManager.DataModel;

namespace ContentManager.Inspector
{
	public class BehaviorInspector
	{
		private readonly ContentLookup _contentLookup;

		private bool ScriptsOnly { get; }

		protected BehaviorInspector(ContentLookup contentLookup, bool scriptsOnly)
		{
			_contentLookup = contentLookup;
			ScriptsOnly = scriptsOnly;
		}

		protected ComponentReference GetBehavior(
			InteractiveClickBehavior behavior,
			ITriggeredBehaviorProvider content,
			ContextType context,
			string unknownContextType = "")
		{
			string description = string.Empty;
			var primaryContext = ContextType.Unknown;
			var secondaryContext = string.Empty;

			switch (behavior)
			{
				case ExecuteScriptBehavior script:
					primaryContext = ContextType.Script;
					secondaryContext = "Expression";
					description = $"Execute Script{System.Environment.NewLine}{System.Environment.NewLine}{script.Script}";
					break;
				default:
					if (ScriptsOnly)
						return null;

					// A behavior type not listed here keeps an empty description and
					// ContextType.Unknown as its primary context.
					switch (behavior)
					{
						case PlayContentClickBehavior play:
							primaryContext = ContextType.PlayContent;
							description = play.ToString();
							// Each non-null id found in the ToString text is replaced by what
							// ContentLookup.TryGetContent returns for that id.
							if (play.Address.ContentId != null) description = description.Replace(play.Address.ContentId, _contentLookup.TryGetContent(play.Address.ContentId));
							if (play.Address.RegionId != null) description = description.Replace(play.Address.RegionId, _contentLookup.TryGetContent(play.Address.RegionId));
							if (play.Address.TemplateId != null) description = description.Replace(play.Address.TemplateId, _contentLookup.TryGetContent(play.Address.TemplateId));
							break;
						case PopupListClickBehavior popup:
							primaryContext = ContextType.ShowList;
							// Only the first address is looked up; an empty address list leaves
							// the description empty.
							if (popup.Addresses.Any())
							{
								var first = popup.Addresses.First().ToString();
								description = "Pop up list with items from region '" + _contentLookup.TryGetContent(first) + "'";
							}
							break;
						case PopupDirectoryListClickBehavior popup:
							primaryContext = ContextType.ShowList;
							description =
								$"Pop up list from directory '{popup.Path}' to play in region '{_contentLookup.TryGetContent(popup.RegionId)}'";
							break;
						case KeyboardEventBehavior _:
							primaryContext = ContextType.Keyboard;
							description = $"Keyboard event";
							break;
						case PlayerCommandBehavior command:
							primaryContext = ContextType.Command;
							description = 
								$"Play command '" + (string.IsNullOrEmpty(command.CommandClassName) ? "none" : command.CommandClassName) + "'";
							break;
						case RestartClickBehavior restart:
							primaryContext = ContextType.Restart;
							description = $"Restart sequence in region '{_contentLookup.TryGetContent(restart.Region)}'";
							break;
					}

					break;
			}

			// For Interactivity and RowInteractivity this overwrites the value set above,
			// including a script's "Expression", with " on " plus the gesture.
			if (context != ContextType.PlayTrigger && context != ContextType.StopTrigger && context != ContextType.Unknown)
				secondaryContext = " on " + behavior.Gesture.ToString();

			// With ContextType.Unknown the caller's label is used, so "XTrigger" gives "Behavior:
			// XTrigger"; any other context uses its enum name.
			var reference = new ComponentReference
			{
				ContentUniqueId = content.UniqueId,
				ReferenceContext = context == ContextType.Unknown ? $"Behavior: {unknownContextType}" : $"Behavior: {context}",
				PrimaryLocationContext = primaryContext,
				SecondaryLocationContext = secondaryContext,
				ContextDetails = $"{behavior.SerializableGesture}: {description}"
			};

			return reference;
		}
	}
}
