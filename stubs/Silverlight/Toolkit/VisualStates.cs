// Stand-in for Silverlight's visual states (VisualStateManager, VisualStateGroup, VisualState), template attributes, Duration and TextAlignment.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media.Animation;

namespace System.Windows
{
    public enum TextAlignment
    {
        Center = 0,
        Left = 1,
        Right = 2,
        Justify = 3
    }

    [TypeConverter(typeof(TextConverter<Duration>))]
    public struct Duration
    {
        public Duration(TimeSpan timeSpan)
            : this()
        {
            TimeSpan = timeSpan;
        }

        public TimeSpan TimeSpan { get; private set; }

        /// <summary>
        /// Only TimeSpan text parses, so "Automatic" or "Forever", which Silverlight accepts,
        /// throws a FormatException here.
        /// </summary>
        static Duration Parse(string text)
        {
            return new Duration(TimeSpan.Parse(text, Globalization.CultureInfo.InvariantCulture));
        }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class TemplatePartAttribute : Attribute
    {
        public string Name { get; set; }

        public Type Type { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class TemplateVisualStateAttribute : Attribute
    {
        public string Name { get; set; }

        public string GroupName { get; set; }
    }

    [ContentProperty("Storyboard")]
    public sealed class VisualState : DependencyObject
    {
        public string Name { get; set; }

        public Storyboard Storyboard { get; set; }
    }

    [ContentProperty("States")]
    public sealed class VisualStateGroup : DependencyObject
    {
        public VisualStateGroup()
        {
            States = new Collection<VisualState>();
        }

        public string Name { get; set; }

        public Collection<VisualState> States { get; private set; }

        public VisualState CurrentState { get; internal set; }
    }

    /// <summary>
    /// Moves a control to a state of the groups of its template root. The current state of each
    /// group is remembered (CurrentStates); without a template the group is the one the control's
    /// TemplateVisualState attributes name, since nothing is drawn either way.
    /// </summary>
    public static class VisualStateManager
    {
        public static readonly DependencyProperty VisualStateGroupsProperty = DependencyProperty.RegisterAttached("VisualStateGroups", typeof(Collection<VisualStateGroup>), typeof(VisualStateManager), null);
        internal static readonly DependencyProperty CurrentStatesProperty = DependencyProperty.RegisterAttached("CurrentStates", typeof(Dictionary<string, string>), typeof(VisualStateManager), null);

        public static Collection<VisualStateGroup> GetVisualStateGroups(FrameworkElement obj)
        {
            Collection<VisualStateGroup> groups = (Collection<VisualStateGroup>)obj.GetValue(VisualStateGroupsProperty);

            if (groups == null)
            {
                obj.SetValue(VisualStateGroupsProperty, groups = new Collection<VisualStateGroup>());
            }

            return groups;
        }

        public static bool GoToState(Control control, string stateName, bool useTransitions)
        {
            if (control == null || stateName == null)
            {
                throw new ArgumentNullException(control == null ? "control" : "stateName");
            }

            FrameworkElement root = control.TemplateRoot as FrameworkElement;
            VisualStateGroup group = root == null ? null : GetVisualStateGroups(root).FirstOrDefault(g => g.States.Any(s => s.Name == stateName));
            string groupName = group != null ? group.Name : control.GetType().GetCustomAttributes(typeof(TemplateVisualStateAttribute), true)
                .Cast<TemplateVisualStateAttribute>().Where(a => a.Name == stateName).Select(a => a.GroupName).FirstOrDefault();
            Dictionary<string, string> current = (Dictionary<string, string>)control.GetValue(CurrentStatesProperty) ?? new Dictionary<string, string>();

            // The state's Storyboard is never begun and useTransitions is ignored. Silverlight
            // runs the storyboard and any transition.
            if (group != null)
            {
                group.CurrentState = group.States.First(s => s.Name == stateName);
            }

            current[groupName ?? stateName] = stateName;
            control.SetValue(CurrentStatesProperty, current);

            return group != null;
        }
    }
}
