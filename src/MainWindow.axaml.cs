/*
 * Main window code-behind that builds the board view and the move table, then routes user actions
 * to them. Pointer presses on the canvas become a board row and column, which go to the current
 * human-computer match if one exists. The start buttons either replace that match with a new one
 * built from the two selected engine indices, or launch an engine-versus-engine series with a
 * typed game count. Other buttons redraw the board, draw a random position, add or clear rows in
 * the move table, and open the About window. The board is created only when the window has loaded,
 * so the handlers that use it rely on that event having run.
 */
using System;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Media;
using TorchSharp;
using AvalonPellaTro.Libs;
using AvalonPellaTro.PRG;

namespace AvalonPellaTro
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Assigned in Window_Loaded, not in the constructor, so it stays null until the window has
        /// loaded.
        /// </summary>
        GBoard boardMain;
        /// <summary>
        /// Null until the first human-computer start; null! only silences the nullable warning, so
        /// the click handler still checks for null.
        /// </summary>
        internal HumanComputerMatch HCMatch = null!;
        private Random rndMain = new Random();
        /// <summary>
        /// Built in the constructor after InitializeComponent, because MovesGrid1 exists only once
        /// the markup has been loaded.
        /// </summary>
        private BoardMoves boardMoves;

        public MainWindow()
        {
            InitializeComponent();
            boardMoves = new BoardMoves(MovesGrid1);
        }

        public void Window_Loaded(object? sender, Avalonia.Interactivity.RoutedEventArgs e)
        {
            this.WindowState = Avalonia.Controls.WindowState.Maximized;
            // Each resize of the canvas redraws the board to fit the new size.
            Canvas01.SizeChanged += this.Canvas01_SizeChanged;

            this.boardMain = new GBoard(Canvas01, moveTurn);
            Canvas01.PointerPressed += Canvas01_PointerPressed;

            AppStart.SetStartParams(this);
            boardMoves.FormatTable(MovesGrid1);

        }

        private void Canvas01_PointerPressed(object? sender, Avalonia.Input.PointerPressedEventArgs e)
        {
            
            // The position is taken relative to the control that raised the event, which is the
            // canvas the board draws on.
            PointerPoint pt = e.GetCurrentPoint(sender as Control);
            double x = pt.Position.X;
            double y = pt.Position.Y;
            (int row, int col) = this.boardMain.GetRowColFromMouseCoordinates(x, y);
            // Clicks made before any match has started are ignored.
            if (HCMatch != null)
                HCMatch.MakeHumanMove(row, col);

        }

        public void StartHCGames_Click(object? sender, Avalonia.Interactivity.RoutedEventArgs args)
        {

            string textW = cbHCEngine01.Items[cbHCEngine01.SelectedIndex]?.ToString();
            string textB = cbHCEngine02.Items[cbHCEngine02.SelectedIndex]?.ToString();

            // Hides the previous match result and shows the pairing, e.g. "White: X, Black: Y".
            this.lbProgHCResult.IsVisible = false;
            this.lbGameProgressInfo.IsVisible = true;
            this.lbGameProgressInfo.Content = "White: " + textW + ", Black: " + textB;

            // A new match replaces the previous one and stops its game, so only the latest game
            // receives board clicks and draws on the board.
            if (HCMatch != null)
                HCMatch.GameStopped = true;
            // The match gets the selected indices, not the item texts, which feed only the info
            // line.
            HCMatch = new HumanComputerMatch(boardMain, boardMoves, this.lbProgHCResult, cbHCEngine01.SelectedIndex, cbHCEngine02.SelectedIndex);
           
        }

        public void StartEngineGames_Click(object? sender, Avalonia.Interactivity.RoutedEventArgs args)
        {
            EngineMatch engineMatch = new EngineMatch();
            // tbGamesTotal must hold an integer; other text is reported and starts no match.
            if (!int.TryParse(this.tbGamesTotal.Text, out int gamesTotal))
            {
                this.lbGameProgressInfo.IsVisible = true;
                this.lbGameProgressInfo.Content = "Games total must be a whole number";
                return;
            }
            // The call is not awaited, so the handler returns at once; the labels and the start
            // button are passed in along with both selected engine indices.
            engineMatch.StartEngineMatchAsync(this.boardMain,  boardMoves,
                gamesTotal,
                this.lbEngine1MoveInfo, this.lbEngine2MoveInfo, this.lbGameProgressInfo,
                this.lbMatchResult, this.lbEngine1Info, this.lbEngine2Info,
                cbEngine01.SelectedIndex, cbEngine02.SelectedIndex, this.btStartSelfPlay, 0);
        }


        private void Canvas01_SizeChanged(object? sender, SizeChangedEventArgs e)
        {
            boardMain.DrawBoard();
        }

        public void Draw_Click(object? sender, Avalonia.Interactivity.RoutedEventArgs args)
        {
            boardMain.DrawBoard();
        }

        public void Draw_PositionClick(object? sender, Avalonia.Interactivity.RoutedEventArgs args)
        {
            // Random.Next excludes its upper bound, so the count passed on is from 0 to 19.
            int empty = rndMain.Next(0, 20);
            byte[] startPosition = StaticMath8Stars.CreateRandomStartPosition(rndMain, empty);
            boardMain.DrawPosition(startPosition);
        }

        public void AddMoveBlack_Click(object? sender, Avalonia.Interactivity.RoutedEventArgs args)
        {
            // Adds the fixed move [3, 5] for Black, whatever the current board holds.
            boardMoves.AddMoveToTable([3, 5], StaticMath8Stars.BlackTurn);
        }

        public void AddMoveWhite_Click(object? sender, Avalonia.Interactivity.RoutedEventArgs args)
        {
            // Same as above with the fixed move [6, 6] for White.
            boardMoves.AddMoveToTable([6, 6], StaticMath8Stars.WhiteTurn);
        }

        public void ClearLastRow_Click(object? sender, Avalonia.Interactivity.RoutedEventArgs args)
        {
            boardMoves.ClearLastRow();
            // After the last row is removed, recRed is filled with fully opaque light green.
            Avalonia.Media.Brush brush = new SolidColorBrush(Avalonia.Media.Colors.LightGreen, 1);
            recRed.Fill = brush;
        }

        public void ClearTable_Click(object? sender, Avalonia.Interactivity.RoutedEventArgs args)
        {
            boardMoves.ClearTable();
        }

        public void BtClear_Click(object? sender, Avalonia.Interactivity.RoutedEventArgs args)
        {
            this.boardMain.ClearBoard();
        }

        public void ShowAbout_Click(object? sender, Avalonia.Interactivity.RoutedEventArgs args)
        {
            WinAbout winAbout = new WinAbout();
            winAbout.Show();
        }

        /// <summary>
        /// Holds a first and last name, both set by the constructor and settable afterwards.
        /// </summary>
        public class Person
        {
            public string FirstName { get; set; }
            public string LastName { get; set; }

            public Person(string firstName, string lastName)
            {
                FirstName = firstName;
                LastName = lastName;
            }
        }

    }
}
