/*
 * Picks a uniformly random legal move for the side to move, using its own Random seeded once at
 * construction from StaticMath8Stars.GetSlowRandomSeed. ShowsBestMoveAndStat wraps that same move
 * in a BestMoveData and fills in nothing else.
 */
namespace AvalonPellaTro.Engines;

using System;
using AvalonPellaTro.Libs;
using AvalonPellaTro.PRG;


class EngineRandom : IEngine
{
    private Random random;
    public string engineName { get; set; }
    public string engineParams { get; set; }
    public int RRobinNumber { get; set; }
    public string moveMessage { get; set; } = string.Empty;
    
    public EngineRandom(string engineName, string engineParams)
    {
        this.engineName = engineName;
        this.engineParams = engineParams;
        this.RRobinNumber = 0;
        random = new Random(StaticMath8Stars.GetSlowRandomSeed());
    }


    public int[] ShowBestMove(byte[] Position)
    {
        var validatedMovesList = StaticMath8Stars.GetAllMoves(Position);
        // Next excludes its upper bound, so each index from 0 to Count-1 of the row-major move
        // list has an equal chance.
        int rndMoveNumber = random.Next(0, validatedMovesList.Count);
        int moveRow = validatedMovesList[rndMoveNumber][0];
        int moveCol = validatedMovesList[rndMoveNumber][1];

        return new int[2] { moveRow, moveCol };
    }

    public BestMoveData ShowsBestMoveAndStat(byte[] Position)
    {
        int[] bestMove = ShowBestMove(Position);

        BestMoveData dataReturn = new BestMoveData { BestMove = bestMove };

        return dataReturn;
    }

    public string ShowEngineInfo()
    {
        return "Engine Random";
    }
}
