/*
 * Converter for ComputedProperty that turns a FormField's focus, query, select and enable flags
 * into a colon-separated state string. It writes the string at once and again on each watched
 * property change, and returns that subscription for the behavior to dispose. Any other view model
 * gets null.
 */
using System;
using System.Linq;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;

using BELSATEC.ViewModels;
using BELSATEC.Core;

namespace BELSATEC.Components
{
	public class DecoratedFormFieldElementStateConverter : IComputedPropertyConverter
	{
		public IDisposable Convert(ComputedPropertyContext property)
		{
			FormField formField = property.ViewModel as FormField;
			if (formField != null)
			{
				property.ConvertedValue = ConvertToStates(formField);
				return formField.FromNotifyPropertyChanged("IsQueryable", "IsSelectable", "IsEnabled", "FocusSource.HasServerFocus")
					.Subscribe(_ => property.ConvertedValue = ConvertToStates(formField));
			}
			return null;
		}

		public void ConvertBack(ComputedPropertyContext property)
		{
			// ComputedProperty calls ConvertBack whenever Value changes from outside, so with this
			// converter Value must change only through ConvertedValue.
			throw new NotSupportedException();
		}

		/// <summary>
		/// The parts come in a fixed order and always end with active or inactive; a focused,
		/// enabled, non-selectable field gives "focus:input:active".
		/// </summary>
		private static String ConvertToStates(FormField formField)
		{
			StringBuilder states = null;
			if (formField.FocusSource != null && formField.FocusSource.HasServerFocus == true)
				states = AddState(states, "focus");
			if (formField.IsQueryable == true)
				states = AddState(states, "query");
			if (formField.IsSelectable == true)
				states = AddState(states, "display");
			if (formField.IsEnabled == true && formField.IsSelectable != true)
				states = AddState(states, "input");
			if (formField.IsEnabled == true)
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
