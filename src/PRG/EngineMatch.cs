/*
 * Runs a match of a set number of games between two engines picked from an XML setup file, and
 * shows its progress in Avalonia controls. StartEngineMatchAsync keeps the controls in fields,
 * hooks three Progress<T> handlers, builds both engines by their position in the setup file and
 * runs StartEngineMatch on a thread-pool task. Each game starts from a random position, swaps
 * colours with the previous game, and asks the engine whose turn it is for a move until the
 * position is marked game over. The final position is then scored and added to win and draw totals
 * held by the instance. EngineSerial turns one engine node of the setup XML into an engine object.
 */
using Avalonia.Controls;
using Avalonia.Media;
using System.Globalization;
using System.Xml;
using static AvalonPellaTro.Libs.StaticMath8Stars;


namespace AvalonPellaTro.PRG
{
    class EngineMatch
    {
        /// <summary>
        /// Sent once at the start of each game so the UI can name the game and who plays which
        /// colour.
        /// </summary>
        public class GameStatReport
        {
            public IEngine EngineWhite { get; set; }
            public IEngine EngineBlack { get; set; }
            public int GameIndex { get; set; }
            public int GamesTotal { get; set; }
            public GameStatReport(IEngine EngineWhite, IEngine EngineBlack, int GameIndex, int GamesTotal)
            {
                this.EngineWhite = EngineWhite;
                this.EngineBlack = EngineBlack;
                // Stored one-based, so loop index 0 is shown as game 1 of GamesTotal.
                this.GameIndex = GameIndex + 1;
                this.GamesTotal = GamesTotal;
            }
        }
        /// <summary>
        /// A snapshot of the board taken on the worker thread, so moves made after the report
        /// cannot change the array the UI draws.
        /// </summary>
        public class PositionReport
        {
            public byte[] PositionCurrent { get; set; } = new byte[PosArrayLength];
            public int[] LastMove { get; set; } = new int[2];
            public int LastMoveTurn { get; set; }
            public int LastMoveEngineIndex { get; set; }
            public string MoveInfo { get; set; }
            public PositionReport(byte[] Position, int[] LastMoveMade, int LastMoveTurn, int LastMoveEngineIndex, string MoveInfo)
            {
                // PositionCurrent holds PosArrayLength bytes, so Array.Copy throws if the passed
                // position is longer.
                Array.Copy(Position, this.PositionCurrent, Position.Length);
                // A null move marks the start position; LastMove then becomes null and
                // LastMoveTurn -1, which is what TakeSingleGame sends before the first move.
                if (LastMoveMade != null)
                {
                    // LastMove holds two entries, the same two values that were passed to
                    // MakeSquareMove.
                    Array.Copy(LastMoveMade, this.LastMove, LastMoveMade.Length);
                    this.LastMoveTurn = LastMoveTurn;
                }
                else
                {
                    this.LastMove = null;
                    this.LastMoveTurn = -1;
                }
                this.LastMoveEngineIndex = LastMoveEngineIndex;
                this.MoveInfo = MoveInfo;
            }

        }
        /// <summary>
        /// Sent after each game with the running totals, which already include the game just
        /// finished.
        /// </summary>
        public class MatchReport
        {
            public IEngine Engine1 { get; set; }
            public IEngine Engine2 { get; set; }
            public IEngine EngineWhite { get; set; }
            public IEngine EngineBlack { get; set; }
            public int Engine1Wins { get; set; }
            public int Engine2Wins { get; set; }
            public int DrawsCount { get; set; }
            public gameResult LastGameResult { get; set; }
            public int LastGameWhiteCount { get; set; }
            public int LastGameBlackCount { get; set; }
            public int LastGameIndex { get; set; }
            public MatchReport(IEngine Engine1, IEngine Engine2, IEngine EngineWhite,
                IEngine EngineBlack, int Engine1Wins, int Engine2Wins, int DrawsCount,
                gameResult LastGameResult, int LastGameWhiteCount,
                int LastGameBlackCount, int LastGameIndex) 
            {
                this.Engine1 = Engine1;
                this.Engine2 = Engine2;
                this.EngineWhite = EngineWhite;
                this.EngineBlack = EngineBlack;
                this.Engine1Wins = Engine1Wins;
                this.Engine2Wins = Engine2Wins;
                this.DrawsCount = DrawsCount;
                this.LastGameResult = LastGameResult;
                this.LastGameWhiteCount = LastGameWhiteCount;
                this.LastGameBlackCount = LastGameBlackCount; 
                this.LastGameIndex = LastGameIndex;
            }
        }
        //---------------------------------------------
        private int Engine1Wins = 0;   // engines stats
        private int Engine2Wins = 0;
        private int DrawsCount = 0;
        /// <summary>
        /// A relative path, so it is resolved against the process working directory.
        /// </summary>
        const string EngineMatchSetupFile = "SETUP/EngineMatchSetup.txt";
        GBoard gBoard;
        Label lbEngine1MoveInfo; Label lbEngine2MoveInfo;
        Label labelGameResult; Label labelMatchResult;
        Button startButton;
        BoardMoves movesVisualiser;
        public async void StartEngineMatchAsync(GBoard gBoard, BoardMoves movesVisualiser, int gamesTotal,
            Label lbEngine1MoveInfo, Label lbEngine2MoveInfo, Label labelGameResult, Label labelMatchResult,
            Label labelEngine1, Label labelEngine2, int Engine01Index, int Engine02Index,
            Button startButton, int RndMoves)
        {
            this.gBoard = gBoard;
            this.lbEngine1MoveInfo = lbEngine1MoveInfo;
            this.lbEngine2MoveInfo = lbEngine2MoveInfo;
            this.labelGameResult = labelGameResult;
            this.labelMatchResult = labelMatchResult;
            this.startButton = startButton;
            this.movesVisualiser = movesVisualiser;
            // The Progress objects are created before Task.Run, so their handlers run on the
            // synchronization context captured here and can update the controls.
            Progress<PositionReport> progressPosition = new ();
            progressPosition.ProgressChanged += ProgressPosition_ProgressChanged;
            Progress<MatchReport> progressMatchReport = new();
            progressMatchReport.ProgressChanged += ProgressMatchReport_ProgressChanged;
            Progress<GameStatReport> progressStartReport = new();
            progressStartReport.ProgressChanged += ProgressStartReport_ProgressChanged;
            (IEngine Engine1, IEngine Engine2) = SetEngineByIndex(Engine01Index, Engine02Index);
            labelEngine1.Content = "Engine1: " + Engine1.ShowEngineInfo();
            labelEngine2.Content = "Engine2: " + Engine2.ShowEngineInfo();
            this.labelMatchResult.Content= "0 - 0";
            // The whole match runs off the calling thread; the await finishes only after the last
            // game and its pause.
            await Task.Run(() => StartEngineMatch(progressMatchReport,
                progressPosition, progressStartReport, Engine1, Engine2, gamesTotal, RndMoves));
        }

