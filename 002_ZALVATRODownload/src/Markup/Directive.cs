/*
 * Represents one named markup directive as a type tag plus a FieldData payload, built only through
 * the static factories or from a name and argument list via Parse. Parse trims and upper-cases the
 * name, picks the matching factory and turns the first argument into a string, offset or time span
 * as that directive needs. Unknown names give an Error directive rather than throwing. At
 * evaluation, Value resolves the payload through the live-data evaluator, sharing the caller's row
 * index, and formats the result. Equality and hashing use both Type and Data.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using ContentManager.DataModel;
using ZalvaTro.Download.LiveData;

namespace ZalvaTro.Download.Markup
{
   public class Directive : SyntaxComponent
   {
      /// <summary>
      /// Private so every instance comes from a factory; a null payload is refused here, so Data is
      /// never null and Equals can call Data.Equals without a check.
      /// </summary>
      private Directive(DirectiveType type, FieldData data)
      {
         Type = type;
         Data = data ?? throw new ArgumentNullException(nameof(data));
      }

      public DirectiveType Type { get; }

      public FieldData Data { get; }

      /// <summary>
      /// The index is passed by reference to the live-data evaluator, which may move it; the raw
      /// value then goes through the base class FormattedText with the same container.
      /// </summary>
      public override string Value(LiveDataContainer container, ref int index)
      {
         string dataValue = Parsing.LiveDataEvaluator.FieldDataValue(Data, container, ref index);
         return FormattedText(dataValue, container);
      }

      public override string ToString()
      {
         StringBuilder text = new StringBuilder();
         // Gives the enum name, a colon and the payload's own text; the payload decides how its
         // part reads.
         text.Append(Type);
         text.Append(": ");
         text.Append(Data);
         return text.ToString();
      }

      public override int GetHashCode()
      {
         // Hashes the same two members that Equals compares, so equal directives get equal hash
         // codes.
         return ZalvaTro.Base.HashHelper.GetHashCode(Type, Data);
      }

      public override bool Equals(object obj)
      {
         return obj is Directive d && Type == d.Type && Data.Equals(d.Data);
      }

      /// <summary>
      /// Wraps a builtin in FreeFormBuiltinData; Evaluator unwraps Var directives through this
      /// exact shape, so changing the wrapper breaks its cast in VariableNameFromDirective.
      /// </summary>
      private static Directive CreateBuiltin(DirectiveType type, FieldDataBuiltin builtin)
      {
         return new Directive(type, new FreeFormBuiltinData { Builtin = builtin });
      }

      public static Directive CreateLeftBrace()
      {
         return new Directive(DirectiveType.LeftBrace, new FreeFormTextData { Text = "{" });
      }

      public static Directive CreateRightBrace()
      {
         return new Directive(DirectiveType.RightBrace, new FreeFormTextData { Text = "}" });
      }

      /// <summary>
      /// Uses the platform's newline, so the produced text differs between Windows and Unix hosts.
      /// </summary>
      public static Directive CreateNewline()
      {
         return new Directive(DirectiveType.Newline, new FreeFormTextData { Text = System.Environment.NewLine });
      }

      public static Directive CreateNow(TimeSpan offset)
      {
         return CreateBuiltin(DirectiveType.Now, new DateBuiltin { Offset = offset });
      }


      public static Directive CreateVar(string variableName)
      {
         return CreateBuiltin(DirectiveType.Var, new MachineVariableBuiltin(variableName));
      }

      /// <summary>
      /// Uses the same builtin type as Var, with the second constructor argument set to true; only
      /// the Type tag lets Evaluator.TryGetVariable tell the two apart.
      /// </summary>
      public static Directive CreateProp(string propertyName)
      {
         return CreateBuiltin(DirectiveType.Prop, new MachineVariableBuiltin(propertyName, true));
      }

      public static Directive CreateEnv(string envVariableName)
      {
         return CreateBuiltin(DirectiveType.Env, new EnvironmentVariableBuiltin(envVariableName));
      }

      public static Directive CreateUrl(string url)
      {
         return CreateBuiltin(DirectiveType.Url, new UrlBuiltin(url));
      }

      public static Directive CreateRow(int offset)
      {
         // Row and Band share RowNumberBuiltin and differ only in IsRelativeToCurrentIndex: false
         // for Row, true for Band.
         return CreateBuiltin(DirectiveType.Row, new RowNumberBuiltin { Offset = offset, IsRelativeToCurrentIndex = false });
      }

      public static Directive CreateBand(int offset)
      {
         return CreateBuiltin(DirectiveType.Band, new RowNumberBuiltin { Offset = offset, IsRelativeToCurrentIndex = true });
      }

      public static Directive CreateRows()
      {
         // Rows and Bands likewise share one builtin and differ only in IsOnlyVisibleRows.
         return CreateBuiltin(DirectiveType.Rows, new TotalRowsBuiltin { IsOnlyVisibleRows = false });
      }

      public static Directive CreateBands()
      {
         return CreateBuiltin(DirectiveType.Bands, new TotalRowsBuiltin { IsOnlyVisibleRows = true });
      }

      public static Directive CreatePage(int offset)
      {
         return CreateBuiltin(DirectiveType.Page, new PageNumberBuiltin { Offset = offset });
      }

      public static Directive CreatePages()
      {
         return CreateBuiltin(DirectiveType.Pages, new TotalPagesBuiltin());
      }

      public static Directive CreateRes(string key)
      {
         return CreateBuiltin(DirectiveType.Res, new ChannelResourceBuiltin(key));
      }

      public static Directive CreateError()
      {
         // The payload is a text data with no Text set; Parse returns this for any unrecognised
         // name.
         return new Directive(DirectiveType.Error, new FreeFormTextData());
      }

      public static Directive Parse(string name, IEnumerable<object> args)
      {
         // A null argument list is treated as empty, so directives with an optional argument fall
         // back to their defaults. The sequence may be enumerated more than once below.
         if (args == null)
         {
            args = Enumerable.Empty<object>();
         }

         // Matching ignores surrounding spaces and case, so " now " and "NOW" both select Now;
         // name itself must not be null. VAR, PROP, URL, ENV and RES throw ArgumentException
         // without an argument, ROW, BAND and PAGE default to offset 0, and extra arguments are
         // ignored.
         return name.Trim().ToUpperInvariant() switch
         {
            "LB" => CreateLeftBrace(),
            "RB" => CreateRightBrace(),
            "N" => CreateNewline(),
            "NOW" => CreateNow(args),
            "VAR" => CreateVar(FirstArgAsString(args, name)),
            "PROP" => CreateProp(FirstArgAsString(args, name)),
            "URL" => CreateUrl(FirstArgAsString(args, name)),
            "ENV" => CreateEnv(FirstArgAsString(args, name)),
            "ROW" => CreateRow(OffsetFromArgs(args)),
            "BAND" => CreateBand(OffsetFromArgs(args)),
            "ROWS" => CreateRows(),
            "BANDS" => CreateBands(),
            "PAGE" => CreatePage(OffsetFromArgs(args)),
            "PAGES" => CreatePages(),
            "RES" => CreateRes(FirstArgAsString(args, name)),
            _ => CreateError(),
         };
      }

      private static int OffsetFromArgs(IEnumerable<object> args)
      {
         // The first argument goes through Convert.ToInt32, so 3 and "3" both give 3, while text
         // such as "x" throws FormatException.
         return !args.Any() ? 0 : Convert.ToInt32(args.First());
      }

      private static string FirstArgAsString(IEnumerable<object> args, string name)
      {
         AssertArgExists(args, name);
         // Any argument type is accepted and turned into text with ToString.
         return args.First().ToString();
      }

      private static Directive CreateNow(IEnumerable<object> args)
      {
         TimeSpan ts;
         // No argument means no offset. A TimeSpan argument is used as is; anything else is parsed
         // as text, so "01:30" gives one hour thirty minutes, and text that fails to parse is
         // logged as a warning and treated as zero instead of throwing.
         if (!args.Any())
         {
            ts = TimeSpan.Zero;
         }
         else if (args.First() is TimeSpan v)
         {
            ts = v;
         }
         else
         {
            string tsText = args.First().ToString();
            if (!TimeSpan.TryParse(tsText, out ts))
            {
               ts = TimeSpan.Zero;
               Logging.Logger.WarnFormat("Couldn't parse time span text \"{0}\"", tsText);
            }
         }

         return CreateNow(ts);
      }

      private static void AssertArgExists(IEnumerable<object> args, string name)
      {
         if (!args.Any())
         {
            // The message quotes the name as the caller passed it, before trimming and
            // upper-casing.
            throw new ArgumentException("An argument is required for \"" + name + "\" directive.");
         }
      }
   }
}
