/*
 * Observable list of File items; DownloadWindow watches its changes.
 */
using System.Collections.ObjectModel;
namespace BELSATEC.Components.DownloadWindow
{
    public class Files : ObservableCollection<File>
    {
    }
}