        private void ProgressStartReport_ProgressChanged(object? sender, GameStatReport e)
        {
            labelGameResult.Content = $"Plaing game: {e.GameIndex} of {e.GamesTotal} - "
                                + $"White: {e.EngineWhite.engineName}, Black: {e.EngineBlack.engineName}";
        }

        /// <summary>
        /// Shows the last game's result and counts, then the match score, where a draw gives each
        /// engine half a point.
        /// </summary>
        private void ProgressMatchReport_ProgressChanged(object? sender, MatchReport e)
        {
            string winLbl;
            if (e.LastGameResult == gameResult.WhiteWins) { winLbl = "White wins:"; }
            else if (e.LastGameResult == gameResult.BlackWins) { winLbl = "Black wins:"; }
            else winLbl = "Draw:";
            labelGameResult.Content = $"{winLbl} - {e.LastGameWhiteCount} : {e.LastGameBlackCount}!";

            // Example: Engine1Wins 3, Engine2Wins 1, DrawsCount 2 gives 3 + 1 = 4 and 1 + 1 = 2,
            // shown as "4 - 2".
            labelMatchResult.Content = $"{e.Engine1Wins + e.DrawsCount * 0.5f} - {e.Engine2Wins + e.DrawsCount * 0.5f}";
        }

        /// <summary>
        /// Redraws the board and updates the move label of the engine that moved; engine index 0
        /// from the start-position report updates neither label.
        /// </summary>
        private void ProgressPosition_ProgressChanged(object? sender, PositionReport e)
        {
            gBoard.DrawPosition(e.PositionCurrent);
            if (e.LastMoveEngineIndex == 1) {
                lbEngine1MoveInfo.Content = "Engine 1: " + e.MoveInfo;
            }
            if (e.LastMoveEngineIndex == 2)
            {
                lbEngine2MoveInfo.Content = "Engine 2: " + e.MoveInfo;
            }
            // For the start position this passes a null move with turn -1.
            movesVisualiser.AddMoveToTable(e.LastMove, e.LastMoveTurn);
        }
        /// <summary>
        /// Runs on the worker thread and blocks it with waits, which gives the UI time to show each
        /// move and result.
        /// </summary>
        public void StartEngineMatch(IProgress<MatchReport> progressMatchReport,
            IProgress<PositionReport> progressPosition,
            IProgress<GameStatReport> progressStartReport,
            IEngine Engine1, IEngine Engine2, int gamesTotal, int RndMoves)
        {
            for (int i = 0; i < gamesTotal; i++)
            {
                // A new Random is made for each game, and RndMoves is passed on to shape the
                // random start position.
                byte[] Position = CreateRandomStartPosition(new Random(), RndMoves);
                IEngine EngineWhite; IEngine EngineBlack;
                // Colours alternate by game: game index 0 has Engine1 as White, index 1 has
                // Engine2 as White, and so on.
                if (i % 2 == 0)
                {
                    EngineWhite = Engine1; EngineBlack = Engine2;
                }
                else
                {
                    EngineWhite = Engine2; EngineBlack = Engine1;
                }
                progressStartReport.Report(new GameStatReport(EngineWhite, EngineBlack, i, gamesTotal));
                var (GameResult, whiteCount, blackCount) = TakeSingleGame(progressPosition, Position, Engine1, Engine2, 
                                                                            EngineWhite, EngineBlack, true);

                // The totals are updated before the report is built, so the report carries counts
                // that include this game.
                UpdateGlobalResults(Engine1, EngineWhite, EngineBlack, GameResult);
                progressMatchReport.Report(new MatchReport(Engine1, Engine2, EngineWhite, EngineBlack,
                       Engine1Wins, Engine2Wins, DrawsCount, GameResult, whiteCount, blackCount, i + 1));
                // Two-second pause between games so the final result stays visible.
                Task.Delay(2000).Wait();
            }
        }

