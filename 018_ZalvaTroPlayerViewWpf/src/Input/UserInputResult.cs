/*
 * Outcome of a user input request; Unset is the default value.
 */
namespace ZalvaTro.PlayerViewWpf.Input
{
  public enum UserInputResult
  {
    Unset,
    Aborted,
    Canceled,
    Submitted
  }
}
