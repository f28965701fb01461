/*
 * Content control that hosts a GridLayout and hands it the Canvas named Lines from its template,
 * on which that layout can place its grid lines. ShowGridLines switches that canvas between
 * visible and collapsed.
 */
using System.Windows.Controls;
using System.Windows;
namespace BELSATEC.Components.Layout
{
    public class GridLayoutLines : ContentControl
    {
        public GridLayoutLines()
        {
            this.DefaultStyleKey = typeof(GridLayoutLines);
        }

        private GridLayout _gridLayout;
        private Canvas _lines;
        public const string ShowGridLinesPropertyName = "ShowGridLines";
        public static readonly DependencyProperty ShowGridLinesProperty =
            DependencyProperty.Register
            (
                "ShowGridLines",
                typeof(bool),
                typeof(GridLayoutLines),
                new PropertyMetadata(true, OnShowGridLinesPropertyChanged)
            );

        public bool ShowGridLines
        {
            get { return (bool)GetValue(ShowGridLinesProperty); }
            set { SetValue(ShowGridLinesProperty, value); }
        }

        static void OnShowGridLinesPropertyChanged
            ( DependencyObject d
            , DependencyPropertyChangedEventArgs e
            )
        {
            var gridLayoutLines = d as GridLayoutLines;
            // Before the template is applied there is no canvas; the stored value is applied later
            // by SetLineContainer.
            if (gridLayoutLines._lines != null)
            {
                gridLayoutLines._lines.Visibility = (bool)e.NewValue 
                    ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            _lines = GetTemplateChild("Lines") as Canvas;
            SetLineContainer();
        }

        /// <summary>
        /// Runs from both OnApplyTemplate and OnContentChanged because either the template or the
        /// content may arrive first. It acts only once both are present.
        /// </summary>
        private void SetLineContainer()
        {
            if (_gridLayout != null && _lines != null)
            {
                _lines.Visibility = ShowGridLines ? Visibility.Visible : Visibility.Collapsed;
                _gridLayout.SetLineContainer(_lines);
            }
        }
        protected override void OnContentChanged(object oldContent, object newContent)
        {
            base.OnContentChanged(oldContent, newContent);
            // Content that is not a GridLayout leaves this field null, so no line container is
            // passed on.
            _gridLayout = newContent as GridLayout;
            SetLineContainer();
        }
    }
}
