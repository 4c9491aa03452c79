using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml.Serialization;
using ContentManager.Util;
using ZalvaTro.Base;
using ZalvaTro.Wayfinding;

namespace ContentManager.DataModel
{
   /// <summary>
   /// Describes a location on a map.
   /// </summary>
   [Serializable]
   public class MapLocation : BaseLevel
   {
      #region Fields

      /// <summary>
      /// All state lives in this wrapped wayfinding instance; every property below reads and writes
      /// through to it, so this class holds no copy of its own.
      /// </summary>
      private readonly ZalvaTro.Wayfinding.MapLocation _impl;

      #endregion

      #region Constructors

      public MapLocation()
      {
         _impl = new ZalvaTro.Wayfinding.MapLocation();
      }

      public MapLocation(double x, double y)
      {
         _impl = new ZalvaTro.Wayfinding.MapLocation(x, y);
      }

      public MapLocation(double x, double y, int floor)
      {
         _impl = new ZalvaTro.Wayfinding.MapLocation(x, y, floor);
      }

      public MapLocation(double x, double y, int floor, string zone)
      {
         _impl = new ZalvaTro.Wayfinding.MapLocation(x, y, floor, zone);
      }

      /// <summary>
      /// Adopts impl as is, without cloning; callers that must stay independent pass a clone, as
      /// FromImpl does.
      /// </summary>
      private MapLocation(ZalvaTro.Wayfinding.MapLocation impl)
      {
         _impl = impl;
      }

      #endregion

      #region Overrides

      /// <inherit-doc />
      [XmlIgnore]
      public override bool NameSpecified => false;

      #endregion

      #region Properties

      [ExternalProperty("property_position")]
      public virtual PointD Position
      {
         get { return _impl.Position; }
         set { _impl.Position = value; }
      }

      [XmlIgnore]
      public virtual double X
      {
         get { return _impl.X; }
         set { _impl.X = value; }
      }

      [XmlIgnore]
      public virtual double Y
      {
         get { return _impl.Y; }
         set { _impl.Y = value; }
      }

      [ExternalProperty("property_floor")]
      public virtual int Floor
      {
         get { return _impl.FloorIndex; }
         set { _impl.FloorIndex = value; }
      }

      /// <summary>
      /// Gets or sets the name of this location's zone.
      /// </summary>
      [ExternalProperty("property_zone")]
      public virtual string Zone
      {
         get { return _impl.Zone; }
         set { _impl.Zone = value; }
      }

      /// <summary>
      /// Gets a dictionary of custom key-value pairs of associated with this location.
      /// </summary>
      [XmlIgnore]
      [ExternalProperty("property_variables")]
      public virtual IDictionary<string, string> Variables
      {
         get { return _impl.Variables; }
         // The setter routes through ProcessDictionaryChange against the wrapped dictionary
         // instead of replacing the reference, so Variables always returns the dictionary owned by
         // the wrapped instance.
         set { ProcessDictionaryChange(_impl.Variables, value); }
      }

      /// <summary>
      /// Gets or sets the <see cref="Variables"/> in a serializable format for
      /// entity relationship framework.
      /// </summary>
      [XmlIgnore]
      public virtual string DbSerializableVariables
      {
         // Variables are stored as one JSON string so the relational mapping needs a single
         // column; the setter fills the existing dictionary instead of replacing it.
         get { return JsonDictionarySerializer.Serialize(Variables); }
         set { JsonDictionarySerializer.Deserialize(value, _impl.Variables); }
      }

      /// <summary>
      /// Gets or sets the <see cref="Variables"/> in a serializable format for xml serialization.
      /// </summary>
      [XmlArray("Variables")]
      public virtual string[][] SerializedVariables
      {
         get
         {
            // Entries with a null or empty key are dropped, so an empty key never appears in the
            // XML output.
            List<string[]> serializedVariables = new List<string[]>(Variables.Count);
            foreach (var variable in Variables)
               if (!string.IsNullOrEmpty(variable.Key))
                  serializedVariables.Add(new string[] { variable.Key, variable.Value });
            return serializedVariables.ToArray();
         }
         set
         {
            // Clearing first makes the XML array the full replacement: a null or empty array
            // leaves no variables at all.
            _impl.Variables.Clear();
            if (value != null)
               foreach (string[] keyValue in value)
               {
                  // Each inner array is read as a key then a value; later duplicates of a key
                  // overwrite earlier ones.
                  string key = keyValue[0];
                  string val = keyValue[1];
                  _impl.Variables[key] = val;
               }
         }
      }

