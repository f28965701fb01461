// Stand-in for Silverlight's Control (templates, theme styles, focus), ContentControl, ContentPresenter and UserControl.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;

namespace System.Windows.Controls
{
    public partial class Control : FrameworkElement
    {
        public static readonly DependencyProperty IsEnabledProperty = DependencyProperty.Register("IsEnabled", typeof(bool), typeof(Control), new PropertyMetadata(true));
        public static readonly DependencyProperty ForegroundProperty = DependencyProperty.Register("Foreground", typeof(Brush), typeof(Control), null);
        public static readonly DependencyProperty BackgroundProperty = DependencyProperty.Register("Background", typeof(Brush), typeof(Control), null);
        public static readonly DependencyProperty BorderBrushProperty = DependencyProperty.Register("BorderBrush", typeof(Brush), typeof(Control), null);
        public static readonly DependencyProperty BorderThicknessProperty = DependencyProperty.Register("BorderThickness", typeof(Thickness), typeof(Control), null);
        public static readonly DependencyProperty PaddingProperty = DependencyProperty.Register("Padding", typeof(Thickness), typeof(Control), null);
        public static readonly DependencyProperty FontSizeProperty = DependencyProperty.Register("FontSize", typeof(double), typeof(Control), new PropertyMetadata(11.0));
        public static readonly DependencyProperty FontFamilyProperty = DependencyProperty.Register("FontFamily", typeof(FontFamily), typeof(Control), new PropertyMetadata(new FontFamily("Portable User Interface")));
        public static readonly DependencyProperty FontWeightProperty = DependencyProperty.Register("FontWeight", typeof(FontWeight), typeof(Control), new PropertyMetadata(FontWeights.Normal));
        public static readonly DependencyProperty HorizontalContentAlignmentProperty = DependencyProperty.Register("HorizontalContentAlignment", typeof(HorizontalAlignment), typeof(Control), null);
        public static readonly DependencyProperty VerticalContentAlignmentProperty = DependencyProperty.Register("VerticalContentAlignment", typeof(VerticalAlignment), typeof(Control), null);
        public static readonly DependencyProperty TemplateProperty = DependencyProperty.Register("Template", typeof(ControlTemplate), typeof(Control), new PropertyMetadata(OnTemplateChanged));
        internal static readonly DependencyProperty DefaultStyleKeyProperty = DependencyProperty.Register("DefaultStyleKey", typeof(object), typeof(Control), null);

        // Each assembly's Themes/generic.xaml, loaded once (null when it has none).
        static readonly Dictionary<Assembly, ResourceDictionary> _themes = new Dictionary<Assembly, ResourceDictionary>();

        ControlTemplate _appliedTemplate;
        bool _themeApplied;

        public bool IsEnabled
        {
            get { return (bool)GetValue(IsEnabledProperty); }
            set { SetValue(IsEnabledProperty, value); }
        }

        public Brush Foreground
        {
            get { return (Brush)GetValue(ForegroundProperty); }
            set { SetValue(ForegroundProperty, value); }
        }

        public Brush Background
        {
            get { return (Brush)GetValue(BackgroundProperty); }
            set { SetValue(BackgroundProperty, value); }
        }

        public Brush BorderBrush
        {
            get { return (Brush)GetValue(BorderBrushProperty); }
            set { SetValue(BorderBrushProperty, value); }
        }

        public Thickness BorderThickness
        {
            get { return (Thickness)GetValue(BorderThicknessProperty); }
            set { SetValue(BorderThicknessProperty, value); }
        }

        public Thickness Padding
        {
            get { return (Thickness)GetValue(PaddingProperty); }
            set { SetValue(PaddingProperty, value); }
        }

        public double FontSize
        {
            get { return (double)GetValue(FontSizeProperty); }
            set { SetValue(FontSizeProperty, value); }
        }

        public FontFamily FontFamily
        {
            get { return (FontFamily)GetValue(FontFamilyProperty); }
            set { SetValue(FontFamilyProperty, value); }
        }

        public FontWeight FontWeight
        {
            get { return (FontWeight)GetValue(FontWeightProperty); }
            set { SetValue(FontWeightProperty, value); }
        }

        public HorizontalAlignment HorizontalContentAlignment
        {
            get { return (HorizontalAlignment)GetValue(HorizontalContentAlignmentProperty); }
            set { SetValue(HorizontalContentAlignmentProperty, value); }
        }

        public VerticalAlignment VerticalContentAlignment
        {
            get { return (VerticalAlignment)GetValue(VerticalContentAlignmentProperty); }
            set { SetValue(VerticalContentAlignmentProperty, value); }
        }

        public ControlTemplate Template
        {
            get { return (ControlTemplate)GetValue(TemplateProperty); }
            set { SetValue(TemplateProperty, value); }
        }

        protected object DefaultStyleKey
        {
            get { return GetValue(DefaultStyleKeyProperty); }
            set { SetValue(DefaultStyleKeyProperty, value); }
        }

