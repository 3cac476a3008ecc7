/*
 * Picks a move for a board position with Monte Carlo tree search guided by one neural net that
 * returns a value head and a policy head. Each public call runs MainMCTSLoop, which repeats
 * select, expand, simulate and backpropagate a fixed number of times over a tree of TreeNodeMCTS
 * nodes. When a node is expanded, its children and the node itself go through the net in one
 * batch. The value output becomes sampled win, loss and draw counts per child, and the policy
 * output becomes each child's prior. The move played is the root child whose subtree gathered the
 * most results, with ties broken at random.
 */
using AvalonPellaTro.Libs;
using AvalonPellaTro.PRG;

using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Threading.Channels;

using TorchSharp;
using static AvalonPellaTro.Libs.LibNN8Stars;
using static AvalonPellaTro.Libs.StaticMath8Stars;
using static TorchSharp.torch;
using static TorchSharp.torch.nn;

namespace AvalonPellaTro.Engines
{
    /// <summary>
    /// EngineRFGenerationZero.PellaTroX uses MCTS and double neural net
    /// </summary>
    internal class PellaTroX : IEngine
    {
        //Engine params
        public string engineName { get; set; }
        public string engineParams { get; set; }
        public int RRobinNumber { get; set; }
        public string moveMessage { get; set; }
        /// <summary>
        /// Holds the tree of the latest search; MainMCTSLoop builds it in a local of the same name
        /// and assigns it here only after all loops finish.
        /// </summary>
        private TreeNodeMCTS treeRootNode;
        private NetVersion netVersion;
        /// <summary>
        /// Net whose forward pass returns a value tensor and a policy tensor for a batch of
        /// positions.
        /// </summary>
        private Module<Tensor, (Tensor, Tensor)> unitedNet;

        #region Class SimResult for extended loop testing, not used now

        /// <summary>
        /// Holds white win, black win and draw tallies plus a game-over flag; SetResults overwrites
        /// the three counts but leaves GameOver as it is.
        /// </summary>
        private class SimResult
        {
            public bool GameOver = false;
            public int WhiteWins = 0;
            public int BlackWins = 0;
            public int DrawsCount = 0;

            public void SetResults(int WhiteWins, int BlackWins, int DrawsCount)
            {
                this.WhiteWins = WhiteWins;
                this.BlackWins = BlackWins;
                this.DrawsCount = DrawsCount;
            }
        }
        #endregion

        /// <summary>
        /// Outcome a node is marked with by SetDirectResults once its game is over.
        /// </summary>
        private enum PosSolved {None, WhiteWins, BlackWins, Draw };

        #region Class: TreeNodeMCTS
        /// <summary>
        /// One search tree node: its position, its link to the parent, its children, and two sets
        /// of results, the node's own sampled results and the totals backpropagated from its
        /// subtree.
        /// </summary>
        private class TreeNodeMCTS
        {

            public TreeNodeMCTS parentNode;
            public List<TreeNodeMCTS> ChildNodesList = new();
            /// <summary>
            /// Child indices sorted by CreateBackPropOrderArray; BackPropagate feeds children's
            /// direct results up the tree in this order, one per loop.
            /// </summary>
            public List<int> BackPropOrder = new();

            //Direct results for node
            public int whiteWinsDirect;
            /// <summary>
            /// The direct counts are this node's own result, from value-net sampling or a finished
            /// game, and always sum to nodeLoops once set by SimulatePositionValues.
            /// </summary>
            public int blackWinsDirect;
            public int drawsDirect;
            //UCT results for node
            public int whiteWins = 0;
            public int blackWins = 0;
            public int draws = 0;
            /// <summary>
            /// Each backpropagation adds nodeLoops results and one visit, so whiteWins + blackWins
            /// + draws equals nVisits * nodeLoops.
            /// </summary>
            public int nVisits = 0;
            public float ucbValue = 0f;

            public float PriorProb = 0f;
            /// <summary>
            /// Number of children already backpropagated, also the next index into BackPropOrder;
            /// once it equals the child count, selection descends past this node.
            /// </summary>
            public int SimulatedChildNodesCount = 0;

            public PosSolved posSolved = PosSolved.None;

