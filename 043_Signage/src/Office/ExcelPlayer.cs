/*
 * Plays Excel content through the shared Office player, adding no behavior of its own.
 */
using ContentManager.DataModel;
using Signage.Contents;

namespace Signage.Office
{
    public class ExcelPlayer : MicrosoftOfficePlayer
    {
        public ExcelPlayer(ExcelContent content, InitialState state) : base(content, state)
        {
        }
    }
}
