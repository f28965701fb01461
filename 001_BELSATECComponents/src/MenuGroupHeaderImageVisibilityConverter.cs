using System;
using System.Linq;
using System.Windows;
using BELSATEC.ViewModels;

namespace BELSATEC.Components
{
    public class MenuGroupHeaderImageVisibilityConverter : IComputedPropertyConverter
    {
        public IDisposable Convert(ComputedPropertyContext property)
        {
            var vm = property.ViewModel as ActionViewGroup;

            // Visible only for an ActionViewGroup with at least one item whose Header has an
            // Image; otherwise Collapsed.
            property.ConvertedValue = vm != null && vm.Items.Any(i => i.Header != null && i.Header.Image != null)
                ? Visibility.Visible
                : Visibility.Collapsed;

            return null;
        }

        public void ConvertBack(ComputedPropertyContext property)
        {
            throw new NotImplementedException();
        }
    }
}
