/*
 * When the GPU issue workaround runs: on the first video or at startup.
 */
namespace ZalvaTro.PlayerViewWpf
{
  public enum GpuIssueWorkaroundRunTrigger
  {
    FirstVideo,
    Startup
  }
}
