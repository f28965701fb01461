// Stand-in for Silverlight's RangeBase, Slider, ProgressBar and ScrollBar: Minimum, Maximum and Value, kept within Minimum..Maximum (the value asked for comes back when the range takes it in).
using System;
using System.Windows.Controls.Primitives;

namespace System.Windows.Controls.Primitives
{
    public abstract class RangeBase : Control
    {
        public static readonly DependencyProperty MinimumProperty = DependencyProperty.Register("Minimum", typeof(double), typeof(RangeBase), new PropertyMetadata(0.0, OnRangeChanged));
        public static readonly DependencyProperty MaximumProperty = DependencyProperty.Register("Maximum", typeof(double), typeof(RangeBase), new PropertyMetadata(1.0, OnRangeChanged));
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value", typeof(double), typeof(RangeBase), new PropertyMetadata(0.0, OnValueChanged));

        double _requested;
        bool _coercing;

        public double Minimum
        {
            get { return (double)GetValue(MinimumProperty); }
            set { SetValue(MinimumProperty, value); }
        }

        public double Maximum
        {
            get { return (double)GetValue(MaximumProperty); }
            set { SetValue(MaximumProperty, value); }
        }

        public double Value
        {
            get { return (double)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        static void OnValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            RangeBase range = (RangeBase)d;

            if (!range._coercing)
            {
                range._requested = (double)e.NewValue;
                range.Coerce();
            }
        }

        static void OnRangeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((RangeBase)d).Coerce();
        }

        void Coerce()
        {
            _coercing = true;

            try
            {
                // Only Value is held in range here. A Maximum set below Minimum stays as set while
                // Value goes to Minimum, whereas Silverlight's RangeBase coerces Maximum itself up
                // to Minimum.
                Value = Math.Max(Minimum, Math.Min(Math.Max(Minimum, Maximum), _requested));
            }
            finally
            {
                _coercing = false;
            }
        }
    }

    public sealed class ScrollBar : RangeBase
    {
    }
}

namespace System.Windows.Controls
{
    // A slider's range is 0..10 unless set.
    public class Slider : RangeBase
    {
        public Slider()
        {
            Maximum = 10;
        }
    }

    public class ProgressBar : RangeBase
    {
    }
}