        // The root of the applied template: the control's single visual child.
        internal UIElement TemplateRoot { get; private set; }

        internal override int VisualChildCount
        {
            get { return TemplateRoot != null ? 1 : 0; }
        }

        internal override UIElement GetVisualChild(int index)
        {
            return TemplateRoot;
        }

        public bool Focus()
        {
            // Unlike Silverlight, IsTabStop is not checked here, so any enabled, visible, live
            // control can take focus.
            if (!IsEnabled || Visibility != Visibility.Visible || !IsLive)
            {
                return false;
            }

            UIElement old = FocusManager.Focused as UIElement;

            if (old != this)
            {
                FocusManager.Focused = this;

                if (old != null)
                {
                    old.RaiseRoutedEvent(LostFocusEvent, new RoutedEventArgs());
                }

                RaiseRoutedEvent(GotFocusEvent, new RoutedEventArgs());
            }

            return true;
        }

        /// <summary>
        /// Builds the template's tree when the template differs from the one applied, then calls
        /// OnApplyTemplate. The theme style of DefaultStyleKey is applied first.
        /// </summary>
        public bool ApplyTemplate()
        {
            ApplyThemeStyle();
            ControlTemplate template = Template;

            if (template == _appliedTemplate)
            {
                return false;
            }

            _appliedTemplate = template;
            UIElement old = TemplateRoot;
            TemplateRoot = null;
            RemoveVisual(old);
            RemoveLogical(old);
            OnTemplateRootChanging();
            UIElement root = template != null ? template.LoadContent(this) as UIElement : null;

            if (root != null)
            {
                AddLogical(root);
                TemplateRoot = root;
                HookPresenters(root);
                AddVisual(root);
            }

            OnTemplateRootChanged();
            OnApplyTemplate();

            return true;
        }

        public virtual void OnApplyTemplate()
        {
        }

        protected DependencyObject GetTemplateChild(string childName)
        {
            if (TemplateRoot == null)
            {
                return null;
            }

            return (XamlReader.FindNameInScope(TemplateRoot, childName) ?? FindInTree(TemplateRoot, childName)) as DependencyObject;
        }

        internal override void OnAttaching()
        {
            ApplyTemplate();
        }

        internal virtual void OnTemplateRootChanging()
        {
        }

        internal virtual void OnTemplateRootChanged()
        {
        }

        // A presenter made by this control's template was found.
        internal virtual void OnPresenterFound(FrameworkElement presenter)
        {
        }

        void HookPresenters(DependencyObject d)
        {
            if ((d is ContentPresenter || d is ItemsPresenter) && XamlReader.GetTemplatedParent(d) == this)
            {
                OnPresenterFound((FrameworkElement)d);
            }

            FrameworkElement element = d as FrameworkElement;

            if (element != null)
            {
                foreach (DependencyObject child in element.LogicalChildren.ToList())
                {
                    HookPresenters(child);
                }
            }
        }

        void ApplyThemeStyle()
        {
            Type key = DefaultStyleKey as Type;

            if (_themeApplied || key == null)
            {
                return;
            }

            _themeApplied = true;
            ResourceDictionary theme;

            if (!_themes.TryGetValue(key.Assembly, out theme))
            {
                using (Stream stream = key.Assembly.GetManifestResourceStream(key.Assembly.GetName().Name + ".Themes.generic.xaml"))
                {
                    theme = stream != null ? XamlReader.Load(new StreamReader(stream).ReadToEnd()) as ResourceDictionary : null;
                }

                _themes[key.Assembly] = theme;
            }

            Style style = theme == null ? null : theme[key] as Style ?? theme.Values.OfType<Style>().FirstOrDefault(s => s.TargetType == key);

            if (style != null)
            {
                ApplyStyle(null, style, ThemeLayer);
            }
        }

        static void OnTemplateChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            Control control = (Control)d;

