using System.Windows;
using System.Windows.Interop;
using ZalvaTro.UtilWpf;
using Rectangle = System.Drawing.Rectangle;

namespace ContentManager.UI.Wpf.Controls;

/// <summary>
/// A wrapper for <see cref="System.Windows.Forms.Screen"/> to get a Screen object
/// from a Wpf object.
/// </summary>
/// <remarks>
/// Taken from http://stackoverflow.com/questions/8124056/wpf-with-multi-monitor-support-how-to-start-window-on-other-monitor
/// </remarks>
public sealed class WpfScreen
{
    private readonly System.Windows.Forms.Screen _screen;

    /// <summary>
    /// Creates new wrappers each time the sequence is enumerated.
    /// </summary>
    public static IEnumerable<WpfScreen> AllScreens()
    {
        foreach (System.Windows.Forms.Screen screen in System.Windows.Forms.Screen.AllScreens)
        {
            yield return new WpfScreen(screen);
        }
    }

    /// <summary>
    /// Gets the <see cref="WpfScreen"/> which contains the specified element.
    /// </summary>
    /// <param name="element">The element to get the monitor for.</param>
    /// <returns>The <see cref="WpfScreen"/>.</returns>
    public static WpfScreen GetScreen(DependencyObject element)
    {
        if(element is null)
        {
            throw new ArgumentNullException(nameof(element));
        }

        // Lets see if we can find the window
        Window window = element.GetParentWindow();

        // If we have a window, try to find the screen based upon window location
        if (window != null)
        {
            return GetWindowScreen(window);
        }

        // With no parent window, for example an element not yet in a window, the primary screen is
        // used as the fallback.
        if(Logging.IsDebugEnabled)
        {
            Logging.Logger.Debug($"WpfScreen.GetScreen(): Cannot find parent window for {element}. Using primary screen.");
        }

        return Primary;
    }

    /// <summary>
    /// Gets the <see cref="WpfScreen"/> for the specified window.
    /// </summary>
    /// <remarks>
    /// This method will attempt to translate the window Location to a screen.
    /// </remarks>
    /// <param name="window">The <see cref="Window"/>.</param>
    /// <returns>The <see cref="WpfScreen"/>.</returns>
    public static WpfScreen GetWindowScreen(Window window)
    {
        if (window is null)
        {
            throw new ArgumentNullException(nameof(window));
        }

        var helper = new WindowInteropHelper(window);

        // FromHandle finds the monitor from the native window handle, so the window needs a handle
        // for the right screen to be found.
        return new WpfScreen(System.Windows.Forms.Screen.FromHandle(helper.Handle));
    }

    /// <summary>
    /// Gets the primary monitor.
    /// </summary>
    public static WpfScreen Primary => new(System.Windows.Forms.Screen.PrimaryScreen);

    /// <summary>
    /// Initialize the object.
    /// </summary>
    /// <param name="screen">
    /// The <see cref="System.Windows.Forms.Screen"/>.
    /// </param>
    private WpfScreen(System.Windows.Forms.Screen screen)
    {
        _screen = screen ?? throw new ArgumentNullException(nameof(screen));
    }

    /// <summary>
    /// Gets the full monitor bounds.
    /// </summary>
    public Rect Bounds => GetRect(_screen.Bounds);

    /// <summary>
    /// Gets the working area of the monitor.
    /// </summary>
    public Rect WorkingArea => GetRect(_screen.WorkingArea);

    /// <summary>
    /// The values are copied across as they are, with no DPI scaling, so they stay in device
    /// pixels.
    /// </summary>
    private static Rect GetRect(Rectangle value)
    {
        return new Rect
               {
                   X      = value.X,
                   Y      = value.Y,
                   Width  = value.Width,
                   Height = value.Height
               };
    }

    public bool IsPrimary => _screen.Primary;

    public string DeviceName => _screen.DeviceName;
}
