using System.Windows;

namespace FineUI;

/// <summary>
/// Opens MainWindow at start; the window itself checks the patch data.
/// </summary>
public partial class App : Application
{
}
