/*
 * Lets a checked toggle button be unchecked by clicking it again. After Checked, a Click handler
 * is added on the next dispatcher pass; a later click then sets IsChecked to false. The resulting
 * Unchecked event removes that handler. IsEnabled adds or removes all handlers and is switched off
 * on the first Unloaded.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interactivity;
using System.Reactive.Linq;
using System.Windows.Controls.Primitives;

namespace BELSATEC.Components
{
	public class NullableRadioButton : Behavior<ToggleButton>
	{
		public const string IsEnabledPropertyName = "IsEnabled";
		public static readonly DependencyProperty IsEnabledProperty = 
			DependencyProperty.Register(IsEnabledPropertyName, 
			typeof(bool), 
			typeof(NullableRadioButton), 
			new PropertyMetadata(true, OnIsEnabledPropertyChanged));

		private bool _isChecked;

		protected override void OnAttached()
		{
			base.OnAttached();

			// Setting IsEnabled to false goes through the change callback, which removes the
			// handlers when the element unloads.
			Observable.FromEventPattern(AssociatedObject, "Unloaded").Take(1).Subscribe(_ => IsEnabled = false);

			// is necessary to get the initial state at loading
			if (IsEnabled) Enable();
		}

		private void IsEnabledChanged(bool isEnabled)
		{
			// The callback can run before attaching, while AssociatedObject is still null;
			// OnAttached then picks up the state.
			if (AssociatedObject != null)
			{
				if (isEnabled) {
					Enable();
				}else{
					Disable();
				}
			}
		}

		private void Enable()
		{
			// A button that is already checked raises no Checked event, so its click handler is
			// added here directly.
			if (AssociatedObject.IsChecked ?? false)
			{
				_isChecked = AssociatedObject.IsChecked ?? false;
				AssociatedObject.Click += RadioButton_Click;
			}

			AssociatedObject.Checked += RadioButton_Checked;
			AssociatedObject.Unchecked += RadioButton_Unchecked;
		}

		private void Disable()
		{
			// The Click handler is removed only when the button is checked, matching the condition
			// under which Enable added it.
			if (AssociatedObject.IsChecked ?? false)
			{
				AssociatedObject.Click -= RadioButton_Click;
			}

			AssociatedObject.Checked -= RadioButton_Checked;
			AssociatedObject.Unchecked -= RadioButton_Unchecked;
		}

		private void RegisterClickEvent()
		{
			AssociatedObject.Click += RadioButton_Click;
		}

		private void RadioButton_Click(object sender, RoutedEventArgs e)
		{
			// Unchecking raises Unchecked, which detaches this handler until the button is checked
			// again.
			AssociatedObject.IsChecked = false;
		}

		private void RadioButton_Checked(object sender, RoutedEventArgs e)
		{
			_isChecked = true;

			// Checked fires inside the toggle, before that same click's Click event. Deferring the
			// registration keeps the checking click from unchecking the button at once.
			AssociatedObject.Dispatcher.BeginInvoke(() => RegisterClickEvent());
		}

		private void RadioButton_Unchecked(object sender, RoutedEventArgs e)
		{
			AssociatedObject.Click -= RadioButton_Click;
			_isChecked = false;
		}

		public bool IsEnabled
		{
			get { return (bool)GetValue(IsEnabledProperty); }
			set { SetValue(IsEnabledProperty, value); }
		}

		private static void OnIsEnabledPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var behavior = d as NullableRadioButton;
			behavior.IsEnabledChanged((bool)e.NewValue);
		}
	}
}
