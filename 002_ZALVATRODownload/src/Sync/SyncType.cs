/*
 * Gives a sync role fixed numbers: None is zero, Leader one, Follower two.
 */
namespace ZalvaTro.Download.Sync;

public enum SyncType
{
    None = 0,
    Leader = 1,
    Follower = 2,
}