            public int nodeDepth;
            /// <summary>
            /// Move that led from the parent to this node; stays -1 on the root.
            /// </summary>
            public int lastMoveRow = -1;
            public int lastMoveCol = -1;
            /// <summary>
            /// Position bytes; the entry at MoveTurnIndex holds the side to move or GameOver.
            /// </summary>
            public byte[] nodePosition;

            public TreeNodeMCTS(TreeNodeMCTS parentNode, byte[] nodePosition, int nodeDepth)
            {
                this.parentNode = parentNode;
                this.nodeDepth = nodeDepth;
                this.nodePosition = nodePosition;
            }

            public int NodeMoveTurn()
            {
                return nodePosition[MoveTurnIndex];
            }

            public List<byte[]> ExtractChildPositions()
            {
                // Positions keep the order of ChildNodesList, so batch row i of the net output
                // belongs to child i.
                List<byte[]> children = new List<byte[]>(ChildNodesList.Count);
                for (int i = 0; i < ChildNodesList.Count; i++)
                {
                    children.Add(ChildNodesList[i].nodePosition);
                }
                return children;
            }

            //Store value and policy simulations results
            public void SetDirectResults(int WhiteWins, int BlackWins, int DrawsCount, bool GameOver)
            {
                this.whiteWinsDirect = WhiteWins;
                this.blackWinsDirect = BlackWins;
                this.drawsDirect = DrawsCount;
                // posSolved changes only when GameOver is true; with equal counts the node is
                // marked a draw.
                if (GameOver == true && WhiteWins > BlackWins) posSolved = PosSolved.WhiteWins;
                if (GameOver == true && BlackWins > WhiteWins) posSolved = PosSolved.BlackWins;
                if (GameOver == true && WhiteWins == BlackWins) posSolved = PosSolved.Draw;
            }
        }
        #endregion

        //Logging signal
        private bool NeedLogging { get; set; } = false;

        /// <summary>
        /// Number of select-expand-simulate-backprop rounds per move search.
        /// </summary>
        private int mctsLoopsMax { get; set; }
        /// <summary>
        /// Number of random draws per value-net evaluation, and the count given to the winner of a
        /// finished game.
        /// </summary>
        private int nodeLoops { get; set; }
        private int NodesSimulatedTotal { get; set; } = 0;
        private int ValueSimulationsTotal { get; set; } = 0;
        private int PolicySimulationsTotal { get; set; } = 0;
        private int TorchThreadsMax { get; set; } = 1;
        /// <summary>
        /// Duration of the last MainMCTSLoop in milliseconds.
        /// </summary>
        private long CalculationTime { get; set; } = 0;

        /// <summary>
        /// Weight of the policy prior term in UCB_NodeValue.
        /// </summary>
        private float expParam { get; set; }
        private Random random { get; set; }
        public string uniqueID { get; set; } = "Not defined";
        /// <summary>
        /// Readonly false, so the net stays on the CPU and LoadNetsWithParams sets six Torch
        /// threads.
        /// </summary>
        private readonly bool GPU = false;


        /// <summary>
        /// The net is loaded here, so a bad version string or file path fails at construction, not
        /// at the first move.
        /// </summary>
        public PellaTroX(string engineName, string engineParams, 
            string NNVersion, int mctsLoopsMax, int nodeLoops, 
            string netFilePath, float expParam)
        {
            //Engine and its params
            this.engineName = engineName;
            this.engineParams = engineParams;
            this.mctsLoopsMax = mctsLoopsMax;
            this.nodeLoops = nodeLoops;
            this.expParam = expParam;

            //Neural net params
            LoadNetsWithParams(NNVersion, netFilePath);

            // One generator serves value sampling, tie-breaking in selection and final move
            // choice, and the random move shortcut.
            random = new Random(GetSlowRandomSeed());
        }


        public string ShowEngineInfo()
        {
            return "Engine PellaTroX";
        }

        private void LoadNetsWithParams(string NNVersion, string NNFilePath)
        {
            // The version enum picks both the module layout and the input tensor format later used
            // by CreateNetTensor.
            netVersion = GetUnitedNetEnumFromString(NNVersion);
            unitedNet = GetNetStructure(netVersion);
            unitedNet.load(NNFilePath);
            if (GPU == true) unitedNet = unitedNet.cuda();
            // eval() puts the module in inference mode before any forward call.
            unitedNet.eval();
            if (GPU == false) torch.set_num_threads(6);
        }

