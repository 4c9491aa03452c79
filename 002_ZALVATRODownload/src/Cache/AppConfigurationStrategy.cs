/*
 * Text cache strategy variant that reports that a change notification is needed.
 */
namespace ZalvaTro.Download.Cache
{
    public class AppConfigurationStrategy : TextStrategy
    {
        public override bool ChangeNotificationNeeded { get; } = true;
    }
}
