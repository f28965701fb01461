/*
 * Converter for ComputedProperty that turns a Table view model's focus, query, edit and enable
 * flags into a colon-separated state string. It writes the string at once and on each watched
 * change, and returns the subscription. Any other view model gives null and no subscription.
 */
using System;
using System.Linq;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Text;
using System.Windows;
using System.Windows.Controls;

using BELSATEC.ViewModels;
using BELSATEC.Core;

namespace BELSATEC.Components.Table
{
	public class DecoratedTableElementStateConverter : IComputedPropertyConverter
	{
		public IDisposable Convert(ComputedPropertyContext property)
		{
			BELSATEC.ViewModels.Table table = property.ViewModel as BELSATEC.ViewModels.Table;
			if (table != null)
			{
				property.ConvertedValue = ConvertToStates(table);
				return table.FromNotifyPropertyChanged("FocusSource.HasServerFocus", "IsEnabled", "IsEditable", "IsQueryable")
					.Subscribe(_ => property.ConvertedValue = ConvertToStates(table));
			}
			return null;
		}

		public void ConvertBack(ComputedPropertyContext property)
		{
			throw new NotSupportedException();
		}

		/// <summary>
		/// An enabled, queryable, editable table without focus gives "query:input:active".
		/// </summary>
		private static String ConvertToStates(BELSATEC.ViewModels.Table table)
		{
			StringBuilder states = null;
			if (table.FocusSource != null && table.FocusSource.HasServerFocus == true)
				states = AddState(states, "focus");
			if (table.IsQueryable == true)
				states = AddState(states, "query");
			// For an enabled table, "display" and "input" exclude each other; a disabled, editable
			// table gets "input" and "inactive".
			if (table.IsEnabled == true && table.IsEditable != true)
				states = AddState(states, "display");
			if (table.IsEditable == true)
				states = AddState(states, "input");
			if (table.IsEnabled == true)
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
