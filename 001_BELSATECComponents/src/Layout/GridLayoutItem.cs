/*
 * Holds one cell's placement (row, column, spans), its sizing data and its empty and spacer flags
 * for a GridLayout, and reports changes in emptiness back to that GridLayout. Setting IsEmpty and
 * detaching the element both end in the same CellContentUpdated call.
 */
using System.Windows;
using BELSATEC.Core;

namespace BELSATEC.Components.Layout
{
    public class GridLayoutItem : DependencyObject
    {
        private UIElement _element;
        private bool _isEmpty;

        public GridLayoutItem()
        {
            MinWidth = double.NaN;
            MinHeight = double.NaN;
            Width = GridLayoutLength.Auto;
            Height = GridLayoutLength.Auto;
            ExtentSize = new Size(0, 0);
            Row = 0;
            RowSpan = 1;
            Column = 0;
            ColumnSpan = 1;
            // GridLayout is still null at this point, so this assignment only stores the flag and
            // notifies nothing.
            IsEmpty = false;
            IsXSpacer = false;
            IsYSpacer = false;
        }

        internal GridLayout GridLayout { get; set; }

        internal UIElement Element
        {
            get { return _element; }
            set
            {
                _element = value;
                if (null != _element)
                {
                    // The handler reads GridLayout when the event fires, not at subscription time,
                    // and reports the cell as empty once its element is detached.
                    ServerContentLoader.Current.DetachedEventForElement(_element).Detached += (s, e) =>
                    {
                        GridLayout.CellContentUpdated(this, true);
                    };
                }
            }
        }

        internal double MinWidth { get; set; }
        internal double MinHeight { get; set; }

        internal GridLayoutLength Width { get; set; }
        internal GridLayoutLength Height { get; set; }

        internal Size ExtentSize { get; set; }

        public int Row { get; set; }
        public int RowSpan { get; set; }
        public int Column { get; set; }
        public int ColumnSpan { get; set; }

        public bool IsEmpty
        {
            get { return _isEmpty; }
            set
            {
                _isEmpty = value;
                // Notifies on every set, even when the value is unchanged; before GridLayout is
                // assigned, the flag is only stored.
                if (null != GridLayout)
                {
                    GridLayout.CellContentUpdated(this, value);
                }
            }
        }
        
        public bool IsXSpacer { get; set; }
        public bool IsYSpacer { get; set; }
    
    }
}
