namespace ContentManager.UI.ViewModels.LiveData.Messages;

/// <summary>
/// A notification message with a content value and a notification text.
/// </summary>
/// <typeparam name="T">The content type.</typeparam>
public class NotificationMessage<T>
{
    /// <summary>
    /// Initializes a new instance of the <see cref="NotificationMessage{T}"/> class.
    /// </summary>
    /// <param name="content">The content.</param>
    /// <param name="notification">The notification text.</param>
    public NotificationMessage(T content, string notification)
    {
        // Both values are stored as given, with no null check.
        Content = content;
        Notification = notification;
    }
    
    /// <summary>
    /// Gets the notification.
    /// </summary>
    public string Notification { get; private set; }
    
    /// <summary>
    /// Gets the content.
    /// </summary>
    public T Content { get; private set; }
}