        /// <summary>
        /// Plays one game on the passed array, changing it in place move by move, and returns the
        /// scored final position.
        /// </summary>
        private static (gameResult, int, int) TakeSingleGame(IProgress<PositionReport> progressPosition,
                            byte[] Position, IEngine Engine1, IEngine Engine2, 
                            IEngine EngineWhite, IEngine EngineBlack, bool NeedRecordPositions)
        {
            // Engine index 0 marks the report as coming from no engine.
            progressPosition.Report(new PositionReport(Position, null, -1, 0, " -- "));
            Task.Delay(1000).Wait();
            // The loop ends only when the turn entry equals GameOver, so the moves must at some
            // point set it.
            while (Position[MoveTurnIndex] != GameOver)
            {
                BestMoveData bestMoveData;
                IEngine CurrEngine;
                // Any turn value other than WhiteTurn is treated as Black's turn.
                if (Position[MoveTurnIndex] == WhiteTurn) { bestMoveData = EngineWhite.ShowsBestMoveAndStat(Position); CurrEngine = EngineWhite; }
                else { bestMoveData = EngineBlack.ShowsBestMoveAndStat(Position); CurrEngine = EngineBlack; }
                // Recorded before the move is made, so the report names the side that moved even
                // if making the move changes the turn entry.
                int lastMoveTurn = Position[MoveTurnIndex];
                MakeSquareMove(Position, bestMoveData.BestMove[0], bestMoveData.BestMove[1], Position[MoveTurnIndex]);
                int lastMoveEngineIndex = 0;
                // A reference test. When both indices pick the same setup entry, SetEngineByIndex
                // still builds two objects, so the test tells them apart.
                if(CurrEngine == Engine1) lastMoveEngineIndex = 1; else lastMoveEngineIndex= 2;
                progressPosition.Report(
                    new PositionReport (Position, bestMoveData.BestMove, lastMoveTurn, lastMoveEngineIndex, bestMoveData.MoveInfo));
                // Half-second pause after each move so the board can be followed.
                Task.Delay(500).Wait();
            }
            return CalcGameResult(Position);
        }
        /// <summary>
        /// Decides the result from the counts StaticResult returns: for example 20 and 15 give
        /// WhiteWins, and equal counts give Draw.
        /// </summary>
        public static (gameResult, int , int) CalcGameResult(byte[] finalPosition)
        {
            var (whiteCount, blackCount) = StaticResult(finalPosition);
            if (whiteCount - blackCount > 0) { return (gameResult.WhiteWins, whiteCount, blackCount); }
            else if (whiteCount - blackCount < 0) { return (gameResult.BlackWins, whiteCount, blackCount); }
            else return (gameResult.Draw, whiteCount, blackCount);
        }

