/*
 * Plays one game between humans and engines on a thread-pool task, and sends each position and the
 * final score back to the UI. The constructor picks each side's engine from the setup file by list
 * index, and a side whose engine stays null is played by the human. It then starts TakeSingleGame.
 * That loop asks an engine for its move, or applies a move that MakeHumanMove stored in HumanMove
 * after checking it against Position. After each move the loop sets the board's AnimationIsRunning
 * flag and waits until it is cleared. GameStopped ends the loop without a result.
 */
using Avalonia.Controls;
using Avalonia.Media;
using Avalonia.Threading;
using System;
using System.Xml;
using System.Threading.Tasks;
using AvalonPellaTro.Libs;

namespace AvalonPellaTro.PRG
{
    internal class HumanComputerMatch
    {
        /// <summary>
        /// CreateHumanEngineList and SetEngineByIndex both read this file in the same node order,
        /// so a combo box index picks the matching engine entry.
        /// </summary>
        private const string HumanComputerSetupFile = @"SETUP/HumanEngineSetup.txt";

        private GBoard gBoard;
        private Label HumanCompMessage;
        private BoardMoves movesVisualiser;

        /// <summary>
        /// The game position, shared by the loop and MakeHumanMove; the byte at MoveTurnIndex holds
        /// the side to move or GameOver.
        /// </summary>
        private byte[] Position;
        /// <summary>
        /// A null engine marks that side as human; see NowIsHumanTurn.
        /// </summary>
        private IEngine EngineWhite = null;
        private IEngine EngineBlack = null;
        /// <summary>
        /// The pending human move as row and col, with -1 in both for none; the array is also the
        /// lock both threads use.
        /// </summary>
        private int[] HumanMove = new int[2];
        // Set when a new match replaces this one; the game loop then ends and reports no more.
        internal volatile bool GameStopped = false;

        public HumanComputerMatch(GBoard gBoard, BoardMoves movesVisualiser, Label HumanCompMessage,
            int WhitePlayerIndex, int BlackPlayerIndex)
        {
            this.gBoard = gBoard;
            this.HumanCompMessage = HumanCompMessage;
            this.HumanMove[0] = -1;
            this.HumanMove[1] = -1;
            this.movesVisualiser = movesVisualiser;
            (EngineWhite, EngineBlack) = SetEngineByIndex(WhitePlayerIndex, BlackPlayerIndex);
            // Progress runs its handlers on the synchronization context current here, so board and
            // label updates reach the thread that built the match.
            var progressPosition = new Progress<PosReport>();
            progressPosition.ProgressChanged += ProgressPosition_ProgressChanged;
            var progressMessage = new Progress<ResultReport>();
            progressMessage.ProgressChanged += this.MessageReport_ProgressChanged;
            Task.Run(() => TakeSingleGame(progressPosition, progressMessage));
        }

        private void MessageReport_ProgressChanged(object? sender, ResultReport e)
        {
            HumanCompMessage.IsVisible = true;
            HumanCompMessage.Content = e.Message;
        }

        private void ProgressPosition_ProgressChanged(object? sender, PosReport e)
        {
            gBoard.DrawPositionWithAnimation(e.PositionCurrent, e.LastMove);
            movesVisualiser.AddMoveToTable(e.LastMove, e.LastMoveTurn);
        }

        internal class ResultReport
        {
            public string Message { get; set; }

            /// <summary>
            /// Builds text such as "Black wins 30 : 34!" from the final position.
            /// </summary>
            public ResultReport(byte[] Position)
            {
                (StaticMath8Stars.gameResult gameResult, int WhiteScore, int BlackScore) = CalcGameResult(Position);
                string res;
                if (gameResult == StaticMath8Stars.gameResult.WhiteWins)
                    res = "White wins";
                else if (gameResult == StaticMath8Stars.gameResult.BlackWins)
                    res = "Black wins";
                else
                    res = "Draw";
                Message = $"{res} {WhiteScore} : {BlackScore}!";
            }

