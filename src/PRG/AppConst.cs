/*
 * Builds relative paths and file names for the value and policy networks used in SQL mining and
 * SQL tournaments, plus a log file path for one test. The name helpers turn an epoch ID into a
 * bare file name. The path helpers prepend a folder constant to that name, so the mining and
 * tournament folders share one naming scheme.
 */
namespace AvalonPellaTro.PRG
{
    internal static class AppConst
    {
        public const string NNExtString = ".bin";
        public const string TxtExtString = ".txt";

        public enum SqlMatchType
        {
            Train,
            RoundRobin
        }

        /// <summary>
        /// These paths use Windows backslash separators, and each folder ends in a backslash so a
        /// file name can be appended directly.
        /// </summary>
        public const string SqlMiningDir = @"BattleNet\SqlMining\";
        public const string SqlTournamentDir = @"BattleNet\SqlTournament\";
        public const string SqlTournamentSetupFile = @"SETUP\SqlTournament.txt";

        public const string savedNetFilePath = @"BattleNet\";
        public const string test258Dir = @"Test\M258\";

        public const int GamesForSqlAutoTournament = 4;

        public static string NNForMining(int EpochID)
        {
            var FileName = NetNameForSQLTournament(EpochID);
            return SqlMiningDir + FileName;
        }

        public static string NNForSqlTournament(int EpochID)
        {
            var FileName = NetNameForSQLTournament(EpochID);
            return SqlTournamentDir + FileName;
        }

        public static string PolNetForMining(int EpochID)
        {
            var FileName = PolNetNameForSQLTournament(EpochID);
            return SqlMiningDir + FileName;
        }

        public static string PolNetForSqlTournament(int EpochID)
        {
            var FileName = PolNetNameForSQLTournament(EpochID);
            return SqlTournamentDir + FileName;
        }

        public static string FileFor258()
        {
            string FileName = "LogFile.txt";
            return test258Dir + FileName;
        }

        public static string EngineNameForSQLTournament(int EpochID)
            => $"SQL_{EpochID}";

        /// <summary>
        /// Example: epoch 12 gives ValNetSQL_12.bin, and NNForMining(12) gives
        /// BattleNet\SqlMining\ValNetSQL_12.bin.
        /// </summary>
        public static string NetNameForSQLTournament(int EpochID)
            => $"ValNetSQL_{EpochID}{NNExtString}";

        public static string PolNetNameForSQLTournament(int EpochID)
            => $"PolNetSQL_{EpochID}{NNExtString}";
    }
}
