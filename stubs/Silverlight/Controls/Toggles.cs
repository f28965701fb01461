// Stand-in for Silverlight's CheckBox: a ToggleButton (a click toggles IsChecked, then runs Click and Command).
using System;
using System.Windows.Controls.Primitives;

namespace System.Windows.Controls
{
    public class CheckBox : ToggleButton
    {
    }
}
