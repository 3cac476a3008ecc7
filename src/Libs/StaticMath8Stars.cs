/*
 * Implements the rules of a 10x10 capture-by-enclosure board game on a 101-byte position: bytes 0
 * to 99 are squares at row*10+col and byte 100 holds the side to move or GameOver. TrySquareMove
 * accepts an empty, unprotected square from which ScanVector finds a run of opponent pieces closed
 * by an own piece. MakeSquareMove flips those runs, and then ChangeMoveTurn chooses who moves
 * next. Because the turn codes equal the piece codes, the turn byte is passed straight in as the
 * piece to play. Move lists, copies, counts, string conversion, random starts and batch splits
 * build on these.
 */
namespace AvalonPellaTro.Libs;

using System;
using System.Collections.Generic;
using System.Threading.Tasks;

static class StaticMath8Stars
{
    public static DateTime globalStart = new DateTime();
    public const int BoardSize = 10;
    public const byte WhiteTurn = 1;
    public const byte BlackTurn = 2;
    public const byte GameOver = 100;
    public const byte EmptyFig = 0;
    public const byte WhiteFig = 1;
    public const byte BlackFig = 2;
    /// <summary>
    /// Equals EmptyFigCount of the standard start position: 96 empty squares less the 12 protected
    /// ones.
    /// </summary>
    public const int EmptyFigStartBoard = 84;
    /// <summary>
    /// 100 board squares followed by one turn byte at MoveTurnIndex.
    /// </summary>
    public const int PosArrayLength = 101;
    public const int MoveTurnIndex = 100;
    public const int VectorMovesCountIndex = 0;
    public const int nOutputsValNet = 3;
    public const int nOutputsPolNet = 100;

    // vectors for 10x10 board:
    private static readonly int[,] LineVectors = {
    { 1, 1},
    { 0, 1},
    {-1, 1},
    {-1, 0},
    {-1,-1},
    { 0,-1},
    { 1,-1},
    { 1, 0},
    };

    /// <summary>
    /// The four corners and the two edge squares beside each corner; TrySquareMove refuses them,
    /// and EmptyFigCount subtracts their count of 12.
    /// </summary>
    private static readonly int[,] protectedSquares = {
        {0,0},{0,1},{0,8},{0,9}, {1,0},{1,9}, {8,0},{8,9}, {9,0},{9,1},{9,8},{9,9}};
    /// <summary>
    /// Linear search over the 12 entries; returns true only for an exact row and column match.
    /// </summary>
    internal static bool IsProtectedSquare(int Row, int Col)
    {
        for (int i = 0; i < protectedSquares.GetLength(0); i++)
        {
            if (Row == protectedSquares[i, 0] && Col == protectedSquares[i, 1])
                return true;
        }
        return false;
    }

    /// <summary>
    /// Walks outward from the move square one (DeltaRow, DeltaCol) step at a time and counts
    /// consecutive opponent pieces, returning that count only when the run ends on a piece of the
    /// mover; reaching an empty square or the edge returns 0. For example, White moving to (4,3) in
    /// direction (0,1) over Black at (4,4) and White at (4,5) returns 1.
    /// </summary>
    private static int ScanVector(
        byte[] Position,
        int moveRow, int moveCol,
        int FigValue,
        int DeltaRow, int DeltaCol)
    {
        int HowManyCaptured = 0;
        int CurrentFig = 0;
        int OpponentFig = 0;
        // Any FigValue other than WhiteFig or BlackFig leaves both codes 0, so no square counts as
        // opponent or own and the scan can only return 0; this is how a GameOver turn byte yields
        // no moves.
        switch (FigValue)
        {
            case WhiteFig:
                CurrentFig = WhiteFig;
                OpponentFig = BlackFig;
                break;
            case BlackFig:
                CurrentFig = BlackFig;
                OpponentFig = WhiteFig;
                break;
        }

        // Ten steps always suffice, because any of the eight directions leaves the board within
        // BoardSize steps, so the loop ends through one of its breaks.
        for (int step = 1; step <= BoardSize; step++)
        {
            int currRow = moveRow + step * DeltaRow;
            int currCol = moveCol + step * DeltaCol;

            if (!SquareIsInBoard(currRow, currCol))
            {
                HowManyCaptured = 0;
                break;
            }

            //we checked - we are inside the board
            int currSquareFig = GetPosSquare(Position, currRow, currCol);

            if (currSquareFig == EmptyFig)
            {
                HowManyCaptured = 0;
                break;
            }
            else
            {
                if (currSquareFig == OpponentFig)
                {
                    HowManyCaptured++;
                }
                else if (currSquareFig == CurrentFig)
                {
                    break;
                }
            }
        }
        return HowManyCaptured;
    }

