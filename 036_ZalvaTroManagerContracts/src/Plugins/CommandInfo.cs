using System;

namespace ZalvaTro.ManagerContracts.Plugins
{
	/// <summary>
	/// Kontextmenüpunkt.
	/// </summary>
	public class CommandInfo
	{
		/// <summary>
		/// Felirat.
		/// </summary>
		/// <remarks>
		/// Nem lehet null, üres vagy csak szóközökből álló.
		/// </remarks>
		public string Caption { get; }

		/// <summary>
		/// Felhasználói adat.
		/// </summary>
		/// <remarks>
		/// A plugin itt tárolhatja a végrehajtáshoz szükséges egyéb adatokat.
		/// </remarks>
		public object UserData { get; }

		/// <summary>
		/// Létrehozza az objektum egy példányát.
		/// </summary>
		/// <param name="caption">Felirat.</param>
		/// <exception cref="ArgumentException"><paramref name="caption"/> null, üres vagy csak szóközökből áll.</exception>
		public CommandInfo(string caption) : this(caption, null) {}

		/// <summary>
		/// Létrehozza az objektum egy példányát.
		/// </summary>
		/// <param name="caption">Felirat.</param>
		/// <param name="userData">Felhasználói adat.</param>
		/// <exception cref="ArgumentException"><paramref name="caption"/> null, üres vagy csak szóközökből áll.</exception>
		public CommandInfo(string caption, object userData)
		{
			// Rejecting blank captions keeps Caption non-null, which Equals, GetHashCode and
			// ToString rely on.
			if (string.IsNullOrWhiteSpace(caption))
				throw new ArgumentException(@"Caption cannot be null or whitespace.", nameof(caption));

			Caption = caption;
			UserData = userData;
		}

		/// <summary>
		/// Szöveggé konvertálja az objektumot.
		/// </summary>
		/// <returns>A felirat.</returns>
		public override string ToString() => Caption;

		/// <summary>
		/// Equal only when both Caption and UserData match, so two commands with the same caption
		/// but different user data stay distinct.
		/// </summary>
		public override bool Equals(object obj)
		{
			if (!(obj is CommandInfo))
				return false;
			CommandInfo other = (CommandInfo)obj;
			if (!Caption.Equals(other.Caption))
				return false;
			// A null UserData equals only another null UserData.
			if (UserData == null)
				return other.UserData == null;
			return UserData.Equals(other.UserData);
		}

		/// <summary>
		/// Must stay consistent with Equals: it combines the same two fields, with null UserData
		/// counting as zero.
		/// </summary>
		public override int GetHashCode()
		{
			int hashCode = 0;
			int multiplier = 63689;
			// Overflow in the multiply-and-add is expected and wraps instead of throwing.
			unchecked
			{
				hashCode = hashCode * multiplier + Caption.GetHashCode();
				multiplier *= 378551;
				hashCode = hashCode * multiplier + (UserData == null ? 0 : UserData.GetHashCode());
			}
			return hashCode;
		}
	}
}
