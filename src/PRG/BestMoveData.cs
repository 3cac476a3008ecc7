namespace AvalonPellaTro.PRG
{
    /// <summary>
    /// A move as {row, col} with the engine's note on how it was found.
    /// </summary>
    internal class BestMoveData
    {
        public int[] BestMove { get; set; }
        public string MoveInfo { get; set; }
    }
}
