/*
 * Plays games through the main window and checks the board geometry and an engine read from setup.
 * Moves are made by simulated mouse clicks at square centres computed with the same layout the
 * board uses. Results are read back from the moves table, the canvas and the status labels after
 * pumping UI jobs. One test makes the progress sink throw, to show that the failure reaches the
 * returned game task.
 */
using System.Collections.ObjectModel;
using System.Text.RegularExpressions;
using System.Xml;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Shapes;
using Avalonia.Headless;
using Avalonia.Headless.XUnit;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Media;
using AvalonPellaTro.Libs;
using AvalonPellaTro.PRG;
using Xunit;

namespace AvalonPellaTro.Tests;

public class GameTests
{
    /// <summary>
    /// The centre of a square in the canvas, row 0 at the bottom, as GBoard draws it.
    /// </summary>
    private static Point SquareCenter(Canvas canvas, int row, int col)
    {
        // The board is a centred square 100 px smaller than the canvas's shorter side, with ten
        // squares per side and rows growing upwards; e.g. a 600 px canvas gives 50 px squares and
        // puts the centre of square (0,0) at (75, 525).
        double side = Math.Min(canvas.Bounds.Width, canvas.Bounds.Height) - 100;
        double square = side / 10;
        double left = (canvas.Bounds.Width - side) / 2;
        double top = (canvas.Bounds.Height - side) / 2;
        return new Point(left + (col + 0.5) * square, top + side - (row + 0.5) * square);
    }

    private static void Click(MainWindow window, Point canvasPoint)
    {
        // Clicks go to the window, so the canvas point is first translated into window
        // coordinates.
        var point = window.Canvas01.TranslatePoint(canvasPoint, window)!.Value;
        window.MouseDown(point, MouseButton.Left);
        window.MouseUp(point, MouseButton.Left);
    }

    private class FailingProgress<T> : IProgress<T>
    {
        /// <summary>
        /// Throws on every report, so the game loop fails as soon as it reports a position.
        /// </summary>
        public void Report(T value) => throw new InvalidOperationException("The board is gone.");
    }

    /// <summary>
    /// White to move shows as the visible turn marker filled white.
    /// </summary>
    private static bool WhiteToMoveShown(MainWindow window) => window.moveTurn.IsVisible
        && ((ISolidColorBrush)window.moveTurn.Fill!).Color == Colors.White;

