/*
 * Declares a contract for objects that report which value encoding they use.
 */
namespace ZalvaTro.GenericMonitorControl
{
  public interface IValueEncoding
  {
    ValueEncodingType EncodingType();
  }
}
