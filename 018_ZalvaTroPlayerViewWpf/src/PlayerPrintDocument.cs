/*
 * Builds a System.Drawing print document tied to a player context. The constructor stores the
 * context, sends output to the printer named by a context variable, and then applies optional
 * key/value arguments. Those arguments can change the font name and size that subclasses read
 * through the protected properties.
 */
using ContentManager.DataModel;
using ZalvaTro.Download.Context;
using System.Collections.Generic;
using System.Drawing.Printing;

namespace ZalvaTro.PlayerViewWpf
{
	internal class PlayerPrintDocument : PrintDocument
	{
		/// <summary>
		/// Set once in the constructor and exposed through Context, so subclasses can read player
		/// variables while printing.
		/// </summary>
		private IPlayerContext _context;
        private string _fontName = "Verdana";
        private float _fontSize = 10.0f;

        private const string FontKey = "font";
        private const string FontSizeKey = "fontsize";

        public PlayerPrintDocument(IPlayerContext context)
            : this(context, null)
		{
		}

        public PlayerPrintDocument(IPlayerContext context, IDictionary<string, string>? args)
        {
			_context = context;
            InitializePrinterSettings(this, context);

            if (args != null)
            {
                // Pairs are applied in the dictionary's enumeration order. Unknown keys pass
                // through HandleParameter without effect.
                foreach (var kvp in args)
                {
                    HandleParameter(kvp.Key, kvp.Value);
                }
            }
		}

		/// <summary>
		/// Being static, it can set up any PrintDocument, not only this class.
		/// StandardPrintController prints without showing a progress dialog. If the context has no
		/// printer variable, the printer settings keep their default printer.
		/// </summary>
		public static void InitializePrinterSettings(PrintDocument printDocument, IPlayerContext context)
		{
			printDocument.PrintController = new StandardPrintController();
			if (context.TryGetVariableValue(Channel.SystemVariableNamePrinter, out var printerName))
			{
				printDocument.PrinterSettings.PrinterName = printerName;
			}
		}

        /// <summary>
        /// Keys must match exactly, since the string switch is case-sensitive. A null value leaves
        /// the current setting unchanged, so the defaults stay Verdana at 10.
        /// </summary>
        protected virtual void HandleParameter(string name, string? value)
        {
            switch (name)
            {
                case FontKey:
                    if (value != null)
                    {
                        _fontName = value;
                    }
                    break;
                case FontSizeKey:
                    if (value != null)
                    {
                        // On a failed parse, TryParse writes 0 into _fontSize, so "abc" gives size
                        // 0 instead of keeping 10. Parsing uses the current culture, so "10.5" can
                        // fail where a comma is the decimal separator.
                        float.TryParse(value, out _fontSize);
                    }
                    break;
            }
        }

        public IPlayerContext Context => _context;
        protected string FontName => _fontName;
        protected float FontSize => _fontSize;
    }
}