    [AvaloniaFact]
    public void HumanPlaysWhiteAgainstRandomByClickingTheBoard()
    {
        var window = TestApp.ShowMainWindow();
        var moves = (ObservableCollection<BoardMoves.RowMoves>)window.MovesGrid1.ItemsSource!;
        window.cbHCEngine01.SelectedIndex = 0; // Human
        window.cbHCEngine02.SelectedIndex = 1; // Random
        window.btHCStartPlay.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));

        // Random opens as Black: its move shows in the table and on the board, then White is to move.
        TestApp.PumpUntil(() => moves.Count == 1 && WhiteToMoveShown(window));
        // The Black move is found by matching the table's notation against the legal moves of a
        // fresh start position, then replayed so the test's position follows the game.
        byte[] position = StaticMath8Stars.CreateStandardInitialPosition();
        int[] blackMove = StaticMath8Stars.GetAllMoves(position)
            .Single(move => BoardMoves.MoveToNotation(move) == moves[0].MoveBlack);
        StaticMath8Stars.MakeSquareMove(position, blackMove[0], blackMove[1], StaticMath8Stars.BlackTurn);
        int CirclesOnBoard() => window.Canvas01.Children.OfType<Ellipse>().Count();
        Assert.Equal(5, CirclesOnBoard() - 1); // five pieces and the last-move mark

        // An occupied square, a protected square and the margin change nothing.
        Click(window, SquareCenter(window.Canvas01, blackMove[0], blackMove[1]));
        Click(window, SquareCenter(window.Canvas01, 0, 0));
        Click(window, new Point(5, 5));
        // Waits half a second so that any move a click had triggered has time to show before the
        // table is checked.
        var until = DateTime.UtcNow.AddMilliseconds(500);
        TestApp.PumpUntil(() => DateTime.UtcNow > until);
        Assert.Single(moves);
        Assert.Null(moves[0].MoveWhite);
        Assert.True(WhiteToMoveShown(window));

        // Any legal move works; the first one GetAllMoves returns is clicked.
        int[] whiteMove = StaticMath8Stars.GetAllMoves(position)[0];
        Click(window, SquareCenter(window.Canvas01, whiteMove[0], whiteMove[1]));
        // After White's move the Random engine answers as Black, opening a second row, and White
        // is to move again.
        TestApp.PumpUntil(() => moves.Count == 2 && WhiteToMoveShown(window));
        Assert.Equal(BoardMoves.MoveToNotation(whiteMove), moves[0].MoveWhite);
        Assert.NotNull(moves[1].MoveBlack);
        window.Close();
    }

    [AvaloniaFact]
    public void StartingAnotherGameStopsThePreviousOne()
    {
        var window = TestApp.ShowMainWindow();
        var moves = (ObservableCollection<BoardMoves.RowMoves>)window.MovesGrid1.ItemsSource!;
        window.cbHCEngine01.SelectedIndex = 1; // Random
        window.cbHCEngine02.SelectedIndex = 1; // Random
        window.btHCStartPlay.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
        // Waits for two rows so the first game is under way before the restart.
        TestApp.PumpUntil(() => moves.Count == 2);
        window.btHCStartPlay.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));

        // The table holds the new game's moves alone: each added one disc to the four it began with.
        TestApp.PumpUntil(() => window.lbProgHCResult.IsVisible, 120000);
        // The score is read as two numbers around " : ", e.g. 40 : 24 must match 60 filled cells
        // in the table.
        var score = Regex.Match((string)window.lbProgHCResult.Content!, @"(\d+) : (\d+)");
        int movesMade = moves.Count(row => row.MoveBlack != null) + moves.Count(row => row.MoveWhite != null);
        Assert.Equal(int.Parse(score.Groups[1].Value) + int.Parse(score.Groups[2].Value) - 4, movesMade);
        window.Close();
    }

    [AvaloniaFact]
    public async Task AFailureInTheGameLoopFaultsItsTaskInsteadOfEndingTheProgram()
    {
        var window = TestApp.ShowMainWindow();
        // Human against human, so the loop that the match starts itself only waits for clicks.
        window.cbHCEngine02.SelectedIndex = 0;
        window.btHCStartPlay.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));

        // A second game is started directly on the window's match object with the failing sink;
        // its exception must fault the returned task, which the await observes.
        Task game = window.HCMatch.TakeSingleGame(new FailingProgress<HumanComputerMatch.PosReport>(),
            new Progress<HumanComputerMatch.ResultReport>());

        await Assert.ThrowsAsync<InvalidOperationException>(() => game);
        window.Close();
    }

    [Fact]
    public void PellaTroXFromItsSetupEntryAnswersALegalMoveAndReportsItsSearch()
    {
        XmlNode entry = TestApp.SetupEntries("SETUP/HumanEngineSetup.txt")
            .First(node => node.Attributes!["EngineType"]!.InnerText == "PellaTroX");
        IEngine engine = EngineSerial.CreateEngineFromXmlNode(entry, -1, false);

        // TrySquareMove gets the byte at index 100 as the mover, so the engine's answer must be
        // legal for that side.
        byte[] position = StaticMath8Stars.CreateStandardInitialPosition();
        StaticMath8Stars.MakeSquareMove(position, 3, 5, StaticMath8Stars.BlackTurn);
        int[] move = engine.ShowBestMove(position);
        Assert.True(StaticMath8Stars.TrySquareMove(position, move[0], move[1], position[100]));

        BestMoveData data = engine.ShowsBestMoveAndStat(position);
        Assert.True(StaticMath8Stars.TrySquareMove(position, data.BestMove[0], data.BestMove[1], position[100]));
        // The search report must begin with a node total equal to the entry's MctsLoopsMax
        // attribute, followed by a space.
        Assert.StartsWith($"Nodes total: {entry.Attributes!["MctsLoopsMax"]!.InnerText} ", data.MoveInfo);
    }

    [AvaloniaFact]
    public void MouseCoordinatesMapToRowsCountedFromTheBottom()
    {
        // A bare canvas filling a 600 by 600 window keeps the board geometry exact and easy to
        // compute.
        var canvas = new Canvas();
        var window = new Window { Width = 600, Height = 600, Content = canvas };
        window.Show();
        var board = new GBoard(canvas, new Ellipse());

        // 600 px less two 50 px margins leaves a 500 px board of 50 px squares.
        Assert.Equal((0, 0), board.GetRowColFromMouseCoordinates(75, 525));
        // x 225 falls in column 3 (200 to 250), and y 60 lies 10 px below the top edge at 50, so
        // it is in the top row, 9.
        Assert.Equal((9, 3), board.GetRowColFromMouseCoordinates(225, 60));
        // x 20 lies in the left margin, so no square is hit and (-1, -1) comes back.
        Assert.Equal((-1, -1), board.GetRowColFromMouseCoordinates(20, 300));
        window.Close();
    }
}