            public static (StaticMath8Stars.gameResult result, int whiteScore, int blackScore)
                CalcGameResult(byte[] finalPosition)
            {
                (int whiteScore, int blackScore) = StaticMath8Stars.StaticResult(finalPosition);
                // The sign of the score difference picks the result: 30 against 34 gives -4, so
                // BlackWins.
                if ((whiteScore - blackScore) > 0)
                {
                    return (StaticMath8Stars.gameResult.WhiteWins, whiteScore, blackScore);
                }
                else if ((whiteScore - blackScore) < 0)
                {
                    return (StaticMath8Stars.gameResult.BlackWins, whiteScore, blackScore);
                }
                else
                {
                    return (StaticMath8Stars.gameResult.Draw, whiteScore, blackScore);
                }
            }
        }


        internal class PosReport
        {
            /// <summary>
            /// The position is copied because the handler runs later, while the loop keeps changing
            /// Position.
            /// </summary>
            public byte[] PositionCurrent { get; set; } = new byte[StaticMath8Stars.PosArrayLength];

            public int[] LastMove { get; set; } = new int[2];

            public int LastMoveTurn { get;  set; }

            public PosReport(byte[] Position, int[] LastMoveMade, int LastMoveTurn)
            {
                Array.Copy(Position, PositionCurrent, Position.Length);
                if (LastMoveMade != null)
                {
                    // The move is copied too, since the loop resets HumanMove to -1 right after
                    // reporting it.
                    Array.Copy(LastMoveMade, LastMove, LastMoveMade.Length);
                    this.LastMoveTurn = LastMoveTurn;
                }
                else
                {
                    // A null LastMove and turn -1 mark the opening position, which has no move.
                    LastMove = null;
                    this.LastMoveTurn = -1;
                }
            }
        }
        /// <summary>
        /// The human side only stores a move in HumanMove via MakeHumanMove; this loop applies it
        /// on its next pass and then clears it.
        /// </summary>
        public async Task TakeSingleGame(IProgress<PosReport> progressPosition, IProgress<ResultReport> progressResult)
        {
            Position = StaticMath8Stars.CreateStandardInitialPosition();
            progressPosition.Report(new PosReport(Position, null, -1));
            // Blocks the pool thread for one second before any move is made.
            Task.Delay(1000).Wait();    //show initial position
            // On a human turn with no stored move, a pass does nothing but the short delay at the
            // end, so the loop polls about every 50 ms.
            while (Position[StaticMath8Stars.MoveTurnIndex] != StaticMath8Stars.GameOver && !GameStopped)
            {
                if (NowIsHumanTurn())
                {
                    // The lock keeps a click from storing a move while this one is read, applied
                    // and cleared.
                    lock (HumanMove)
                    if (HumanMove[0] != -1 && HumanMove[1] != -1)
                    {
                        // The mover's side is saved before the move is applied to Position, so the
                        // report names who moved.
                        var moveTurn = Position[StaticMath8Stars.MoveTurnIndex];
                        StaticMath8Stars.MakeSquareMove(Position, HumanMove[0], HumanMove[1], Position[StaticMath8Stars.MoveTurnIndex]);
                        // Set before reporting, so the wait below sees it even if the UI has not
                        // started the animation yet.
                        gBoard.AnimationIsRunning = true;
                        progressPosition.Report(new PosReport(Position, HumanMove, moveTurn));
                        //reset human move
                        HumanMove[0] = -1; HumanMove[1] = -1;
                    }
                }
                else
                {
                    int[] bestMove;
                    if (Position[StaticMath8Stars.MoveTurnIndex] == StaticMath8Stars.WhiteTurn)
                    {
                        // The engine search blocks this loop and returns a move in the same row,
                        // col form as HumanMove.
                        bestMove = EngineWhite.ShowBestMove(Position);
                    }
                    else
                    {
                        bestMove = EngineBlack.ShowBestMove(Position);
                    }
                    // A match replaced during the engine's search leaves the board to the new one.
                    if (GameStopped)
                        break;
                    var moveTurn = Position[StaticMath8Stars.MoveTurnIndex];
                    StaticMath8Stars.MakeSquareMove(Position, bestMove[0], bestMove[1], Position[StaticMath8Stars.MoveTurnIndex]);
                    gBoard.AnimationIsRunning = true;
                    progressPosition.Report(new PosReport(Position, bestMove, moveTurn));
                }
                // Nothing is applied until the board clears the flag, so moves never outrun the
                // drawing.
                await Task.Run(() => WaitForBoardAnimation(gBoard));
                Task.Delay(50).Wait();
            }
            // A stopped match reports no result, so it cannot overwrite the message of the match
            // that replaced it.
            if (!GameStopped)
                progressResult.Report(new ResultReport(Position));
        }

