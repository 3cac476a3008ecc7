/*
 * Checks the main window's state after start-up and the About dialog. The engine lists are
 * compared with the EngineName attributes of the setup files in file order. The About window is
 * caught through a class handler on the window-opened event, because the click creates it.
 */
using System.Xml;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Interactivity;
using Avalonia.LogicalTree;
using Xunit;

namespace AvalonPellaTro.Tests;

public class StartTests
{
    private static List<string> EngineNames(string setupFile)
    {
        return TestApp.SetupEntries(setupFile)
            .Select(node => node.Attributes!["EngineName"]!.InnerText).ToList();
    }

    [AvaloniaFact]
    public void MainWindowStartsWithBothListsFilledAndTheTemporaryTabsHidden()
    {
        var window = TestApp.ShowMainWindow();

        var humanEngineNames = EngineNames("SETUP/HumanEngineSetup.txt");
        // Both lists of the human game hold the same names, with the first entry preselected on
        // one side and the second on the other.
        Assert.Equal(humanEngineNames, window.cbHCEngine01.Items.Cast<string>());
        Assert.Equal(humanEngineNames, window.cbHCEngine02.Items.Cast<string>());
        Assert.Equal(0, window.cbHCEngine01.SelectedIndex);
        Assert.Equal(1, window.cbHCEngine02.SelectedIndex);

        var matchEngineNames = EngineNames("SETUP/EngineMatchSetup.txt");
        Assert.Equal(matchEngineNames, window.cbEngine01.Items.Cast<string>());
        Assert.Equal(matchEngineNames, window.cbEngine02.Items.Cast<string>());

        Assert.False(window.EngineSelfPlay.IsVisible);
        Assert.False(window.TestButtons.IsVisible);
        // The canvas already has children, so the board is drawn at start-up.
        Assert.NotEmpty(window.Canvas01.Children);
        window.Close();
    }

    [AvaloniaFact]
    public void AboutOpensWinAboutAndItsOkClosesIt()
    {
        var window = TestApp.ShowMainWindow();
        var aboutButton = window.GetLogicalDescendants().OfType<Button>()
            .Single(button => Equals(button.Content, "About"));

        WinAbout? about = null;
        // The handler is disposed at the end of the test, so it does not catch windows opened by
        // later tests.
        using var opened = Window.WindowOpenedEvent.AddClassHandler(typeof(WinAbout),
            (sender, args) => about = (WinAbout)sender!);
        aboutButton.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
        // Jobs are pumped until the opened event has fired.
        TestApp.PumpUntil(() => about != null);
        Assert.True(about!.IsVisible);

        about.GetLogicalDescendants().OfType<Button>().Single(button => Equals(button.Content, "OK"))
            .RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
        // OK hides the dialog at once, with no pumping needed.
        Assert.False(about.IsVisible);
        window.Close();
    }
}
