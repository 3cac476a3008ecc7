/*
 * Starts App with platform detection, the Inter font and desktop lifetime.
 */
using Avalonia;

namespace AvalonPellaTro;

class Program
{
    public static void Main(string[] args) => AppBuilder.Configure<App>()
        .UsePlatformDetect()
        .WithInterFont()
        .StartWithClassicDesktopLifetime(args);
}