        /// <summary>
        /// Use for engine vs engine competitions or for engine working as engine in APV_Chess UI
        /// </summary>
        /// <param name="Position"></param>
        /// <returns></returns>
        public int[] ShowBestMove(byte[] Position)
        {
            var figures = FiguresOnTheBoard(Position);
            // With exactly four figures on the board the search is skipped and TakeRandomMove
            // chooses the move.
            if (figures == 4)
            {
                return TakeRandomMove(random , Position);
            }

            (int bestRow, int bestCol , List<int[]> mctsValues) = MainMCTSLoop(Position);

            return [bestRow, bestCol];
        }

        /// <summary>
        /// Do not use for engine vs engine competitions! PGN comment contains heavy info. 
        /// For engine working as engine in GameLogic.cs only
        /// </summary>
        /// <param name="Position"></param>
        /// <returns></returns>
        public BestMoveData ShowsBestMoveAndStat(byte[] Position)
        {    
            // On the random-move branch no search runs, so the note shows the node count and time
            // of the most recent earlier search.
            double timeInSeconds = Math.Round((double)CalculationTime / 1000, 2);

            var figures = FiguresOnTheBoard(Position);
            if (figures == 4)
            {
                var mv = TakeRandomMove(random , Position);
                var data = new BestMoveData()
                {
                    BestMove = mv,
                    MoveInfo = $"MCTS loops: {NodesSimulatedTotal} Sec: {timeInSeconds} "
                };
                return data;
            }

            (int bestRow, int bestCol, List<int[]> mctsValues) = MainMCTSLoop(Position);
            // The note reports the time of the search just run.
            timeInSeconds = Math.Round((double)CalculationTime / 1000, 2);

            var returnData = new BestMoveData()
            {
                BestMove = [bestRow, bestCol],
                MoveInfo = $"Nodes total: {NodesSimulatedTotal} Sec: {timeInSeconds} "
            };
            return returnData; 
        }

        /// <summary>
        /// Main MCTS loop
        /// </summary>
        /// <param name="Position"></param>
        /// <returns></returns>
        private (int bestRow, int bestCol, List<int[]> mctsValues) 
            MainMCTSLoop(byte[] Position)
        {
            var stopWatch = Stopwatch.StartNew();
            // Counters are reset per search, so the reported node total covers only this move.
            NodesSimulatedTotal = 0;
            ValueSimulationsTotal = 0;
            PolicySimulationsTotal = 0;

            //Take the root node and create BackProp order array
            byte[] rootPosition = CopyPosition(Position);
            // The root gets a copy of the position, so nodes built later never share the caller's
            // array.
            TreeNodeMCTS treeRootNode = new(null, rootPosition, 0);

            //MCTS main loop
            for (int looper = 0; looper < mctsLoopsMax; looper++)
            {
                // First pass: the root is selected, expanded and batch-evaluated, and its
                // best-ordered child is backpropagated. The next passes reselect the root, skip
                // expansion and simulation, and backpropagate one more child each, until every
                // child has been added.
                SelectNode(treeRootNode, out TreeNodeMCTS selectedNode);//1
                ExpandNode(selectedNode);//2
                SimulateNode(selectedNode);//3
                BackPropagate(selectedNode);//4
            }

            stopWatch.Stop();
            this.CalculationTime = stopWatch.ElapsedMilliseconds;

            //Store proper informatkon for the move message
            this.treeRootNode = treeRootNode;

            //Finding node for the best move
            int maxSimulatedIndex = FindMaxSimulationNodeIndex(treeRootNode);
            // Precondition: mctsLoopsMax is at least one and the root has a legal move, so
            // ChildNodesList is not empty here.
            TreeNodeMCTS maxSimulatedNode = treeRootNode.ChildNodesList[maxSimulatedIndex];

            //Find MCTS values
            List<int[]> mctsValues = FindMctsValues(treeRootNode);

            //Return
            return (maxSimulatedNode.lastMoveRow, maxSimulatedNode.lastMoveCol, mctsValues); //Returning for enginning game only
        }

        //=========================================================================================
        //MCTS SELECET-EXPAND-SIMULATE-BACKPROP implementation        
        //==========================================================================================

