/*
 * Plays Word document content through the shared Office player, adding no behavior.
 */
using ContentManager.DataModel;
using Signage.Contents;

namespace Signage.Office
{
    public class MicrosoftWordPlayer : MicrosoftOfficePlayer
    {
        public MicrosoftWordPlayer(DocumentContent content, InitialState state) : base(content, state)
        {
        }
    }
}
