/*
 * An observable collection of DecorationStyle items that adds no members of its own.
 */
using System.Collections.ObjectModel;

namespace BELSATEC.ViewModels
{
    public class DecorationStyles : ObservableCollection<DecorationStyle>
    {
    }
}