        /// <summary>
        /// Credits the win to whichever engine held the winning colour: in game index 1 Engine2 is
        /// White, so WhiteWins adds to Engine2Wins.
        /// </summary>
        private void UpdateGlobalResults(IEngine Engine1, IEngine EngineWhite, IEngine EngineBlack, gameResult GameResult)
        {
            switch (GameResult)
            {
                case gameResult.WhiteWins:
                    if (EngineWhite == Engine1) Engine1Wins++;
                    else Engine2Wins++;
                    break;
                case gameResult.BlackWins:
                    if (EngineBlack == Engine1) Engine1Wins++;
                    else Engine2Wins++;
                    break;
                case gameResult.Draw:
                    DrawsCount++;
                    break;
            }
        }
        /// <summary>
        /// Reloads the setup file on every call and counts the child nodes of the root in document
        /// order, the same order CreateEngineList fills the combo boxes in, so a selected index
        /// picks the matching entry.
        /// </summary>
        private (IEngine, IEngine) SetEngineByIndex(int Engine01Index, int Engine02Index)
        {
            var xmld = new XmlDocument();
            xmld.Load(EngineMatchSetupFile);
            // The absolute path needs the root element to be named Engines; otherwise nodeEngines
            // is null and the loop throws.
            XmlNode nodeEngines = xmld.DocumentElement.SelectSingleNode("/Engines");
            int engineIndex = 0;
            IEngine eng1 = null;
            IEngine eng2 = null;
            // Both indices are checked in the same pass, so equal indices build two separate
            // engine objects from one node.
            foreach (XmlNode nodeEngine in nodeEngines.ChildNodes)
            {
                if (engineIndex == Engine01Index)
                {
                    eng1 = EngineSerial.CreateEngineFromXmlNode(nodeEngine);
                }
                if (engineIndex == Engine02Index)
                {
                    eng2 = EngineSerial.CreateEngineFromXmlNode(nodeEngine);
                }
                engineIndex++;
            }
            return (eng1, eng2);
        }

