/*
 * Wraps a fresh random Guid per instance and exposes it only in string form, next to a header name
 * constant.
 */
namespace ZalvaTro.Base {
   public class CorrelationId {
      public const string HeaderKey = "X-ZALVATRO-Correlation-ID";

      private System.Guid UniqueId { get; } = System.Guid.NewGuid();

      public override string ToString() {
         return UniqueId.ToString();
      }
   }
}