            if (control.IsLive)
            {
                control.ApplyTemplate();
            }
        }
    }

    [ContentProperty("Content")]
    public class ContentControl : Control
    {
        public static readonly DependencyProperty ContentProperty = DependencyProperty.Register("Content", typeof(object), typeof(ContentControl), new PropertyMetadata(OnContentPropertyChanged));

        readonly List<ContentPresenter> _presenters = new List<ContentPresenter>();

        // The content as direct visual child, when there is no template.
        UIElement _direct;

        public object Content
        {
            get { return GetValue(ContentProperty); }
            set { SetValue(ContentProperty, value); }
        }

        protected virtual void OnContentChanged(object oldContent, object newContent)
        {
        }

        internal override int VisualChildCount
        {
            get { return TemplateRoot != null || _direct != null ? 1 : 0; }
        }

        internal override UIElement GetVisualChild(int index)
        {
            return TemplateRoot ?? _direct;
        }

        internal override IEnumerable<DependencyObject> LogicalChildren
        {
            get { return Content is DependencyObject ? new[] { (DependencyObject)Content } : Enumerable.Empty<DependencyObject>(); }
        }

        // Text content without a template is shown as its text.
        protected override Size MeasureOverride(Size availableSize)
        {
            return TemplateRoot == null && _direct == null && Content != null ? TextBlock.TextSize(Content.ToString(), FontSize) : base.MeasureOverride(availableSize);
        }

        internal override void OnTemplateRootChanging()
        {
            UIElement direct = _direct;
            _direct = null;
            RemoveVisual(direct);

            foreach (ContentPresenter presenter in _presenters)
            {
                presenter.Owner = null;
            }

            _presenters.Clear();
        }

        internal override void OnTemplateRootChanged()
        {
            UpdateDirect();
        }

        internal override void OnPresenterFound(FrameworkElement presenter)
        {
            ContentPresenter contentPresenter = presenter as ContentPresenter;

            if (contentPresenter != null)
            {
                contentPresenter.Owner = this;
                _presenters.Add(contentPresenter);
                contentPresenter.Refresh();
            }
        }

        void UpdateDirect()
        {
            UIElement wanted = TemplateRoot == null ? Content as UIElement : null;

            if (wanted != _direct)
            {
                UIElement old = _direct;
                _direct = null;
                RemoveVisual(old);
                _direct = wanted;
                AddVisual(wanted);
            }
        }

        static void OnContentPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ContentControl control = (ContentControl)d;
            control.RemoveLogical(e.OldValue);
            control.AddLogical(e.NewValue);
            control.UpdateDirect();
            control._presenters.ForEach(p => p.Refresh());
            control.OnContentChanged(e.OldValue, e.NewValue);
        }
    }

    /// <summary>
    /// Shows its own Content, else (inside a template) the templated ContentControl's; data
    /// content with a template is shown as the template's tree with the data as DataContext, else as its text.
    /// </summary>
    [ContentProperty("Content")]
    public class ContentPresenter : FrameworkElement
    {
        public static readonly DependencyProperty ContentProperty = DependencyProperty.Register("Content", typeof(object), typeof(ContentPresenter), new PropertyMetadata(OnChanged));
        public static readonly DependencyProperty ContentTemplateProperty = DependencyProperty.Register("ContentTemplate", typeof(DataTemplate), typeof(ContentPresenter), new PropertyMetadata(OnChanged));

        UIElement _shown;
        object _shownData;
        DataTemplate _shownTemplate;

        internal ContentControl Owner { get; set; }

        public object Content
        {
            get { return GetValue(ContentProperty); }
            set { SetValue(ContentProperty, value); }
        }

        public DataTemplate ContentTemplate
        {
            get { return (DataTemplate)GetValue(ContentTemplateProperty); }
            set { SetValue(ContentTemplateProperty, value); }
        }

        internal override int VisualChildCount
        {
            get { return _shown != null ? 1 : 0; }
        }

        internal override UIElement GetVisualChild(int index)
        {
            return _shown;
        }

        internal void Refresh()
        {
            object content = HasOwnValue(ContentProperty) || Owner == null ? Content : Owner.Content;
            DataTemplate template = ContentTemplate;
            UIElement ui = content as UIElement;
            bool generated = ui == null && content != null;

            if (generated)
            {
                // Without a template the content shows as its text.
                ui = _shownData == content && _shownTemplate == template ? _shown : template != null ? template.LoadContent() as UIElement : new TextBlock { Text = content.ToString() };
                FrameworkElement root = ui as FrameworkElement;

                if (root != null && template != null)
                {
                    root.DataContext = content;
                }
            }

            _shownData = generated ? content : null;
            _shownTemplate = generated ? template : null;

            if (ui != _shown)
            {
                Drop();
                ContentPresenter other = ui != null ? ui.VisualParent as ContentPresenter : null;

                if (other != null)
                {
                    other.Drop();
                }

                _shown = ui;
                AddVisual(ui);
            }
        }

        void Drop()
        {
            UIElement old = _shown;
            _shown = null;
            RemoveVisual(old);
        }

        static void OnChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ContentPresenter)d).Refresh();
        }
    }

    [ContentProperty("Content")]
    public class UserControl : Control
    {
        public static readonly DependencyProperty ContentProperty = DependencyProperty.Register("Content", typeof(UIElement), typeof(UserControl), new PropertyMetadata(OnContentChanged));

        public UIElement Content
        {
            get { return (UIElement)GetValue(ContentProperty); }
            set { SetValue(ContentProperty, value); }
        }

        internal override int VisualChildCount
        {
            get { return Content != null ? 1 : 0; }
        }

        internal override UIElement GetVisualChild(int index)
        {
            return Content;
        }

        internal override IEnumerable<DependencyObject> LogicalChildren
        {
            get { return Content != null ? new DependencyObject[] { Content } : Enumerable.Empty<DependencyObject>(); }
        }

        static void OnContentChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            UserControl control = (UserControl)d;
            control.RemoveVisual(e.OldValue as UIElement);
            control.RemoveLogical(e.OldValue);
            control.AddLogical(e.NewValue);
            control.AddVisual(e.NewValue as UIElement);
        }
    }
}
