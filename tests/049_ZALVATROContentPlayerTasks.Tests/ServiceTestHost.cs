using System;
using System.IO;
using System.Threading;
using ContentManager.DataModel;
using ContentManager.Util;
using ZALVATRO.ContentPlayerTasks;

/// <summary>
/// Runs the service as its start does, over a scratch data folder the test fills first.
/// </summary>
internal sealed class ServiceTestHost : IDisposable
{
    public ServiceTestHost()
    {
        Root = Path.Combine(Path.GetTempPath(), "cps-test-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(Root);
        Paths.SetZalvatroCommonDataPath(Root);
        Directory.CreateDirectory(Paths.LocalContentPlayerRoot);
    }

    public string Root { get; }

    public ContentPlayerService Service { get; } = new ContentPlayerService();

    public MainTask MainTask => Service.MainTask;

    public void WriteDeviceSettings(DeviceSettings settings)
    {
        new XmlSerializer<DeviceSettings>().ToFile(settings, Paths.DeviceSettingsPath);
    }

    public void Start() => Service.StartTask(new string[0]);

    public static bool WaitFor(Func<bool> condition, TimeSpan timeout)
    {
        var end = DateTime.UtcNow + timeout;
        while (DateTime.UtcNow < end)
        {
            if (condition())
            {
                return true;
            }
            Thread.Sleep(200);
        }
        return condition();
    }

    public void Dispose()
    {
        Service.StopTask();
        Service.Dispose();
        Paths.SetZalvatroCommonDataPath(null);
        try { Directory.Delete(Root, true); } catch (IOException) { } catch (UnauthorizedAccessException) { }
    }
}
