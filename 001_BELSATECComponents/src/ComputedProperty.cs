/*
 * Behavior that keeps a computed Value for its FrameworkElement by handing itself, as a
 * ComputedPropertyContext, to an IComputedPropertyConverter. The converter's Convert writes
 * ConvertedValue from the ViewModel and returns a subscription. This class disposes that
 * subscription on Unloaded and makes it again when ViewModel or IsEnabled changes, or when the
 * element loads again after an unload. A Value written from outside goes back through ConvertBack,
 * and two flags stop each direction from echoing into the other.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.Windows.Interactivity;

using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;

using BELSATEC.ViewModels;
using BELSATEC.Core;

namespace BELSATEC.Components
{
	public class ComputedProperty : Behavior<FrameworkElement>, ComputedPropertyContext
	{
		#region IsEnabled (DependencyProperty)

		/// <summary>
		/// Defaults to true; any change disposes the converter subscription and makes a new one
		/// only while the value is true.
		/// </summary>
		public static readonly DependencyProperty IsEnabledProperty = DependencyProperty.Register(IsEnabledPropertyName, typeof(Boolean), typeof(ComputedProperty), new PropertyMetadata(true, OnIsEnabledPropertyChanged));

		public const String IsEnabledPropertyName = "IsEnabled";
		public Boolean IsEnabled
		{
			get { return (Boolean)GetValue(IsEnabledProperty); }
			set { SetValue(IsEnabledProperty, value); }
		}
		private static void OnIsEnabledPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			(d as ComputedProperty).PropertyChanged();
		}

		#endregion

		#region Value (DependencyProperty)

		public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(ValuePropertyName, typeof(object), typeof(ComputedProperty), new PropertyMetadata(OnValuePropertyChanged));

		public const String ValuePropertyName = "Value";
		public object Value
		{
			get { return GetValue(ValueProperty); }
			set { SetValue(ValueProperty, value); }
		}	
		private static void OnValuePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			(d as ComputedProperty).ValueChanged(e.NewValue);
		}

		#endregion

		#region ViewModel (DependencyProperty)

		public static readonly DependencyProperty ViewModelProperty = DependencyProperty.Register(ViewModelPropertyName, typeof(ViewModel), typeof(ComputedProperty), new PropertyMetadata(OnViewModelPropertyChanged));

		public const String ViewModelPropertyName = "ViewModel";
		public ViewModel ViewModel
		{
			get { return (ViewModel)GetValue(ViewModelProperty); }
			set { SetValue(ViewModelProperty, value); }
		}		
		private static void OnViewModelPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			(d as ComputedProperty).PropertyChanged();
		}

		#endregion

		#region Converter (DependencyProperty)

		/// <summary>
		/// Registered without a change callback, so a new Converter takes effect only at the next
		/// Enable.
		/// </summary>
		public static readonly DependencyProperty ConverterProperty = DependencyProperty.Register(ConverterPropertyName, typeof(IComputedPropertyConverter), typeof(ComputedProperty), null);

		public const String ConverterPropertyName = "Converter";
		public IComputedPropertyConverter Converter
		{
			get { return (IComputedPropertyConverter)GetValue(ConverterProperty); }
			set { SetValue(ConverterProperty, value); }
		}

		#endregion

		#region AssociatedObject

		new public FrameworkElement AssociatedObject
		{
			get { return base.AssociatedObject; }
		}

		#endregion

		#region ConvertedValue

		public Object ConvertedValue
		{
			get { return Value; }
			// Converters write here. Writes are dropped while ConvertBack runs, and
			// _converterValueChange marks the write so ValueChanged does not pass it straight back
			// to ConvertBack.
			set
			{
				if (_converterBackValueChange == false)
				{
					_converterValueChange = true;
					Value = value;
					_converterValueChange = false;
				}
			}
		}

		#endregion

		#region Context

		private IDisposable _disposable;
		private bool _converterValueChange;
		private bool _converterBackValueChange;
		
		/// <summary>
		/// Only Unloaded is hooked here, and Enable needs AssociatedObject. A ViewModel set before
		/// attaching gives no subscription until ViewModel or IsEnabled changes, or until the
		/// element unloads and loads again.
		/// </summary>
		protected override void OnAttached()
		{
			base.OnAttached();
			this.AssociatedObject.Unloaded += AssociatedObject_Unloaded;
		}

		private void AssociatedObject_Loaded(object sender, RoutedEventArgs e)
		{
			// The null check keeps a subscription made by a property change while unloaded from
			// being overwritten without being disposed.
			if (this.IsEnabled && _disposable == null)
				this.Enable();
			// The Loaded and Unloaded handlers swap each other, so only one of them is hooked at a
			// time.
			this.AssociatedObject.Loaded -= AssociatedObject_Loaded;
			this.AssociatedObject.Unloaded += AssociatedObject_Unloaded;
		}

		private void AssociatedObject_Unloaded(object sender, RoutedEventArgs e)
		{
			if (this.IsEnabled)
				this.Disable();
			this.AssociatedObject.Unloaded -= AssociatedObject_Unloaded;
			this.AssociatedObject.Loaded += AssociatedObject_Loaded;
		}

		/// <summary>
		/// The shown converters return null when ViewModel is not their view model type; Disable
		/// then has nothing to dispose.
		/// </summary>
		private void Enable()
		{
			if (AssociatedObject != null && this.IsEnabled && this.ViewModel != null && this.Converter != null)
				_disposable = Converter.Convert(this);
		}

		private void Disable()
		{
			if (_disposable != null)
			{
				_disposable.Dispose();
				_disposable = null;
			}
		}

		private void PropertyChanged()
		{
			// Disposing first releases the old subscription before the converter subscribes again
			// with the new ViewModel or IsEnabled.
			Disable();
			Enable();
		}

		private void ValueChanged(Object value)
		{
			// Changes the converter made through ConvertedValue are skipped; any other change goes
			// to ConvertBack under the same requirements as Enable.
			if (this._converterValueChange == false && AssociatedObject != null && this.IsEnabled && this.ViewModel != null && this.Converter != null)
			{
				_converterBackValueChange = true;
				Converter.ConvertBack(this);
				_converterBackValueChange = false;
			}
		}
		#endregion
	}
}