        //MCTS: Node selection
        private void SelectNode(TreeNodeMCTS Node, out TreeNodeMCTS selectedNode)
        {
            // Descends only through nodes whose children have all been backpropagated, so a node
            // is returned when it is unexpanded, finished, or still feeding children in
            // BackPropOrder.
            if (Node.ChildNodesList.Count > 0 && Node.ChildNodesList.Count == Node.SimulatedChildNodesCount)
            {
                var nextIndex = FindNextNodeIndex(Node);
                var nextNode = Node.ChildNodesList[nextIndex];
                // Recursion depth equals the depth of the returned node.
                SelectNode(nextNode , out selectedNode);
            }
            else
                selectedNode = Node;
        }

        //MCTS: Node expansion. MCTS step 2
        private void ExpandNode(TreeNodeMCTS Node)
        {
            // Already expanded nodes are left as they are; this happens while a node is still
            // feeding its children one per loop.
            if (Node.ChildNodesList.Count > 0)
                return;

            // Finished positions get no children, so BackPropagate scores them with
            // ResultsOfFinalNode.
            if (Node.nodePosition[MoveTurnIndex] == GameOver) //It means that game is over
                return;

            List<int[]> allMoves = GetAllMoves(Node.nodePosition);
            for (int moveCounter = 0; moveCounter < allMoves.Count; moveCounter++)
            { 
                int row = allMoves[moveCounter][0];
                int col = allMoves[moveCounter][1];

                // Each child gets the position after the move and a depth one greater than its
                // parent.
                var nextPosArray = GetNextPosition(Node.nodePosition, row, col);
                TreeNodeMCTS childNode= new(Node, nextPosArray, Node.nodeDepth + 1);
                childNode.lastMoveRow = row;
                childNode.lastMoveCol = col;
                Node.ChildNodesList.Add(childNode);
            }
        }

        //MCTS: Node Simulation. MCTS step 3
        private void SimulateNode(TreeNodeMCTS treeNodeMCTS)
        {
            // Nodes without children (finished games) have nothing to evaluate.
            if (treeNodeMCTS.ChildNodesList.Count == 0)
                return;
            // A non-empty BackPropOrder means this node's children were evaluated in an earlier
            // loop, so the net runs once per expanded node.
            if (treeNodeMCTS.BackPropOrder.Count > 0)
                return;

            //Step 1 extract positions
            List<byte[]> childPositions = treeNodeMCTS.ExtractChildPositions();
                // The node's own position goes last in the batch; CalculatePolicyNetValues reads
                // the policy from that last row.
                childPositions.Add(treeNodeMCTS.nodePosition);

            //Split by pieces to make mini-batches
            List<List<int[]>> groupedMoves = new List<List<int[]>>();

            for (int i = 0; i < childPositions.Count; i++)
            {
                var onePosMoves = GetAllMoves(childPositions[i]);
                // A position with no moves gets the single move {0,0}, so every position passes a
                // non-empty move list to CreateNetTensor.
                if (onePosMoves.Count == 0)
                {
                    var smallOne = new List<int[]>();
                    smallOne.Add(new int[2]);
                    onePosMoves = smallOne;
                }
                groupedMoves.Add(onePosMoves);
            }

            //Converting to net input tensors
            var netTensor = CreateNetTensor(this.netVersion, childPositions, groupedMoves, GPU);

            try
            {
                //MCTS results
                (Tensor outputValueNet, Tensor outputPolicyNet) = unitedNet.forward(netTensor);

                // Outputs are moved to the CPU before item<float>() reads single values from them.
                outputValueNet = outputValueNet.cpu();
                outputPolicyNet = outputPolicyNet.cpu();

                //For ValueNet result simulate positions
                SimulatePositionValues(random, treeNodeMCTS.ChildNodesList, outputValueNet, nodeLoops);

                //For PolicyNet calculate node prossible values for MCTS
                CalculatePolicyNetValues(treeNodeMCTS, outputPolicyNet);

                //Create an order array for backpropagation
                CreateBackPropOrderArray(treeNodeMCTS);

                //Free the memory
                outputValueNet.Dispose();
                outputPolicyNet.Dispose();
                
            }
            finally
            {
                netTensor?.Dispose();
            }  
        }

