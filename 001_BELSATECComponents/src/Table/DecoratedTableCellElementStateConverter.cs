/*
 * Converter for ComputedProperty that builds a colon-separated state string for a TableCell from
 * its column's flags, its field's server focus and the row's RowState. Deriving from
 * DependencyObject lets RowState be bound. RowState changes are merged with the cell's property
 * notifications, so either one recomputes the string.
 */
using System;
using System.Linq;
using System.Reactive.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;

using BELSATEC.ViewModels;
using BELSATEC.Core;

namespace BELSATEC.Components.Table
{
	public class DecoratedTableCellElementStateConverter : DependencyObject, IComputedPropertyConverter
	{
		#region RowState (DependencyProperty)

		public static readonly DependencyProperty RowStateProperty = DependencyProperty.Register(RowStatePropertyName, typeof(TableRowState), typeof(DecoratedTableCellElementStateConverter), new PropertyMetadata(TableRowState.RowNone));

		public const String RowStatePropertyName = "RowState";
		public TableRowState RowState
		{
			get { return (TableRowState)GetValue(RowStateProperty); }
			set { SetValue(RowStateProperty, value); }
		}
		#endregion

		public IDisposable Convert(ComputedPropertyContext property)
		{
			TableCell tableCell = property.ViewModel as TableCell;
			if (tableCell != null)
			{
				property.ConvertedValue = ConvertToStates(tableCell, RowState);
				return
					tableCell.FromNotifyPropertyChanged("Column.IsEditable", "Column.IsSelectable", "Value.FocusSource.HasServerFocus")
						.Merge(this.FromDependencyProperty(RowStatePropertyName))
						.Subscribe(_ => property.ConvertedValue = ConvertToStates(tableCell, RowState));
			}
			return null;
		}

		/// <summary>
		/// Throws, so Value must not be set from outside while this converter is in use;
		/// ComputedProperty.ValueChanged would call it.
		/// </summary>
		public void ConvertBack(ComputedPropertyContext property)
		{
			throw new NotSupportedException();
		}

		/// <summary>
		/// A cell without focus, in a row with no RowSelectedMouseOver bit, whose column is
		/// editable gives "unselected:input:active".
		/// </summary>
		private static String ConvertToStates(TableCell tableCell, TableRowState rowState)
		{
			StringBuilder states = null;
			// tableCell.Value must not be null, but its FocusSource may be.
			if (tableCell.Value.FocusSource != null && tableCell.Value.FocusSource.HasServerFocus == true)
				states = AddState(states, "focus");
			// "unselected" is added when RowState shares no bit with RowSelectedMouseOver.
			if ((rowState & TableRowState.RowSelectedMouseOver) == 0)
				states = AddState(states, "unselected");
			TableColumn column = tableCell.Column;
			if (column.IsQueryable == true)
				states = AddState(states, "query");
			if (column.IsEditable == true)
				states = AddState(states, "input");
			if (column.IsEditable == true || column.IsSelectable == true)
				states = AddState(states, "active");
			else
				states = AddState(states, "inactive");
			return states == null ? null : states.ToString();
		}

		private static StringBuilder AddState(StringBuilder states, String state)
		{
			if (states == null)
				states = new StringBuilder();
			else
				states.Append(':');
			states.Append(state);
			return states;
		}
	}
}
