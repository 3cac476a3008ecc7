/*
 * Sets the main window's starting state by filling the engine combo boxes for engine matches and
 * for human-versus-computer matches, then hiding the result and progress labels and two control
 * groups.
 */
namespace AvalonPellaTro.PRG
{
    internal static class AppStart
    {
        public static void SetStartParams(MainWindow mainWindow)
        {
            // === For all Tournaments ===
            EngineMatch.CreateEngineList(mainWindow.cbEngine01, 
                                         mainWindow.cbEngine02);

            HumanComputerMatch.CreateHumanEngineList
                 (mainWindow.cbHCEngine01, mainWindow.cbHCEngine02);

            // === For Human vs. Computer  ===
            mainWindow.lbProgHCResult.IsVisible = false;

            // === Human Human ===
            mainWindow.lbGameProgressInfo.IsVisible = false;

            // === Temporaly ===
            mainWindow.TestButtons.IsVisible = false;
            mainWindow.EngineSelfPlay.IsVisible = false;

        }
    }
}
