using ContentManager.DataModel;

namespace Signage.ContentSets
{
    /// <summary>
    /// Instructs a player to play its content.
    /// </summary>
    public class PlayMessage
    {
        /// <exclude/>
        public readonly int AdvanceAmount;

        /// <exclude/>
        public readonly QueryContainer PlayerArguments;

        /// <exclude/>
        public PlayMessage(int advanceAmount, QueryContainer playerArguments)
        {
            // Stored as given. PlayerArguments may be null.
            AdvanceAmount = advanceAmount;
            PlayerArguments = playerArguments;
        }
    }
}
