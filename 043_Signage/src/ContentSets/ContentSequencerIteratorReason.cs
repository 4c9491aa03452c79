/*
 * The reasons a content sequencer's iteration ends.
 */
namespace Signage.ContentSets {
   internal enum ContentSequencerIteratorReason { 
      Completed,
      CallbackStopped,
      WrapNotAllowed,
      NoCandidates
   }
}
