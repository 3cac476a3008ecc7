/*
 * Tests the rules in StaticMath8Stars on hand-built positions: move legality, flipping, passing
 * the turn, game end, batch splitting and the result message. Board builds an empty position
 * array, sets the turn byte and places only the listed pieces, so each case holds nothing but what
 * it names.
 */
using AvalonPellaTro.Libs;
using AvalonPellaTro.PRG;
using Xunit;
using static AvalonPellaTro.Libs.StaticMath8Stars;

namespace AvalonPellaTro.Tests;

public class RulesTests
{
    private static byte[] Board(byte turn, params (int row, int col, byte fig)[] pieces)
    {
        var position = new byte[PosArrayLength];
        position[MoveTurnIndex] = turn;
        foreach (var (row, col, fig) in pieces)
            SetPosSquare(position, row, col, fig);
        return position;
    }

    [Fact]
    public void AMoveIsIllegalOnAnOccupiedAProtectedOrANonCapturingSquare()
    {
        byte[] start = CreateStandardInitialPosition();
        Assert.True(TrySquareMove(start, 3, 5, BlackFig));
        Assert.False(TrySquareMove(start, 4, 4, BlackFig));
        Assert.False(TrySquareMove(start, 2, 2, BlackFig));

        // Black on (0,1) would capture (0,2), but (0,1) is protected; (1,1) next to it is not.
        byte[] edge = Board(BlackTurn, (0, 2, WhiteFig), (0, 3, BlackFig), (1, 2, WhiteFig), (1, 3, BlackFig));
        Assert.False(TrySquareMove(edge, 0, 1, BlackFig));
        Assert.True(TrySquareMove(edge, 1, 1, BlackFig));
    }

    [Fact]
    public void AMoveFlipsEveryCapturedLineAndNoMore()
    {
        byte[] position = Board(BlackTurn,
            (4, 5, WhiteFig), (4, 6, WhiteFig), (4, 7, BlackFig),  // captured to the right
            (5, 4, WhiteFig), (6, 4, BlackFig),                    // captured upwards
            (3, 3, WhiteFig), (4, 3, WhiteFig), (4, 2, WhiteFig)); // open lines stay White

        // Black at (4,4) closes two lines: right through (4,5) and (4,6) to (4,7), and up through
        // (5,4) to (6,4); the other three White pieces have no Black piece beyond them.
        MakeSquareMove(position, 4, 4, BlackFig);

        Assert.Equal(BlackFig, position.GetPosSquare(4, 4));
        Assert.Equal(BlackFig, position.GetPosSquare(4, 5));
        Assert.Equal(BlackFig, position.GetPosSquare(4, 6));
        Assert.Equal(BlackFig, position.GetPosSquare(5, 4));
        Assert.Equal(WhiteFig, position.GetPosSquare(3, 3));
        Assert.Equal(WhiteFig, position.GetPosSquare(4, 3));
        Assert.Equal(WhiteFig, position.GetPosSquare(4, 2));
        // StaticResult gives (White, Black): three untouched White pieces, and six Black from two
        // placed, one played and three flipped.
        Assert.Equal((3, 6), StaticResult(position));
    }

    [Fact]
    public void TheTurnPassesStaysWithTheMoverOrEndsTheGame()
    {
        byte[] start = CreateStandardInitialPosition();
        MakeSquareMove(start, 3, 5, BlackFig);
        // An ordinary move hands the turn to the other side.
        Assert.Equal(WhiteTurn, start[MoveTurnIndex]);

        // After Black takes (4,5), White's only piece (6,8) has Black behind it at the edge.
        byte[] position = Board(BlackTurn, (4, 4, BlackFig), (4, 5, WhiteFig), (6, 8, WhiteFig), (6, 9, BlackFig));
        // The turn staying with Black shows that White had no legal move after the capture.
        MakeSquareMove(position, 4, 6, BlackFig);
        Assert.Equal(BlackTurn, position[MoveTurnIndex]);

        // (6,7) flips (6,8) against (6,9), which leaves no White piece, so the game ends.
        MakeSquareMove(position, 6, 7, BlackFig);
        Assert.Equal(GameOver, position[MoveTurnIndex]);
    }

    [Fact]
    public void MiniBatchesCoverEveryIndexOnceAndNoneBeyondTheArray()
    {
        // 5 items in 4 batches rounds the batch size up to 2, so the third batch reaches the end.
        var covered = MiniBatchSplit(4, 5)
            .SelectMany(batch => Enumerable.Range(batch[0], Math.Max(0, batch[1] - batch[0] + 1)));
        Assert.Equal(Enumerable.Range(0, 5), covered);
    }

    [Fact]
    public void TheResultReportNamesTheWinnerAndTheCount()
    {
        byte[] whiteWins = Board(GameOver, (4, 4, WhiteFig), (4, 5, WhiteFig), (5, 5, BlackFig));
        byte[] blackWins = Board(GameOver, (4, 4, BlackFig), (4, 5, BlackFig), (5, 5, WhiteFig));
        byte[] draw = Board(GameOver, (4, 4, BlackFig), (5, 5, WhiteFig));

        // White's count is always listed first, even when Black wins: 1 : 2 means one White piece
        // and two Black.
        Assert.Equal("White wins 2 : 1!", new HumanComputerMatch.ResultReport(whiteWins).Message);
        Assert.Equal("Black wins 1 : 2!", new HumanComputerMatch.ResultReport(blackWins).Message);
        Assert.Equal("Draw 1 : 1!", new HumanComputerMatch.ResultReport(draw).Message);
    }
}