      /// <summary>
      /// Gets the value of the <see cref="Variables"/> named by <paramref name="name"/>
      /// ignoring case.  Returns <see langword="null"/> if a variable with a name
      /// matching <paramref name="name"/> is not defined in this instance.
      /// </summary>
      /// <seealso cref="TryGetVariableValue"/>
      public virtual string VariableValue(string name)
      {
         return _impl.VariableValue(name);
      }

      /// <summary>
      /// Attempts to get the value of the <see cref="Variables"/> named by
      /// <paramref name="name"/> ignoring case.  Returns <see langword="false"/>
      /// if a variable with a name matching <paramref name="name"/> is not defined in
      /// this instance.
      /// </summary>
      /// <seealso cref="VariableValue"/>
      public virtual bool TryGetVariableValue(string name, out string value)
      {
         return _impl.TryGetVariableValue(name, out value);
      }

      #endregion

      /// <summary>
      /// Parses the MapLocation information stored in <paramref name="s"/> using the
      /// current culture information.  If that parsing attempt fails, the <see
      /// cref="Util.I18n.UsCulture"/> is tried.  If that parsing attempt fails, the
      /// <see cref="CultureInfo.InvariantCulture"/> is used on one last effort to parse
      /// <paramref name="s"/>.
      /// </summary>
      /// <returns>
      /// The MapLocation object that was parsed; otherwise, <see langword="null"/> if
      /// <paramref name="s"/> is empty.
      /// </returns>
      /// <exception cref="FormatException">
      /// <paramref name="s" /> does not contain valid MapLocation information.
      /// </exception>
      public static MapLocation Parse(string s)
      {
         MapLocation result = null;

         // Null, empty or whitespace-only text returns null rather than throwing.
         if (!string.IsNullOrWhiteSpace(s))
         {
            result = Parse(s, CultureInfo.CurrentCulture);

            // The US culture is skipped when it is already the current culture, so the same
            // attempt is not repeated.
            if ((result is null) && !CultureInfo.CurrentCulture.Equals(I18n.UsCulture))
               result = Parse(s, I18n.UsCulture);

            if (result is null)
               result = Parse(s, CultureInfo.InvariantCulture);

            // Only after all three cultures fail is the text reported as invalid.
            if (result is null)
               throw new FormatException("Unable to parse map location from text \"" + s + "\".");
         }

         return result;
      }

      /// <summary>
      /// Parses the MapLocation information stored in <paramref name="text"/> using the
      /// <paramref name="culture"></paramref> information.
      /// </summary>
      /// <returns>
      /// The MapLocation object that was parsed; otherwise, <see langword="null"/>.
      /// </returns>
      private static MapLocation Parse(string text, CultureInfo culture)
      {
         // Cultures that write decimals with a comma can't also split fields on a comma, so ';' is
         // used there. For example, under such a culture "1,5;2,5" gives x 1.5 and y 2.5.
         char delimiter = culture.NumberFormat.CurrencyDecimalSeparator == "," ? ';' : ',';
         MapLocation result = null;
         try
         {
            string[] values = text.Split(delimiter);

            // Before failing, try again with the alternate separator.
            if (delimiter == ',' && values.Length == 1)
            {
               delimiter = ';';
               values = text.Split(delimiter);
            }

            // Fewer than two fields yields null, not an exception, so the caller moves on to the
            // next culture.
            if (values.Length >= 2)
            {
               double x = double.Parse(values[0], culture.NumberFormat);
               double y = double.Parse(values[1], culture.NumberFormat);
               // Floor defaults to 0 and zone to null when those fields are absent; a fourth field
               // is kept verbatim as the zone.
               int floor = 0;
               string zone = null;
               if (values.Length >= 3)
               {
                  floor = int.Parse(values[2], culture.NumberFormat);
                  if (values.Length >= 4)
                     zone = values[3];
               }

               result = new MapLocation(x, y, floor, zone);
            }
         }
         catch (FormatException)
         {
            if (Logging.IsDebugEnabled)
               Logging.Logger.Debug("Unable to parse map location from text \"" + text + "\" using culture \"" + culture + "\".");
         }

         return result;
      }

