namespace AvalonPellaTro.PRG
{
    /// <summary>
    /// A player that answers a position with a move; the matches hold both sides through it.
    /// </summary>
    internal interface IEngine
    {
        string engineName { get; set; }
        string engineParams { get; set; }
        string moveMessage { get; set; }
        int RRobinNumber { get; set; }

        int[] ShowBestMove(byte[] Position);
        BestMoveData ShowsBestMoveAndStat(byte[] Position);
        string ShowEngineInfo();
    }
}
