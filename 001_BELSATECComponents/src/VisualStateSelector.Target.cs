using System.Linq;
using System.Windows;
using System.Windows.Controls;
using BELSATEC.Core;

namespace BELSATEC.Components
{
    /// <summary>
    /// The control whose visual states the selector moves.
    /// </summary>
    public partial class VisualStateSelector
    {
        /// <summary>
        /// The element itself when it is a control, else its nearest ancestor control; null when
        /// there is none (yet).
        /// </summary>
        private static FrameworkElement FindNearestStatefulControl(FrameworkElement element)
        {
            return element == null ? null : element.GetAncestorsOrSelf().OfType<Control>().FirstOrDefault();
        }
    }
}
