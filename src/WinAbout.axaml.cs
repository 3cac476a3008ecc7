/*
 * About dialog that loads its markup layout and closes itself when its close handler runs.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;

namespace AvalonPellaTro;

public partial class WinAbout : Window
{
    public WinAbout()
    {
        InitializeComponent();
    }

    public void CloseWindow_Click(object sender, RoutedEventArgs args)
    {
        this.Close();
    }


}