        //MCTS: Node Back Propagation
        private void BackPropagate(TreeNodeMCTS treeNodeMCTS)
        {
            //If no child nodes then get final node results
            if (treeNodeMCTS.ChildNodesList.Count > 0)
            {
                // Backpropagates the next child in BackPropOrder; after all children are done,
                // SelectNode goes below this node, so the index stays in range.
                var nodeIndex = treeNodeMCTS.BackPropOrder[treeNodeMCTS.SimulatedChildNodesCount];
                BackPropagateNode(treeNodeMCTS.ChildNodesList[nodeIndex], 
                    treeNodeMCTS.ChildNodesList[nodeIndex].whiteWinsDirect, 
                    treeNodeMCTS.ChildNodesList[nodeIndex].blackWinsDirect, 
                    treeNodeMCTS.ChildNodesList[nodeIndex].drawsDirect);
                treeNodeMCTS.SimulatedChildNodesCount++;
            }
            else
            {
                (int whiteWins, int blackWins, int draws) = ResultsOfFinalNode(treeNodeMCTS);
                // A childless node adds its fixed finished-game result again on each visit.
                BackPropagateNode(treeNodeMCTS, whiteWins, blackWins, draws);
            }  

            //Increment loops counter
            NodesSimulatedTotal++;
        }

        //Logic for nodes backpropagatin
        private void BackPropagateNode(TreeNodeMCTS treeNodeMCTS, 
            int WhiteWins, int BlackWins, int Draws)
        {
            // Results are added to this node and then to every ancestor up to the root, each
            // gaining one visit.
            treeNodeMCTS.whiteWins += WhiteWins;
            treeNodeMCTS.blackWins += BlackWins;
            treeNodeMCTS.draws += Draws;
            treeNodeMCTS.nVisits++;

            if (treeNodeMCTS.parentNode != null)
            {
                BackPropagateNode(treeNodeMCTS.parentNode, WhiteWins, BlackWins, Draws);
            }
        }

        //Auxiliary mini-methods. Simulating position for value net
        private void SimulatePositionValues(Random rnd, List<TreeNodeMCTS> childNodes,
            Tensor outputValueNet, int NSimulations)
        {
            //here we must iterate through position
            for (int xCounter = 0; xCounter < childNodes.Count; xCounter++)
            { 

                var childNode = childNodes[xCounter];

                //This mean game is not ended
                var pos = childNode.nodePosition;
                if (pos[MoveTurnIndex] != GameOver)
                {
                    // Column 0 is read as the win chance of the side to move in the child, column
                    // 1 as the loss chance; the rest is the draw chance.
                    float chanceWinWhite = outputValueNet[xCounter][0].item<float>();
                    float chanceWinBlack = outputValueNet[xCounter][1].item<float>();
                    var threshBlack = chanceWinWhite;
                    var threshDraw = chanceWinWhite + chanceWinBlack;

                    int whiteWins = 0;
                    int blackWins = 0;
                    int drawsCount = 0;
                    for (int simCounter = 0; simCounter < NSimulations; simCounter++)
                    {
                        double generated = rnd.NextDouble();
                        // Example: column values 0.6 and 0.3 give thresholds 0.6 and 0.9, so 100
                        // draws land about 60 in whiteWins, 30 in blackWins and 10 in drawsCount.
                        if (generated <= threshBlack) whiteWins++;
                        else if (generated > threshBlack && generated <= threshDraw) blackWins++;
                        else drawsCount++;
                    }
                    // The counts are relative to the side to move, so for a black-to-move child
                    // they are swapped into white and black terms.
                    if (pos[MoveTurnIndex] == WhiteTurn)
                    {
                        childNodes[xCounter].whiteWinsDirect = whiteWins;
                        childNodes[xCounter].blackWinsDirect = blackWins;
                        childNodes[xCounter].drawsDirect = drawsCount;
                    }
                    else
                    {
                        childNodes[xCounter].whiteWinsDirect = blackWins;
                        childNodes[xCounter].blackWinsDirect = whiteWins;
                        childNodes[xCounter].drawsDirect = drawsCount;
                    }
                }
                else
                {
                    (int WhiteObjects, int BlackObjects) = StaticResult(pos);
                    // A finished child gets all NSimulations results as a win for the side with
                    // more objects from StaticResult, or as draws when the counts are equal.
                    if (WhiteObjects > BlackObjects)
                    {
                        childNodes[xCounter].whiteWinsDirect = NSimulations;
                        childNodes[xCounter].blackWinsDirect = 0;
                        childNodes[xCounter].drawsDirect = 0;
                    }
                    else if (WhiteObjects < BlackObjects)
                    {
                        childNodes[xCounter].whiteWinsDirect = 0;
                        childNodes[xCounter].blackWinsDirect = NSimulations;
                        childNodes[xCounter].drawsDirect = 0;
                    }
                    else
                    {
                        childNodes[xCounter].whiteWinsDirect = 0;
                        childNodes[xCounter].blackWinsDirect = 0;
                        childNodes[xCounter].drawsDirect = NSimulations;
                    }
                }
            }
        }

