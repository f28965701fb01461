/*
 * Stores five values as dependency properties, so UI bindings to them refresh when they change:
 * sent-data text, a count of validated server actions, and keyboard, focus-holder and profiling
 * text. Each CLR property is a thin wrapper that reads and writes its registered property through
 * GetValue and SetValue, with no other logic.
 */
using System;
using System.Windows;

namespace BELSATEC
{
    public class DevelopmentBarData : DependencyObject
    {
        /// <summary>
        /// These names must stay identical to the strings passed to Register below, or lookups by
        /// these constants will not match the registered properties.
        /// </summary>
        public const string SentDataPropertyName = "SentData";
        public const string ValidatedServerActionsPropertyName = "ValidatedServerActions";
        public const string KeyboardInfoPropertyName = "KeyboardInfo";
        public const string FocusHolderPropertyName = "FocusHolder";
        public const string ProfilingInfoPropertyName = "ProfilingInfo";

        /// <summary>
        /// Null metadata registers no default value and no change callback.
        /// </summary>
        public static readonly DependencyProperty SentDataProperty = DependencyProperty.Register("SentData", typeof(String), typeof(DevelopmentBarData), null);
        public static readonly DependencyProperty ValidatedServerActionsProperty = DependencyProperty.Register("ValidatedServerActions", typeof(int), typeof(DevelopmentBarData), null);
        public static readonly DependencyProperty KeyboardInfoProperty = DependencyProperty.Register("KeyboardInfo", typeof(String), typeof(DevelopmentBarData), null);
        public static readonly DependencyProperty FocusHolderProperty = DependencyProperty.Register("FocusHolder", typeof(String), typeof(DevelopmentBarData), null);
        public static readonly DependencyProperty ProfilingInfoProperty = DependencyProperty.Register("ProfilingInfo", typeof(String), typeof(DevelopmentBarData), null);


        /// <summary>
        /// Setters go through SetValue, so they must be called on the thread that created this
        /// DependencyObject.
        /// </summary>
        public String SentData
        {
            get { return (String)GetValue(SentDataProperty); }
            set { SetValue(SentDataProperty, value); }
        }

        public int ValidatedServerActions
        {
            get { return (int)GetValue(ValidatedServerActionsProperty); }
            set { SetValue(ValidatedServerActionsProperty, value); }
        }

        public String KeyboardInfo
        {
            get { return (String)GetValue(KeyboardInfoProperty); }
            set { SetValue(KeyboardInfoProperty, value); }
        }

        public String FocusHolder
        {
            get { return (String)GetValue(FocusHolderProperty); }
            set { SetValue(FocusHolderProperty, value); }
        }

        public String ProfilingInfo
        {
            get { return (String)GetValue(ProfilingInfoProperty); }
            set { SetValue(ProfilingInfoProperty, value); }
        }

    }
}