        /// <summary>
        /// Fills both combo boxes with the same names in the same order and selects the first entry
        /// in each.
        /// </summary>
        public static void CreateEngineList(ComboBox player1, ComboBox player2)
        {

            player1.Items.Clear();
            player2.Items.Clear();

            var xmld = new XmlDocument();
            xmld.Load(EngineMatchSetupFile);
            XmlNode nodeEngines = xmld.DocumentElement.SelectSingleNode("/Engines");
            foreach (XmlNode nodeEngine in nodeEngines.ChildNodes)
            {
                // Every child node needs an EngineName attribute, or reading it throws.
                player1.Items.Add(nodeEngine.Attributes["EngineName"].InnerText);
                player2.Items.Add(nodeEngine.Attributes["EngineName"].InnerText);
            }
            player1.SelectedIndex = 0;
            player2.SelectedIndex = 0;
        }

    }
    /// <summary>
    /// Builds engine objects from engine nodes of the setup XML.
    /// </summary>
    static class EngineSerial
    {
        /// <summary>
        /// An unknown EngineType returns null, and the caller then fails when it uses the engine.
        /// SqlEpoch and RoundRobin matter only for PellaTroX.
        /// </summary>
        public static IEngine CreateEngineFromXmlNode(XmlNode nodeEngine, int SqlEpoch = -1, bool RoundRobin = false)
        {
            IEngine? engine = null;
            // The EngineType text must match one of the cases exactly, including letter case.
            switch (nodeEngine.Attributes["EngineType"].InnerText)
            {
                case "EngineRandom":
                    engine = CreateEngineRandom(nodeEngine); break;
                case "PellaTroX":
                    engine = CreateEnginePellaTroX(nodeEngine, SqlEpoch, RoundRobin); break;
            }
            return engine;
        }
        /// <summary>
        /// Only the name comes from the XML; the parameter text is fixed.
        /// </summary>
        public static IEngine CreateEngineRandom(XmlNode nodeEngine)
        {
            string EngineName = nodeEngine.Attributes["EngineName"].InnerText;
            string EngineParams = "Type: Random";
            IEngine engine = new Engines.EngineRandom(EngineName, EngineParams);
            return engine;
        }
        public static IEngine CreateEnginePellaTroX(XmlNode nodeEngine, int SqlEpoch, bool RoundRobin)
        {
            // Every numeric attribute is required. A missing attribute or a non-numeric value
            // throws, and ExpParam is read with the invariant culture, as the setup files write a
            // dot for the decimal point.
            int MctsLoopsMax = Convert.ToInt32(nodeEngine.Attributes["MctsLoopsMax"].InnerText);
            int NodeLoops = Convert.ToInt32(nodeEngine.Attributes["NodeLoops"].InnerText);
            float ExpParam = Convert.ToSingle(nodeEngine.Attributes["ExpParam"].InnerText, CultureInfo.InvariantCulture);
            string NNVersion = nodeEngine.Attributes["NNVersion"].InnerText;
            string NNFileName = nodeEngine.Attributes["NNFileName"].InnerText;
            // A readable summary of the numeric settings, passed to the engine as its parameter
            // text.
            string EngineParams = $"Type: PellaTroX, MCTS loops: {MctsLoopsMax} Node loops: {NodeLoops} expParam {ExpParam}";
            string EngineName;
            string NNPath;
            //SqlEpoch == -1 -> battle net
            if (SqlEpoch == -1)
            {
                // SqlEpoch keeps its default of -1 when called from SetEngineByIndex, so match
                // engines load their network from the BattleNet folder.
                EngineName = nodeEngine.Attributes["EngineName"].InnerText;
                NNPath = @"BattleNet/" + NNFileName;
            }
            else
            {
                if (!RoundRobin)
                {
                    EngineName = nodeEngine.Attributes["EngineName"].InnerText;
                    // Uses the network of the previous epoch: SqlEpoch 5 loads NNForMining(4). The
                    // name still comes from the XML.
                    NNPath = AppConst.NNForMining(SqlEpoch - 1);
                }
                else
                {
                    // Both name and network path come from AppConst for this epoch, so the node's
                    // EngineName and NNFileName are not used here.
                    EngineName = AppConst.EngineNameForSQLTournament(SqlEpoch);
                    NNPath = AppConst.NNForSqlTournament(SqlEpoch);
                }
            }
            IEngine engine = new Engines.PellaTroX(EngineName, EngineParams, NNVersion,
                    MctsLoopsMax, NodeLoops, NNPath, ExpParam);
            return engine;
        }

    }
}
