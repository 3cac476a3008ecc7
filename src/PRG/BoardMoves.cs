/*
 * Keeps a two-column move list bound to a DataGrid through an observable collection, so added or
 * removed rows show up in the grid. Each row holds one black move and one white move.
 * AddMoveToTable turns a move's row and column into notation such as C4. It then either starts a
 * new row or completes the white cell of a row that holds only a black move. A null move clears
 * the table, and FormatTable styles the grid separately, expecting columns headed MoveBlack and
 * MoveWhite.
 */
using Avalonia.Controls;
using Avalonia.Collections;
using System.Collections.ObjectModel;
using Avalonia.Data;
using System.Linq;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Styling;
using AvalonPellaTro.Libs;

namespace AvalonPellaTro.PRG
{
    class BoardMoves
    {
        private DataGrid dataGridMoves;

        /// <summary>
        /// The constructor binds this collection as the grid's ItemsSource. Replacing the field
        /// would leave the grid showing the old collection, so change it in place instead.
        /// </summary>
        public ObservableCollection<RowMoves> moveCollection = new ObservableCollection<RowMoves>();

        public BoardMoves(DataGrid dataGrid)
        {
            dataGridMoves = dataGrid;
            dataGridMoves.ItemsSource = moveCollection;
        }

        public void FormatTable(DataGrid dataGrid)
        {
            // Get columns from the template
           
            DataGridTextColumn columnBlack = dataGrid.Columns
                .FirstOrDefault(c => c.Header.ToString() == "MoveBlack") as DataGridTextColumn;
            DataGridTextColumn columnWhite = dataGrid.Columns
                .FirstOrDefault(c => c.Header.ToString() == "MoveWhite") as DataGridTextColumn;

            // == Column font ==
            columnBlack.FontSize = 20;
            columnWhite.FontSize = 20;

            // == Column widths ==
            double columnWidth = dataGrid.Bounds.Width / 2 - 1;
            columnBlack.Width = new DataGridLength(columnWidth);
            columnWhite.Width = new DataGridLength(columnWidth);

            // Style for the header
            var headerStyle = new Style(x => x.OfType<DataGridColumnHeader>());
            headerStyle.Setters.Add(new Setter(DataGridColumnHeader.BackgroundProperty, Brushes.Red));

            // Larger text in column header cells
            headerStyle.Setters.Add(new Setter(DataGridColumnHeader.FontSizeProperty, 20.0));
            headerStyle.Setters.Add(new Setter(DataGridColumnHeader.ForegroundProperty, Brushes.Yellow));
           
            // Add the style to the DataGrid's styles
            dataGrid.Styles.Add(headerStyle);

            // Column header centered
            var headerTextStyle= new Style(x => Avalonia.Styling.Selectors.OfType<DataGridColumnHeader>(x));
            headerTextStyle.Setters.Add(new Setter(DataGridColumnHeader.HorizontalContentAlignmentProperty, HorizontalAlignment.Center));
            dataGrid.Styles.Add(headerTextStyle);

            // Column content centered
            var cellStyle = new Style(x => Avalonia.Styling.Selectors.OfType<DataGridCell>(x));
            cellStyle.Setters.Add(new Setter(DataGridCell.HorizontalContentAlignmentProperty, HorizontalAlignment.Center));
            dataGrid.Styles.Add(cellStyle);
        }

        public void ClearTable()
        {
            moveCollection.Clear();
        }

        public void ClearLastRow()
        {
            if (moveCollection.Count > 0)
                moveCollection.Remove(moveCollection.Last());
        }

        public void AddMoveToTable(int[] move, int moveturn)
        {
            if (move == null)
            {
                ClearTable();
                return;
            }

            // A black move always opens a new row, leaving the white cell empty.
            if (moveturn == StaticMath8Stars.BlackTurn) // Move Black = 2
            {
                RowMoves rowMove = new RowMoves();
                rowMove.MoveBlack = MoveToNotation(move);
                moveCollection.Add(rowMove);
            }
            else // Move White = 1, Draw = 0
            {
                if (moveCollection.Count == 0)
                {
                    RowMoves rowMove = new RowMoves();
                    rowMove.MoveWhite = MoveToNotation(move);
                    moveCollection.Add(rowMove);
                }
                else
                {
                    // White completes the last row only if that row has a black move and no white
                    // move yet. Otherwise white opens a row of its own, leaving the black cell
                    // empty.
                    RowMoves LastRowMove = moveCollection.Last();

                    if (LastRowMove.MoveBlack != null && LastRowMove.MoveWhite == null)
                    {
                        var lastMoveBlack = LastRowMove.MoveBlack;
                        // The row is removed and re-added rather than edited because RowMoves
                        // raises no change notification, so the grid would not show an in-place
                        // change.
                        ClearLastRow();

                        RowMoves rowMove = new RowMoves();
                        rowMove.MoveBlack = lastMoveBlack;
                        rowMove.MoveWhite = MoveToNotation(move);
                        moveCollection.Add(rowMove);                      
                    }
                    else
                    {
                        RowMoves rowMove = new RowMoves();
                        rowMove.MoveWhite = MoveToNotation(move);
                        moveCollection.Add(rowMove);
                    }
                }
            }
          
        }

        public static string MoveToNotation(int[] move)
        {
            // move[0] is the row and move[1] is the column, both zero-based, so {3, 2} gives C4. A
            // column outside 0 to 9 gets no letter, leaving only the row number.
            int row = move[0];
            int col = move[1];

            string str_col = "";
            switch (col)
            {
                case 0:
                    str_col = "A";
                    break;
                case 1:
                    str_col = "B";
                    break;
                case 2:
                    str_col = "C";
                    break;
                case 3:
                    str_col = "D";
                    break;
                case 4:
                    str_col = "E";
                    break;
                case 5:
                    str_col = "F";
                    break;
                case 6:
                    str_col = "G";
                    break;
                case 7:
                    str_col = "H";
                    break;
                case 8:
                    str_col = "I";
                    break;
                case 9:
                    str_col = "J";
                    break;
            }

            return $"{str_col}{row + 1}";
        }

        /// <summary>
        /// Represents one table row, where null marks a side that has not moved in that row.
        /// </summary>
        public class RowMoves
        {
            public string MoveBlack { get; set; } = null;
            public string MoveWhite { get; set; } = null;           
        }
    }
}
