/*
 * An observable collection of DecorationValue items with no added members.
 */
using System.Collections.ObjectModel;

namespace BELSATEC.ViewModels
{
    public class DecorationValues : ObservableCollection<DecorationValue>
    {
    }
}
