/*
 * Turns script seek arguments into a SeekEventArgs for a PdfPlayer. The first argument names a
 * page operation or a page number, and wrapping is read from the arguments, with the player's
 * DefaultCanWrap as the fallback.
 */
using System;
using ContentManager.DataModel;
using static Logging;
using Signage.Contents;
using Signage.LiveData;

namespace Signage.Pdf
{
    internal class SeekScriptHandler
    {
        private readonly PdfPlayer _player;

        public SeekScriptHandler(PdfPlayer player)
        {
            // A null player fails here, at construction, rather than on the first TryCreate call.
            if (player == null)
                throw new ArgumentNullException(nameof(player));

            _player = player;
        }

        public bool TryCreate(string[] args, out SeekEventArgs result)
        {
            result = null;

            if ((args == null) || (args.Length == 0))
                return false;

            bool canWrap = ScriptHandler.ParseCanWrap(args, _player.DefaultCanWrap);
            string seekText = args[0];

            // Keywords win over numbers: ["Next"] gives NextPage, ["3"] requests page 3, and
            // ["abc"] is logged and returns false.
            SeekOperation? operation = TextToOperation(seekText);

            if (operation.HasValue)
            {
                result = new SeekEventArgs(operation.Value);
            }
            else
            {
                if (int.TryParse(seekText, out int pageNumber))
                {
                    result = new SeekEventArgs(SeekOperation.PageNumber) { PageNumber = pageNumber };
                }
                else
                {
                    Logger.WarnFormat(
                        "PDF player Seek: Didn't understand page number argument \"{0}\". Expected a positive integer. Ignoring request.",
                        seekText);
                }
            }

            if (result == null)
                return false;

            result.CanWrap = canWrap;
            return true;
        }

        private static SeekOperation? TextToOperation(string seekText)
        {
            // Lower-casing makes the keywords case-insensitive, so "FF" also means NextPage;
            // unknown text returns null, and TryCreate then tries a number.
            switch (seekText.ToLowerInvariant())
            {
                case "first":
                    return SeekOperation.FirstPage;
                case "last":
                    return SeekOperation.LastPage;
                case "prev":
                case "back":
                case "rew":
                    return SeekOperation.PrevPage;
                case "forth":
                case "next":
                case "ff":
                    return SeekOperation.NextPage;
            }
            return null;
        }
    }
}
