/*
 * Checks how BoardMoves places moves into table rows as Black and White pairs, and that colour -1
 * empties the table.
 */
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using AvalonPellaTro.PRG;
using Xunit;

namespace AvalonPellaTro.Tests;

public class BoardMovesTests
{
    private static IEnumerable<(string?, string?)> Rows(BoardMoves table)
        => table.moveCollection.Select(row => (row.MoveBlack, row.MoveWhite));

    [AvaloniaFact]
    public void MovesFillTheTableInBlackWhitePairs()
    {
        var table = new BoardMoves(new DataGrid());

        // Colour 1 is White; notation is the column letter then the row plus one, so {0,0} gives
        // A1 and {2,3} gives D3.
        table.AddMoveToTable([0, 0], 1);
        Assert.Equal([(null, "A1")], Rows(table));

        table.AddMoveToTable([2, 3], 2);
        table.AddMoveToTable([9, 9], 1);
        Assert.Equal([(null, "A1"), ("D3", "J10")], Rows(table));

        // After a Black pass White opens its own row.
        table.AddMoveToTable([5, 4], 1);
        Assert.Equal([(null, "A1"), ("D3", "J10"), (null, "E6")], Rows(table));

        // With colour -1 the null move is passed and the table ends empty.
        table.AddMoveToTable(null!, -1);
        Assert.Empty(table.moveCollection);
    }
}