      /// <summary>
      /// Parses the MapLocation information stored in <paramref name="s"/> using the
      /// current culture information, <see cref="I18n.UsCulture"/>, and
      /// <see cref="CultureInfo.InvariantCulture"/>.
      /// </summary>
      /// <remarks>
      /// The separator used to parse the fields from the string is determined by the
      /// parsed culture.
      /// </remarks>
      /// <returns>
      /// <see langword="true"/> if the parse was successful; otherwise, <see langword="false"/>.
      /// </returns>
      public static bool TryParse(string s, out MapLocation result)
      {
         bool parsed = false;
         try
         {
            result = Parse(s);
            parsed = result != null;
         }
         catch (Exception e)
         {
            Logging.Logger.Debug("Map location parse error.", e);
            result = null;
         }

         return parsed;
      }

      /// <inherit-doc />
      public override bool Equals(object obj)
      {
         if (!(obj is MapLocation oloc))
            return false;

         if (this == obj)
            return true;

         // Equality and the hash code both come from the wrapped instance, so they stay consistent
         // with each other.
         return _impl.Equals(oloc._impl);
      }

      /// <inherit-doc />
      public override int GetHashCode()
      {
         return _impl.GetHashCode();
      }

      #region ToString/Parse

      public static readonly char[] Separators = { ',', ';' };

      /// <summary>
      /// Gets a value indicating whether this instance has variable definitions.
      /// </summary>
      [XmlIgnore]
      public virtual bool HasVariables => _impl.HasVariables;

      /// <inherit-doc />
      public override string ToString()
      {
         return _impl.ToString();
      }

      /// <summary>
      /// Gets a <see cref="string"/> that represents the current
      /// <see cref="MapLocation"/>.
      /// </summary>
      /// <param name="includeFloor">
      /// <see langword="true"/> to include the floor in the resulting <see cref="string"/>
      /// representation; <see langword="false"/> to represent surface level.
      /// </param>
      public virtual string ToString(bool includeFloor)
      {
         return _impl.ToString(includeFloor);
      }

      #endregion

      #region IAssignable Members

      /// <inherit-doc />
      public override void Assign(object source)
      {
         // Self-assignment is skipped; source must be a MapLocation or the cast throws
         // InvalidCastException.
         if (this != source)
         {
            var mapLoc = (MapLocation)source;
            Position = mapLoc.Position;
            Floor = mapLoc.Floor;
            Zone = mapLoc.Zone;
            // When cloning, the source dictionary is copied so the two locations never share
            // variables; otherwise its values are handed straight to the Variables setter.
            Variables = Cloning ? this.CloneDictionary(mapLoc.Variables) : mapLoc.Variables;
         }
      }

      #endregion

      #region Implementation Interop

      /// <summary>
      /// Returns an independent ZalvaTro.Wayfinding.MapLocation instance with the same values
      /// as this instance.
      /// </summary>
      public virtual ZalvaTro.Wayfinding.MapLocation ToImpl()
      {
         // Returns a clone so changes made by the caller never reach this instance.
         return (ZalvaTro.Wayfinding.MapLocation)_impl.Clone();
      }

      /// <summary>
      /// Creates an independent MapLocation instance from <paramref name="impl"/>.
      /// </summary>
      public static MapLocation FromImpl(ZalvaTro.Wayfinding.MapLocation impl)
      {
         // Clones impl so this wrapper never shares state with the caller's object.
         return new MapLocation((ZalvaTro.Wayfinding.MapLocation)impl.Clone());
      }

      #endregion
   }
}