        private void WaitForBoardAnimation(GBoard gBoard)
        {
            // Polls every 25 ms; returns at once if no animation is running.
            while (gBoard.AnimationIsRunning)
            {
                Task.Delay(25).Wait();
            }
        }

        /// <summary>
        /// Lists each engine's EngineName in file order for both sides, and selects the first entry
        /// for White and the second for Black.
        /// </summary>
        public static void CreateHumanEngineList(ComboBox playerWhite, ComboBox playerBlack)
        {
            playerWhite.Items.Clear();
            playerBlack.Items.Clear();
            XmlDocument doc = new XmlDocument();
            doc.Load(HumanComputerSetupFile);
            XmlNode node = doc.DocumentElement.SelectSingleNode(@"/Engines");
            foreach (XmlNode childNode in node.ChildNodes)
            {
                playerWhite.Items.Add(childNode.Attributes[@"EngineName"].InnerText);
                playerBlack.Items.Add(childNode.Attributes[@"EngineName"].InnerText);
            }
            playerWhite.SelectedIndex = 0;
            playerBlack.SelectedIndex = 1;

        }

        /// <summary>
        /// Walks the same nodes as CreateHumanEngineList and builds an engine separately for each
        /// side, even when both indexes are equal. The engines are stored in the fields and also
        /// returned. An index that matches no node leaves that side null, which makes it human.
        /// </summary>
        private (IEngine, IEngine) SetEngineByIndex(int WhitePlayerIndex, int BlackPlayerIndex)
        {
            XmlDocument doc = new XmlDocument();
            doc.Load(HumanComputerSetupFile);
            XmlNode node = doc.DocumentElement.SelectSingleNode(@"/Engines");
            int index = 0;
            foreach (XmlNode childNode in node.ChildNodes)
            {
                if (index == WhitePlayerIndex)
                {
                    EngineWhite = EngineSerial.CreateEngineFromXmlNode(childNode, -1, false);
                }
                if (index == BlackPlayerIndex)
                {
                    EngineBlack = EngineSerial.CreateEngineFromXmlNode(childNode, -1, false);
                }
                index++;
            }
            return (EngineWhite, EngineBlack);
        }

        public void MakeHumanMove(int row, int col)
        {
            // A -1 in either coordinate is ignored.
            if (row == -1 || col == -1)
                return;
            // Clicks made while a move is being animated are dropped.
            if (gBoard.AnimationIsRunning)
                return;
            // Checked and stored under the game loop's lock, so the move fits the position it is
            // applied to.
            lock (HumanMove)
            if (NowIsHumanTurn() && HumanMoveIsValid(row, col))
            {
                // A later valid click made before the loop reads the move replaces this one.
                HumanMove[0] = row; HumanMove[1] = col;
            }
        }

        /// <summary>
        /// When the byte holds GameOver, neither test matches, so the result is false.
        /// </summary>
        private bool NowIsHumanTurn()
        {
            if (Position[StaticMath8Stars.MoveTurnIndex] == StaticMath8Stars.WhiteTurn && EngineWhite == null)
                return true;
            else if (Position[StaticMath8Stars.MoveTurnIndex] == StaticMath8Stars.BlackTurn && EngineBlack == null)
                return true;
            else
                return false;
        }
        private bool HumanMoveIsValid(int row, int col)
        {
            // TrySquareMove decides whether the side to move may play on this square of the
            // current Position.
            if (StaticMath8Stars.TrySquareMove(Position, row, col, Position[StaticMath8Stars.MoveTurnIndex]))
                return true;
            else
                return false;
        }
    }
}