    /// <summary>
    /// A move is legal only if the square is empty, is not protected, and at least one of the eight
    /// directions captures; it returns at the first capturing direction and does not alter
    /// Position.
    /// </summary>
    public static bool TrySquareMove(byte[] Position, int Row, int Col, int FigValue)
    {
        if (GetPosSquare(Position, Row, Col) != EmptyFig)
        {
            return false;
        }

        if (IsProtectedSquare(Row, Col))
        {
            return false;
        }

        for (int i = 0; i < LineVectors.GetLength(0); i++)
        {
            (int Deltarow, int Deltacol) = (LineVectors[i, 0], LineVectors[i, 1]);

            int movefigcaptured = ScanVector(Position, Row, Col, FigValue, Deltarow, Deltacol);

            if (movefigcaptured > 0)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Does not check legality, so callers pass moves from GetAllMoves or TrySquareMove. Setting
    /// the new piece first does not affect the scans, which start one step away, and the eight rays
    /// share only their origin, so flipping along one cannot change what another scan sees.
    /// </summary>
    public static void MakeSquareMove(byte[] Position, int Row, int Col, byte FigValue)
    {
        SetPosSquare(Position, Row, Col, FigValue);

        for (int i = 0; i < 8; i++)
        {
            (int Deltarow, int Deltacol) = (LineVectors[i, 0], LineVectors[i, 1]);
            int movefigcaptured = ScanVector(Position, Row, Col, FigValue, Deltarow, Deltacol);

            for (int step = 1; step <= movefigcaptured; step++)
            {
                SetPosSquare(Position, Row + step * Deltarow, Col + step * Deltacol, FigValue);
            }
        }

        // Runs after the flips so the move tests for the next side see the updated board.
        ChangeMoveTurn(Position, FigValue);

    }

    /// <summary>
    /// Hands the turn to the opponent if they have a legal move, otherwise back to the mover, and
    /// sets GameOver when neither side can move; AnyMovesExists reads the turn byte, so that byte
    /// is written before each call.
    /// </summary>
    private static void ChangeMoveTurn(byte[] Position, int FigValue)
    {
        // its supposed that function works only with
        // FigValue == WhiteFig or FigValue == BlackFig

        byte CurrentTurn = 0;
        byte NewTurn = 0;
        switch (FigValue)
        {
            case WhiteFig:
                CurrentTurn = WhiteTurn;
                NewTurn = BlackTurn;
                break;
            case BlackFig:
                CurrentTurn = BlackTurn;
                NewTurn = WhiteTurn;
                break;
        }

        Position[MoveTurnIndex] = NewTurn;

        if (AnyMovesExists(Position))
        {
            return;
        }

        Position[MoveTurnIndex] = CurrentTurn;

        if (AnyMovesExists(Position))
        {
            return;
        }

        Position[MoveTurnIndex] = GameOver;
    }

    public static void SetPosSquare(byte[] Position, int Row, int Col, byte FigValue)
    {
        int Indx = IndxRowCol(Row, Col);
        Position[Indx] = FigValue;
    }

    /// <summary>
    /// Declared as an extension, so Position.GetPosSquare(row, col) also works; there is no bounds
    /// check beyond the array's own.
    /// </summary>
    public static int GetPosSquare(this byte[] Position, int Row, int Col)
    {
        int Indx = IndxRowCol(Row, Col);
        return Position[Indx];
    }

    /// <summary>
    /// Inverse of IndxRowCol: index 47 gives (4, 7).
    /// </summary>
    public static (int row, int col) RowColFromIndx(int posArrayIndex)
    {
        int row = posArrayIndex / BoardSize;
        int col = posArrayIndex - row * BoardSize;

        return (row, col);
    }

    private static bool SquareIsInBoard(int row, int col)
    {
        if (row >= 0 && row < BoardSize && col >= 0 && col < BoardSize)
            return true;

        return false;
    }

    public enum gameResult
    {
        WhiteWins,
        BlackWins,
        Draw,
    };

    public static int IndxRowCol(int row, int col)
    {
        return row * BoardSize + col;
    }

    /// <summary>
    /// Waits 25 ms, then returns a seed from 0 to 999999 drawn from a fresh default Random.
    /// </summary>
    public static int GetSlowRandomSeed()
    {
        Task.Delay(25).Wait();
        Random seedRandom = new Random();
        int seed = seedRandom.Next(1000000);
        return seed;
    }

    /// <summary>
    /// Plays a random number of random legal moves from the standard start position, each by the
    /// side in the current turn byte, using the caller's Random for both choices.
    /// </summary>
    public static byte[] CreateRandomStartPosition(Random rnd, int rndMovesTotal)
    {
        int movesCount = RandomMovesCount();
        byte[] initPosition = CreateStandardInitialPosition();

        for (int i = 0; i < movesCount; i++)
        {
            int[] move = TakeRandomMove(rnd, initPosition);
            MakeSquareMove(initPosition, move[0], move[1], initPosition[MoveTurnIndex]);
        }

        return initPosition;

        // Splits [0, 1] into rndMovesTotal equal intervals and returns the 1-based index of the
        // interval holding a uniform draw. With rndMovesTotal 4 the bounds are 0, 0.25, 0.5, 0.75
        // and 1, and a draw of 0.6 gives 3 moves.
        int RandomMovesCount()
        {
            if (rndMovesTotal == 0)
            {
                return 0;
            }

            double step = 1d / rndMovesTotal;
            double[] bounds = new double[rndMovesTotal + 1];

            for (int i = 0; i < bounds.Length; i++)
            {
                if (i == 0)
                {
                    bounds[i] = 0d;
                }
                else if (i == bounds.Length - 1)
                {
                    // Setting the last bound to exactly 1 keeps rounding in step*i from leaving a
                    // gap just below 1.
                    bounds[i] = 1d;
                }
                else
                {
                    bounds[i] = step * i;
                }
            }

            double randValue = rnd.NextDouble();

            for (int i = 0; i < bounds.Length; i++)
            {
                if (randValue > bounds[i] && randValue < bounds[i + 1])
                {
                    return i + 1;
                }
            }

            return 0;
        }
    }

    public static int[] TakeRandomMove(Random rnd, byte[] Position)
    {
        var validatedMovesList = GetAllMoves(Position);
        int rndMoveNumber = rnd.Next(0, validatedMovesList.Count);
        int moveRow = validatedMovesList[rndMoveNumber][0];
        int moveCol = validatedMovesList[rndMoveNumber][1];
        return new int[2] { moveRow, moveCol };
    }

    /// <summary>
    /// Scans all 100 squares in row-major order, so moves come out sorted by row and then by
    /// column; the side is read from the turn byte.
    /// </summary>
    public static List<int[]> GetAllMoves(byte[] Position)
    {
        List<int[]> validMoves = new List<int[]>();

        for (int rRow = 0; rRow < BoardSize; rRow++)
        {
            for (int rCol = 0; rCol < BoardSize; rCol++)
            {
                if (TrySquareMove(Position, rRow, rCol, Position[MoveTurnIndex]))
                {
                    validMoves.Add(new int[2] { rRow, rCol });
                }
            }
        }

        return validMoves;
    }

    // this method does not use multithreading
    public static List<List<int[]>> GetAllMovesForListOfPositions(List<byte[]> positionList)
    {
        // The result at index j holds the moves of positionList[j]; the capacity is preset to the
        // list size.
        List<List<int[]>> allMovesForPositionList = new List<List<int[]>>(positionList.Count);

        for (int j = 0; j < positionList.Count; j++)
        {
            List<int[]> validMoves = GetAllMoves(positionList[j]);
            allMovesForPositionList.Add(validMoves);
        }

        return allMovesForPositionList;
    }

    /// <summary>
    /// Copies exactly PosArrayLength bytes, both the board and the turn byte, into a new array; a
    /// longer source is truncated.
    /// </summary>
    public static byte[] CopyPosition(byte[] sourcePosition)
    {
        byte[] newPosition = new byte[PosArrayLength];
        for (int i = 0; i < PosArrayLength; i++)
        {
            newPosition[i] = sourcePosition[i];
        }
        return newPosition;
    }

    /// <summary>
    /// Works on a copy, so the input position is left untouched; the mover is the side in the
    /// input's turn byte.
    /// </summary>
    public static byte[] GetNextPosition(byte[] Position, int moveRow, int moveCol)
    {
        byte[] newPosition = new byte[PosArrayLength];

        for (int i = 0; i < PosArrayLength; i++)
        {
            newPosition[i] = Position[i];
        }

        MakeSquareMove(newPosition, moveRow, moveCol, Position[MoveTurnIndex]);

        return newPosition;
    }

    /// <summary>
    /// Output order matches movesList, so nextPositionList[i] is the result of playing
    /// movesList[i].
    /// </summary>
    public static List<byte[]> GetAllNextPositions(byte[] Position, List<int[]> movesList)
    {
        List<byte[]> nextPositionList = new List<byte[]>(movesList.Count);

        for (int i = 0; i < movesList.Count; i++)
        {
            byte[] nextPosition = GetNextPosition(Position, movesList[i][0], movesList[i][1]);
            nextPositionList.Add(nextPosition);
        }

        return nextPositionList;
    }

    public static (int whites, int blacks) StaticResult(byte[] Position)
    {
        int White = 0;
        int Black = 0;
        for (int Row = 0; Row < BoardSize; Row++)
        {
            for (int Col = 0; Col < BoardSize; Col++)
            {
                switch (GetPosSquare(Position, Row, Col))
                {
                    case WhiteFig:
                        White++;
                        break;
                    case BlackFig:
                        Black++;
                        break;
                }
            }
        }
        return (White, Black);
    }

    public static int EmptyFigCount(byte[] Position)
    {
        int Empty = 0;
        for (int Row = 0; Row < BoardSize; Row++)
        {
            for (int Col = 0; Col < BoardSize; Col++)
            {
                int Figure = GetPosSquare(Position, Row, Col);

                if (Figure != EmptyFig)
                {
                    continue;
                }

                Empty++;
            }
        }

        // Subtracts the 12 protected squares, so for the standard start position the result is 96
        // minus 12, which is 84 and matches EmptyFigStartBoard.
        return Empty - protectedSquares.GetLength(0);
    }

    public static int FiguresOnTheBoard(byte[] Position)
    {
        int Figs = 0;
        for (int Row = 0; Row < BoardSize; Row++)
        {
            for (int Col = 0; Col < BoardSize; Col++)
            {
                switch (GetPosSquare(Position, Row, Col))
                {
                    case WhiteFig:
                        Figs++;
                        break;
                    case BlackFig:
                        Figs++;
                        break;
                }
            }
        }

        return Figs;
    }

    /// <summary>
    /// Stops at the first legal square instead of building the full list as GetAllMoves does;
    /// ChangeMoveTurn calls it for the side in the turn byte.
    /// </summary>
    private static bool AnyMovesExists(byte[] Position)
    {
        for (int rRow = 0; rRow < BoardSize; rRow++)
        {
            for (int rCol = 0; rCol < BoardSize; rCol++)
            {
                if (TrySquareMove(Position, rRow, rCol, Position[MoveTurnIndex]))
                {
                    return true;
                }
            }
        }

        return false;
    }

    /// <summary>
    /// A new array starts zeroed, so every other square is empty; Black has the first turn.
    /// </summary>
    public static byte[] CreateStandardInitialPosition()
    {
        byte[] Position = new byte[PosArrayLength];
        Position[MoveTurnIndex] = BlackTurn;

        SetPosSquare(Position, 5, 4, WhiteFig);
        SetPosSquare(Position, 5, 5, BlackFig);
        SetPosSquare(Position, 4, 4, BlackFig);
        SetPosSquare(Position, 4, 5, WhiteFig);

        return Position;
    }

    /// <summary>
    /// Parses dot-separated decimal bytes, the inverse of PosArrayToString; the array length is the
    /// number of parts, so "0.1.2" gives three bytes, and a part outside 0 to 255 makes byte.Parse
    /// throw.
    /// </summary>
    public static byte[] PosStringToByteArray(string posString)
    {
        string[] posStringSplit = posString.Split('.');

        byte[] newByteArray = new byte[posStringSplit.Length];

        for (int indx = 0; indx < posStringSplit.Length; indx++)
        {
            newByteArray[indx] = byte.Parse(posStringSplit[indx]);
        }
        return newByteArray;
    }

    public static string PosArrayToString(byte[] Position)
    {
        return string.Join<byte>('.', Position);
    }

    /// <summary>
    /// Builds a permutation of 0 to arrSize-1 by pairing each index with a random double, sorting
    /// the pairs with IntSort.NNOrder, and reading the indices back in sorted order.
    /// </summary>
    public static int[] GetRandomSortedArray(Random rnd, int arrSize)
    {
        List<IntSort> randNumberList = new List<IntSort>(arrSize);

        for (int i = 0; i < arrSize; i++)
        {
            randNumberList.Add(new IntSort(i, rnd.NextDouble()));
        }

        IntSort.NNOrder randorder = new IntSort.NNOrder();
        randNumberList.Sort(randorder);
        int[] randNumberArray = new int[arrSize];

        for (int i = 0; i < arrSize; i++)
        {
            randNumberArray[i] = randNumberList[i].IntIndex;
        }

        return randNumberArray;
    }

    /// <summary>
    /// Each entry holds an inclusive start and end index. With 10 items and 3 batches WorkPerBatch
    /// is 4, which gives [0,3], [4,7] and [8,9].
    /// </summary>
    public static List<int[]> MiniBatchSplit(int NMiniBatches, int ArrayLength)
    {
        List<int[]> bounds = new List<int[]>(NMiniBatches);
        // Rounding the batch size up can leave the last batches with a start past their end, and
        // no end passes the last index. For example, 5 items in 4 batches gives [4,4] and a final
        // batch of [6,4]. NMiniBatches of 0 throws on the modulo.
        int WorkPerBatch;
        if (ArrayLength % NMiniBatches == 0)
        {
            WorkPerBatch = ArrayLength / NMiniBatches;
        }
        else
        {
            WorkPerBatch = (ArrayLength / NMiniBatches) + 1;
        }

        for (int i = 0; i < NMiniBatches; i++)
        {
            bounds.Add(new int[2]);
            bounds[i][0] = WorkPerBatch * i;
            if (i != NMiniBatches - 1)
            {
                bounds[i][1] = Math.Min(bounds[i][0] + WorkPerBatch - 1, ArrayLength - 1);
            }
            else
            {
                bounds[i][1] = ArrayLength - 1; //the last batch takes all the rest of the data
            }
        }
        return bounds;
    }
}
