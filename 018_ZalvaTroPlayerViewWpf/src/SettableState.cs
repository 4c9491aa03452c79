/*
 * Pairs a value with two boolean flags, both false after construction.
 */
namespace ZalvaTro.PlayerViewWpf;

internal struct SettableState<T>
{
  internal SettableState(T value)
  {
    _value = value;
    _isSet = _wasSet = false;
  }


  internal T _value;
  internal bool _isSet;
  internal bool _wasSet;
}
