/*
 * Models a form field with a template, layout, comment and state flags, plus a derived Selection
 * state. When initialization ends in EndInit, Selection is computed from IsSelectable, IsSelected
 * and FocusSource.HasServerFocus. It is then recomputed whenever any of those properties changes,
 * until Unloaded ends the subscription. A double-click command raises the DoubleClick event.
 */
using System;
using System.Windows;
using System.Windows.Input;
using nRoute.Components;
using System.Reactive.Linq;
using BELSATEC.Core;

namespace BELSATEC.ViewModels
{
    public class FormField : ActiveField, System.ComponentModel.ISupportInitialize
    {
        public const String TemplatePropertyName = "Template";
        public const String LayoutPolicyPropertyName = "LayoutPolicy";
        public const String CommentPropertyName = "Comment";
        public const String IsEnabledPropertyName = "IsEnabled";
        public const String IsQueryablePropertyName = "IsQueryable";
        public const String IsSelectablePropertyName = "IsSelectable";
        public const String IsSelectedPropertyName = "IsSelected";
        public const String SelectionPropertyName = "Selection";

        private DataTemplate _backingTemplate;
        private LayoutPolicy _backingLayoutPolicy;
        private String _backingComment;
        private Boolean _backingIsEnabled;
        private Boolean _backingIsQueryable;
        private Boolean _backingIsSelectable;
        private Boolean _backingIsSelected;
        private FieldSelection _backingSelection;

        public FormField ()
        {
            SetUpDoubleClickCommand();
        }

        public override void Detach ()
        {
            Template = null;
            base.Detach();
        }

        /// <summary>
        /// Nothing is needed here; Selection is first computed in EndInit, after initialization has
        /// set the flags.
        /// </summary>
        public void BeginInit ()
        {
        }

        public void EndInit ()
        {
            SetUpSelection();
        }

        public DataTemplate Template
        {
            get { return _backingTemplate; }
            set { CheckForPropertyChange(TemplatePropertyName, ref _backingTemplate, value); }
        }

        public LayoutPolicy LayoutPolicy
        {
            get { return _backingLayoutPolicy; }
            set { CheckForPropertyChange(LayoutPolicyPropertyName, ref _backingLayoutPolicy, value); }
        }

        public String Comment
        {
            get { return _backingComment; }
            set { CheckForPropertyChange(CommentPropertyName, ref _backingComment, value); }
        }


        [System.ComponentModel.DefaultValue(false)]
        public Boolean IsEnabled
        {
            get { return _backingIsEnabled; }
            set { CheckForPropertyChange(IsEnabledPropertyName, ref _backingIsEnabled, value); }
        }

        [System.ComponentModel.DefaultValue(false)]
        public Boolean IsQueryable
        {
            get { return _backingIsQueryable; }
            set { CheckForPropertyChange(IsQueryablePropertyName, ref _backingIsQueryable, value); }
        }

        [System.ComponentModel.DefaultValue(false)]
        public Boolean IsSelectable
        {
            get { return _backingIsSelectable; }
            set { CheckForPropertyChange(IsSelectablePropertyName, ref _backingIsSelectable, value); }
        }

        [System.ComponentModel.DefaultValue(false)]
        public Boolean IsSelected
        {
            get { return _backingIsSelected; }
            set { CheckForPropertyChange(IsSelectedPropertyName, ref _backingIsSelected, value); }
        }

        public ICommand DoubleClickCommand { get; private set; }
        public event EventHandler DoubleClick;

        private void SetUpDoubleClickCommand ()
        {
            DoubleClickCommand = new ActionCommand(delegate()
            {
                // Skipped when no handler is subscribed.
                if (DoubleClick != null)
                    DoubleClick(this, EventArgs.Empty);
            });
        }

        [System.ComponentModel.DefaultValue(FieldSelection.Unselectable)]
        public FieldSelection Selection
        {
            get { return _backingSelection; }
            // Private, so only SetUpSelection changes it.
            private set { CheckForPropertyChange(SelectionPropertyName, ref _backingSelection, value); }
        }

        private void SetUpSelection ()
        {
            // Examples: IsSelectable false gives Unselectable whatever else is set. Selectable
            // with focus held gives Focused even if IsSelected is true. Without focus, IsSelected
            // gives Selected, and otherwise the result is Selectable. FocusSource may be null,
            // which counts as not focused.
            Selection = IsSelectable ? FocusSource != null && FocusSource.HasServerFocus ?
                FieldSelection.Focused : IsSelected ?
                FieldSelection.Selected : FieldSelection.Selectable : FieldSelection.Unselectable;

            // Watches the two flags and the nested path "FocusSource.HasServerFocus", and reruns
            // the same expression on each notification; TakeUntil stops updates once Unloaded
            // produces a value.
            NotifyPropertyChangedObservable.FromNotifyPropertyChanged(this,
                    new String[] { IsSelectablePropertyName, IsSelectedPropertyName, "FocusSource.HasServerFocus" })
                .TakeUntil(Unloaded)
                .Subscribe(_ => Selection = IsSelectable ? FocusSource != null && FocusSource.HasServerFocus ?
                    FieldSelection.Focused : IsSelected ?
                    FieldSelection.Selected : FieldSelection.Selectable : FieldSelection.Unselectable);
        }
    }
}
