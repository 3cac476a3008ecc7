using Avalonia;
using Avalonia.Headless;
using System.Xml;
using Avalonia.Threading;

[assembly: AvaloniaTestApplication(typeof(AvalonPellaTro.Tests.TestApp))]

namespace AvalonPellaTro.Tests;

public static class TestApp
{
    public static AppBuilder BuildAvaloniaApp() => AppBuilder.Configure<App>()
        .UseHeadless(new AvaloniaHeadlessPlatformOptions());

    /// <summary>
    /// Runs the UI jobs that the game's Progress reports and animations post, until the
    /// condition holds; fails after the timeout.
    /// </summary>
    public static void PumpUntil(Func<bool> condition, int timeoutMs = 20000)
    {
        var deadline = DateTime.UtcNow.AddMilliseconds(timeoutMs);
        while (!condition())
        {
            if (DateTime.UtcNow > deadline)
                throw new TimeoutException("The UI did not reach the expected state.");
            Dispatcher.UIThread.RunJobs();
            Thread.Sleep(10);
        }
    }

    /// <summary>
    /// The player entries of a setup file, in the order the program lists them.
    /// </summary>
    public static List<XmlNode> SetupEntries(string setupFile)
    {
        var doc = new XmlDocument();
        doc.Load(setupFile);
        return doc.DocumentElement!.ChildNodes.Cast<XmlNode>().ToList();
    }

    /// <summary>
    /// The main window as the program opens it: shown, loaded and filled by AppStart.
    /// </summary>
    internal static MainWindow ShowMainWindow()
    {
        var window = new MainWindow { Width = 1920, Height = 1080 };
        window.Show();
        PumpUntil(() => window.cbHCEngine01.ItemCount > 0);
        return window;
    }
}
