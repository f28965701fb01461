/*
 * Turns a TableRow view model into one RowState value that the template can style on. The row is
 * taken from DataContext when the template is applied. Its state is computed then, again whenever
 * a watched row or table property changes, and on mouse enter and leave. The property subscription
 * ends on Unloaded and is rebuilt on Loaded.
 */
using System;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using BELSATEC.Core;
using BELSATEC.ViewModels;

namespace BELSATEC.Components
{
    public class TableRowControl : ContentControl
    {
        public const string RowStatePropertyName = "RowState";
        public static readonly DependencyProperty RowStateProperty = DependencyProperty.Register(RowStatePropertyName, typeof(TableRowState), typeof(TableRowControl), new PropertyMetadata(TableRowState.RowNone));

        TableRow _row;
        /// <summary>
        /// Disposed and replaced each time bindings are set up, so at most one subscription is
        /// live.
        /// </summary>
        IDisposable _subscription;

        public TableRowControl()
        {
            this.DefaultStyleKey = typeof(TableRowControl);
            // Unloading ends the subscription; loading again, with the template kept, starts it anew.
            this.Loaded += (s, e) => { if (_row != null) { UpdateProperties(false); SetUpViewModelPropertiesBindings(); } };
        }

        void SetUpViewModelPropertiesBindings()
        {
            var unloaded = Observable.FromEventPattern(this, "Unloaded");
            if (_subscription != null)
                _subscription.Dispose();
            // Property changes pass false for the pointer, so a change while hovering clears the
            // hover flag until the pointer enters again.
            _subscription = _row.FromNotifyPropertyChanged("IsCurrent", "Table.FocusSource.HasServerFocus", "IsSelected", "ContentVisibility", "Table.IsEnabled", "Table.IsEditable")
                .TakeUntil(unloaded)
                .Subscribe(_ =>
                    UpdateProperties(false));
        }

        void UpdateProperties(bool isMouseOver)
        {
            // Without a TableRow data context RowState keeps its default.
            if (_row == null)
                return;
            var state = this.ComputeRowState(isMouseOver);
            // Assigned only on change, so RowState notifications fire only for real transitions.
            if (state != this.RowState)
                this.RowState = state;
        }

        /// <summary>
        /// Order sets priority: a disabled table overrides everything, dimmed content comes next,
        /// and only then are selected, current and hover flags combined. Example: a selected
        /// current row in an enabled, visible table gives RowSelected | RowCurrent.
        /// </summary>
        TableRowState ComputeRowState(bool isMouseOver)
        {
            if (!_row.Table.IsEnabled)
                return _row.IsSelected ? TableRowState.RowSelectedDisabled : TableRowState.RowDisabled;

            if (_row.ContentVisibility == RowContentVisibility.Dimmed)
                return TableRowState.RowDimmed;

            var state = TableRowState.RowNone;
            if (_row.IsSelected)
                state |= TableRowState.RowSelected;

            // The current row is marked only while the table's focus source holds server focus.
            if (_row.IsCurrent && _row.Table.FocusSource != null && _row.Table.FocusSource.HasServerFocus)
                state |= TableRowState.RowCurrent;

            // Hover is ignored for editable tables and for rows whose content is not fully
            // visible.
            if (isMouseOver && _row.ContentVisibility == RowContentVisibility.Visible && !_row.Table.IsEditable)
                state |= TableRowState.RowMouseOver;

            return (state == TableRowState.RowNone) ? TableRowState.RowNormal : state;
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            _row = this.DataContext as TableRow;
            if (_row != null)
            {
                UpdateProperties(false);
                SetUpViewModelPropertiesBindings();
            }
        }

        protected override void OnMouseEnter(MouseEventArgs e)
        {
            base.OnMouseEnter(e);

            UpdateProperties(true);
        }

        protected override void OnMouseLeave(MouseEventArgs e)
        {
            base.OnMouseLeave(e);

            UpdateProperties(false);
        }

        public TableRowState RowState
        {
            get { return (TableRowState)GetValue(RowStateProperty); }
            set { SetValue(RowStateProperty, value); }
        }
    }
}
