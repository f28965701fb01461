using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using BELSATEC.Components;
using Xunit;

namespace BELSATEC.Tests
{
    /// <summary>The components' default styles (Themes/generic.xaml).</summary>
    // Loads markup on this process's stand-in dispatcher, which the other in-process tests replace.
    [Collection("In process")]
    public class ThemeTests
    {
        [Fact]
        public void EachTemplatedComponentGetsATemplateWithThePartsAndStatesItsCodeNames()
        {
            Dispatcher.Install();
            // InvalidServerActionControl needs the running server; the served tests show its part.
            Type[] types = typeof(FormFieldControl).Assembly.GetTypes()
                .Where(t => typeof(Control).IsAssignableFrom(t) && !t.IsAbstract && t != typeof(InvalidServerActionControl)).ToArray();
            Assert.Equal(11, types.Count(t => ((Control)Activator.CreateInstance(t)).ApplyTemplate()));
            foreach (Type type in types)
            {
                Control control = (Control)Activator.CreateInstance(type);
                control.ApplyTemplate();
                FrameworkElement root = (FrameworkElement)control.TemplateRoot;
                foreach (TemplatePartAttribute part in type.GetCustomAttributes(typeof(TemplatePartAttribute), true))
                    Assert.IsAssignableFrom(part.Type, root.FindName(part.Name));
                foreach (TemplateVisualStateAttribute state in type.GetCustomAttributes(typeof(TemplateVisualStateAttribute), true))
                    Assert.Contains(VisualStateManager.GetVisualStateGroups(root), g => g.Name == state.GroupName && g.States.Any(s => s.Name == state.Name));
            }
        }
    }
}
