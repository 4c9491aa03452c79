using ContentManager.DataModel;
using ZalvaTro.Download.Context;

namespace ZalvaTro.Download.LiveData
{
    public static class EventUtil
    {
		public static string ValueI18n(this Event ev, string fieldName, IPlayerContext context)
		{
			int index = -1;
			return ValueI18n(ev, fieldName, context, ref index);
		}

		/// <summary>
		/// If a language variable is set, "&lt;field&gt;_&lt;lang&gt;" is tried first (for example
		/// "Title_fr"). Otherwise, or if that field is missing, the plain field is used.
		/// </summary>
		public static string ValueI18n(this Event ev, string fieldName, IPlayerContext context, ref int index)
		{
			//if language as string Language.Current define, get value of fieldName_Language, default return with given fieldName
			if (context.TryGetRuntimeVariableValue(Channel.SystemVariableNameLanguage, out var language) && !string.IsNullOrEmpty(language))
			{
				var i18nKey = $"{fieldName}_{language}";

				if (ev.TryGetValue(i18nKey, out var i18nValue, ref index))
				{
					return i18nValue;
				}
			}

			//Language variable not exist, will run default flow. 
			return ev.Value(fieldName, ref index);
		}
	}
}
