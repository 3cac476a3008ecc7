/*
 * Exercises engine matches and the main window's self-play and test-button controls. A two-game
 * match between engines built from the match setup file is run with collecting progress sinks, and
 * its reports are checked against the final positions those sinks saw. The other tests drive the
 * window headlessly by raising click events on its controls.
 */
using System.Collections.ObjectModel;
using Avalonia.Controls;
using Avalonia.Controls.Shapes;
using Avalonia.Headless.XUnit;
using Avalonia.Interactivity;
using Avalonia.Media;
using AvalonPellaTro.PRG;
using Xunit;
using static AvalonPellaTro.Libs.StaticMath8Stars;

namespace AvalonPellaTro.Tests;

public class EngineMatchTests
{
    /// <summary>
    /// Records each report in order on the calling thread, unlike Progress&lt;T&gt;, which posts to
    /// a captured context, so every item is there once StartEngineMatch returns.
    /// </summary>
    private class Collector<T> : IProgress<T>
    {
        public readonly List<T> Items = new();
        public void Report(T value) => Items.Add(value);
    }

    [Fact]
    public void AMatchSwapsColoursEachGameAndCreditsWinsToTheEngine()
    {
        var entries = TestApp.SetupEntries("SETUP/EngineMatchSetup.txt");
        IEngine engine1 = EngineSerial.CreateEngineFromXmlNode(entries[0]);
        IEngine engine2 = EngineSerial.CreateEngineFromXmlNode(entries[1]);
        var matchReports = new Collector<EngineMatch.MatchReport>();
        var positions = new Collector<EngineMatch.PositionReport>();
        var starts = new Collector<EngineMatch.GameStatReport>();

        // Two games are played; the start reports must show engine1 as White in game one and as
        // Black in game two.
        new EngineMatch().StartEngineMatch(matchReports, positions, starts, engine1, engine2, 2, 0);

        Assert.Equal(2, matchReports.Items.Count);
        Assert.Equal([(engine1, engine2), (engine2, engine1)],
            starts.Items.Select(start => (start.EngineWhite, start.EngineBlack)));
        Assert.Same(engine1, matchReports.Items[0].EngineWhite);
        Assert.Same(engine1, matchReports.Items[1].EngineBlack);

        int engine1Wins = 0, engine2Wins = 0, draws = 0;
        // Final positions are those whose turn byte is GameOver; the one at index i belongs to
        // game i, so its piece counts must match that game's report.
        var finalPositions = positions.Items.Where(report => report.PositionCurrent[MoveTurnIndex] == GameOver).ToList();
        for (int game = 0; game < 2; game++)
        {
            var report = matchReports.Items[game];
            var (whites, blacks) = StaticResult(finalPositions[game].PositionCurrent);
            Assert.Equal((whites, blacks), (report.LastGameWhiteCount, report.LastGameBlackCount));
            // The result names a colour, so the winner is mapped back to an engine through that
            // game's colour assignment; any other result counts as a draw.
            IEngine? winner = report.LastGameResult switch
            {
                gameResult.WhiteWins => report.EngineWhite,
                gameResult.BlackWins => report.EngineBlack,
                _ => null,
            };
            if (winner == engine1) engine1Wins++;
            else if (winner == engine2) engine2Wins++;
            else draws++;
            // The running totals are checked after every game, e.g. engine1 winning game one as
            // White must give (1, 0, 0).
            Assert.Equal((engine1Wins, engine2Wins, draws), (report.Engine1Wins, report.Engine2Wins, report.DrawsCount));
        }
        Assert.Equal(2, engine1Wins + engine2Wins + draws);
    }

    [AvaloniaFact]
    public void AGamesTotalThatIsNoNumberIsReportedAndStartsNoMatch()
    {
        var window = TestApp.ShowMainWindow();
        // A games total that does not parse must make the start button show an error label and
        // leave the engine info at its default text.
        window.tbGamesTotal.Text = "ten";

        window.btStartSelfPlay.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));

        Assert.True(window.lbGameProgressInfo.IsVisible);
        Assert.Equal("Games total must be a whole number", window.lbGameProgressInfo.Content);
        Assert.Equal("Engine 1 info", window.lbEngine1Info.Content);
        window.Close();
    }

    [AvaloniaFact]
    public void TheTestButtonsDrawTheBoardAndFillTheMovesTable()
    {
        var window = TestApp.ShowMainWindow();
        // The grid is bound to BoardMoves' observable collection, so reading it shows table
        // changes directly.
        var moves = (ObservableCollection<BoardMoves.RowMoves>)window.MovesGrid1.ItemsSource!;
        var buttons = window.TestButtons.Content as StackPanel;
        // Finds the one button with that name in the test tab's panel and raises its click event.
        void Press(string name) => buttons!.Children.OfType<Button>().Single(button => button.Name == name)
            .RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
        IEnumerable<(string?, string?)> Rows() => moves.Select(row => (row.MoveBlack, row.MoveWhite));

        Press("ClearBoard");
        Assert.Empty(window.Canvas01.Children);
        Press("DrawBoard");
        Assert.Contains(window.Canvas01.Children, child => Equals(child.Tag, "Main"));
        // A drawn board carries one element tagged Main and twelve tagged ProtectedSquare.
        Assert.Equal(12, window.Canvas01.Children.Count(child => Equals(child.Tag, "ProtectedSquare")));
        Press("DrawPosition");
        // The standard start has four pieces, so at least four discs must be drawn.
        Assert.True(window.Canvas01.Children.OfType<Ellipse>().Count() >= 4);

        Press("AddMoveBlack");
        Assert.Equal([("F4", null)], Rows());
        Press("AddMoveWhite");
        Assert.Equal([("F4", "G7")], Rows());
        Press("ClearLastRow");
        Assert.Empty(moves);
        Assert.Equal(Colors.LightGreen, ((ISolidColorBrush)window.recRed.Fill!).Color);
        Press("AddMoveWhite");
        Press("ClearRows");
        Assert.Empty(moves);
        window.Close();
    }
}