        //MCTS: Policy net value assigning
        private void CalculatePolicyNetValues(TreeNodeMCTS Node, Tensor outputPolicyNet)
        {
            // Last row of the batch, which belongs to the parent position appended in
            // SimulateNode.
            long policyNetIndex = outputPolicyNet.shape[0] - 1;

            for (int i = 0; i < Node.ChildNodesList.Count; i++)
            {
                TreeNodeMCTS currentNode = Node.ChildNodesList[i];
                int row = currentNode.lastMoveRow;
                int col = currentNode.lastMoveCol;
                // The policy is indexed by board square, row * BoardSize + col; on a board of size
                // 8, the move (2,3) reads entry 19.
                currentNode.PriorProb = outputPolicyNet[policyNetIndex][(row * BoardSize) + col].item<float>();
            }
        }

        private int FindNextNodeIndex(TreeNodeMCTS Node)
        {
            // UCB values here are at least 0 because both terms are non-negative, so a start of -1
            // means the first child always sets max.
            float max = -1f;

            //Compute ucb value for root node. Store values
            for (int index = 0; index < Node.ChildNodesList.Count; index++)
            {
                // This runs only on fully backpropagated nodes, so each child has at least one
                // visit and a non-zero result sum when nodeLoops is positive.
                UCB_NodeValue(Node.ChildNodesList[index]);
            }

            //Find max value
            for (int index = 0; index < Node.ChildNodesList.Count; index++)
            {
                if (Node.ChildNodesList[index].ucbValue > max)
                {
                    max = Node.ChildNodesList[index].ucbValue;
                }
            }

            //Find array of indices with MAX possible value
            List<int> presentedIndices = new List<int>();
            for (int index = 0; index < Node.ChildNodesList.Count; index++)
            {
                if (Node.ChildNodesList[index].ucbValue == max)
                {
                    presentedIndices.Add(index);
                }
            }

            if (presentedIndices.Count == 1)
            {
                return presentedIndices[0];
            }
            else
            {
                // Several children with the same top value are chosen among at random.
                return presentedIndices[random.Next(presentedIndices.Count)];
            }
        } 

        //Auxiliary for ValueNet
        private (int whiteWinsDirect, int blackWinsDirect, int drawsDirect) 
            ResultsOfFinalNode(TreeNodeMCTS treeNodeMCTS)
        {
            (int WhiteObjects, int BlackObjects) = StaticResult(treeNodeMCTS.nodePosition);
            // Gives nodeLoops results to one outcome, the same total that one value-net sampling
            // adds.
            if (WhiteObjects > BlackObjects) return (nodeLoops, 0, 0);
            else if (WhiteObjects < BlackObjects) return (0, nodeLoops, 0);
            else return (0, 0, nodeLoops);
        }

