/*
 * Runs the trigger's actions when a left-button press on the element is followed by a button
 * release or a loss of mouse capture. Rx maps each press to the first such up event. With
 * KeepPosition, any mouse move after the press cancels that pending up event. The whole stream
 * stops at the element's Unloaded event.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Interactivity;
using System.Windows.Input;
using System.Windows.Controls;
using System.Reactive.Linq;

namespace BELSATEC.Components
{
	public class MouseLeftButtonDownUpTrigger : TriggerBase<UIElement>
	{
		public const string KeepPositionPropertyName = "KeepPosition";
		public static readonly DependencyProperty KeepPositionProperty = 
			DependencyProperty.Register(KeepPositionPropertyName, typeof(bool), typeof(MouseLeftButtonDownUpTrigger), new PropertyMetadata(false));

		protected override void OnAttached()
		{
			base.OnAttached();

			var mouseDown = Observable.FromEventPattern(AssociatedObject, "MouseLeftButtonDown");

			var mouseUp = Observable.Merge(
				Observable.FromEventPattern(AssociatedObject, "MouseLeftButtonUp"),
				Observable.FromEventPattern(AssociatedObject, "LostMouseCapture"));
			// Read once at attach time, so changing KeepPosition afterwards has no effect.
			if (KeepPosition)
			{
				mouseUp = mouseUp.TakeUntil(Observable.FromEventPattern<MouseEventArgs>(AssociatedObject, "MouseMove"));
			}

			// SelectMany subscribes to mouseUp again on each press. A sequence of down, up fires
			// once. A sequence of down, move, up fires nothing when KeepPosition is true.
			var mouseLeftButtonDownUp = mouseDown.SelectMany(e => mouseUp.Take(1), (e, e2) => e2).TakeUntil(Observable.FromEventPattern<RoutedEventArgs>(AssociatedObject, "Unloaded"));
			mouseLeftButtonDownUp.Subscribe(e => InvokeActions(e));
		}

		public bool KeepPosition
		{
			get { return (bool)GetValue(KeepPositionProperty); }
			set { SetValue(KeepPositionProperty, value); }
		}
	}
}
