/*
 * Gives a read-only JSON view of an EffectData, exposing its name and attributes through getters
 * only.
 */
using System;
using System.Linq;
using System.Text.Json.Serialization;

namespace ZalvaTro.Serialization
{
	[Serializable]
	public class EffectModel
	{
		ContentManager.DataModel.EffectData _effect;
		public EffectModel(ContentManager.DataModel.EffectData effect)
		{
			_effect = effect ?? throw new ArgumentNullException(nameof(effect));
		}

		[JsonPropertyName("name")]
		public string Name
		{
			get { return _effect.Name; }
		}

		[JsonPropertyName("attributes")]
		public System.Collections.Generic.IDictionary<string, string> Attributes
		{
			get
			{
				// An empty attribute set is written as null rather than {}.
				return _effect.Attributes == null || _effect.Attributes.Any() == false ?
					null : _effect.Attributes;
			}
		}
	}
}