        //Sorting in descending order process
        private void CreateBackPropOrderArray(TreeNodeMCTS Node)
        {
            // Order value is the parent's mover score from direct results plus alpha times the
            // prior; the DataView sort puts the highest first.
            DataTable dataTable = new DataTable();
            dataTable.Columns.Add("NodeIndex", typeof(int));
            dataTable.Columns.Add("NodeOrderValue", typeof(float));

            //MCTS: Prior probabilities alpha value
            float alpha = 1.0f;

            for (int i = 0; i < Node.ChildNodesList.Count; i++)
            {
                DataRow dataRow = dataTable.Rows.Add();
                dataRow["NodeIndex"] = i;

                //Take directly values of simulation
                var ChildNode = Node.ChildNodesList[i];
                int totalDirectsCount = ChildNode.whiteWinsDirect + ChildNode.blackWinsDirect + ChildNode.drawsDirect;

                float winChanceDirect = 0f;
                // Scores are taken for the side to move in the parent, the player who chooses
                // among these children.
                if (Node.NodeMoveTurn() == WhiteTurn)
                    winChanceDirect = (ChildNode.whiteWinsDirect + 0.5f * ChildNode.drawsDirect) / totalDirectsCount;
                else
                    winChanceDirect = (ChildNode.blackWinsDirect + 0.5f * ChildNode.drawsDirect) / totalDirectsCount;

                // Example: direct results 70/20/10 with white to move give 0.75, and a prior of
                // 0.1 makes 0.85.
                dataRow["NodeOrderValue"] = winChanceDirect + 
                    alpha * Node.ChildNodesList[i].PriorProb;
            }

            DataView dataView = new DataView(dataTable);
            dataView.Sort = "NodeOrderValue DESC";
            DataTable dataTableSorted = dataView.ToTable();

            for (int i = 0; i < dataTableSorted.Rows.Count; i++)
            { 
                Node.BackPropOrder.Add((int)dataTableSorted.Rows[i]["NodeIndex"]);
            }
        }

        /// <summary>
        /// Compute UCB value for the node
        /// </summary>
        /// <param name="Node"></param>
        private void UCB_NodeValue(TreeNodeMCTS Node)
        {
            float exp;
            // Exploitation is scored for the side to move in the parent, so each level of the tree
            // chooses in favour of its own mover.
            if (Node.parentNode.nodePosition[MoveTurnIndex] == WhiteTurn)
                exp = Node.whiteWins + 0.5f * Node.draws;
            else
                exp = Node.blackWins + 0.5f * Node.draws;

            var sumResults = Node.whiteWins + Node.blackWins + Node.draws;

            // Example: whiteWins 60, blackWins 30 and draws 10 with white to move give 65 / 100 =
            // 0.65.
            float exploitValue = exp / sumResults;

            // Example: expParam 1.5, prior 0.2, 16 parent visits and 3 child visits give 1.5 * 0.2
            // * 4 / 4 = 0.3, so UCB is 0.95.
            float priorUcbValue =
                expParam * 
                Node.PriorProb * 
                ((float)(Math.Sqrt(Node.parentNode.nVisits) / (1 + Node.nVisits)));

            Node.ucbValue = exploitValue + priorUcbValue;
        }

        //Find values for all moves for MCTS console output and LLM consuptoin
        private List<int[]> FindMctsValues(TreeNodeMCTS Node)
        {
            List<int[]> indicesList = new();
            for (int index = 0; index < Node.ChildNodesList.Count; index++)
            {
                var childNode = Node.ChildNodesList[index];
                // Each entry is the move's row, column and the total results gathered in its
                // subtree.
                int[] rowColsims = new int[3] { childNode.lastMoveRow, childNode.lastMoveCol,
                    (childNode.whiteWins + childNode.blackWins + childNode.draws) };

                indicesList.Add(rowColsims);
            }
            return indicesList;
        }


        //Find index of the best knot with most NSimulated nodes value
        private int FindMaxSimulationNodeIndex(TreeNodeMCTS Node)
        {
            //Find biggest number of simulations
            int max = 0;
            // Totals are multiples of nodeLoops, so counting results ranks children as counting
            // visits would.
            for (int index = 0; index < Node.ChildNodesList.Count; index++)
            {
                int number = GetSimulatedNodesNumber(Node.ChildNodesList[index]);
                if (number > max)
                {
                    max = number;
                }
            }


            //Find maximum indices
            List<int> presentedIndices = new List<int>();
            for (int index = 0; index < Node.ChildNodesList.Count; index++)
            {
                if (GetSimulatedNodesNumber(Node.ChildNodesList[index]) == max)
                {
                    presentedIndices.Add(index);
                }
            }

            if (presentedIndices.Count == 1)
            {
                return presentedIndices[0];
            }
            else
            {
                // Equally visited children are chosen among at random.
                return presentedIndices[random.Next(presentedIndices.Count)];
            }
        }

        //Returnes total number of checked positions for the node, for Engine: Max, for GUI logging: UCB for all nodes
        private static int GetSimulatedNodesNumber(TreeNodeMCTS Node)
        {
            // Sum of all results backpropagated into the node, equal to its visit count times
            // nodeLoops.
            return Node.whiteWins + Node.blackWins + Node.draws;
        }

    }
}
