/*
 * Moves a Popup after it opens so that its child stays within the application's root visual. The
 * child is hidden at Opacity 0 on Loaded and Closed. It is shown again only after
 * AdjustPopupPlacement has set the offsets. Opened defers the adjustment through the dispatcher,
 * so the child has an arranged size by the time it runs. Closed resets MaxHeight and both offsets,
 * so each opening starts measuring from the unshifted position.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Interactivity;

namespace BELSATEC.Components
{
	public class PopupPlacement : Behavior<Popup>
	{
		public const string OriginPropertyName = "Origin";
		public static readonly DependencyProperty OriginProperty =
			DependencyProperty.Register(
			OriginPropertyName,
			typeof(Point),
			typeof(PopupPlacement),
			new PropertyMetadata(new Point(0.0, 0.0)));

		public const string PositionPropertyName = "Position";
		public static readonly DependencyProperty PositionProperty = 
			DependencyProperty.Register(
			PositionPropertyName,
			typeof(PopupPosition),
			typeof(PopupPlacement),
			new PropertyMetadata(PopupPosition.Origin));

		public const string HorizontalShiftPositionPropertyName = "HorizontalShiftPosition";
		public static readonly DependencyProperty HorizontalShiftPositionProperty = 
			DependencyProperty.Register(
			HorizontalShiftPositionPropertyName,
			typeof(PopupShiftPosition),
			typeof(PopupPlacement),
			new PropertyMetadata(PopupShiftPosition.Auto));

		public const string VerticalShiftPositionPropertyName = "VerticalShiftPosition";
		public static readonly DependencyProperty VerticalShiftPositionProperty =
			DependencyProperty.Register(
			VerticalShiftPositionPropertyName,
			typeof(PopupShiftPosition),
			typeof(PopupPlacement),
			new PropertyMetadata(PopupShiftPosition.Auto));

		protected override void OnAttached()
		{
			base.OnAttached();

			AssociatedObject.Loaded += Popup_Loaded;
			AssociatedObject.Opened += Popup_Opened;
			AssociatedObject.Closed += Popup_Closed;
		}

		private void Popup_Loaded(object sender, RoutedEventArgs e)
		{
			var child = AssociatedObject.Child as FrameworkElement;

			// prevent askew display in a moment before the popup opens
			if (child != null) child.Opacity = 0;
		}

		private void Popup_Opened(object sender, EventArgs e)
		{
			// adjust popup position after arranging size
			Dispatcher.BeginInvoke(() => AdjustPopupPlacement());
		}

		private void AdjustPopupPlacement()
		{
			// The popup may have closed before the deferred call runs.
			if (!AssociatedObject.IsOpen) return;

			var child = AssociatedObject.Child as FrameworkElement;
			if (child == null) return;
	
			var page = Application.Current.RootVisual as FrameworkElement;
			// Without a root visual or transform, the child is shown unadjusted instead of staying
			// invisible.
			if (page == null) { child.Opacity = 1; return; }

			var transform = child.TransformToVisual(page);
			if (transform == null) { child.Opacity = 1; return; }

			// The child's top-left corner in page coordinates is the basis for all the
			// remaining-space calculations below.
			var pagePoint = transform.Transform(new Point(0, 0));

			// shift horizontal position of the popup
			var width = Origin.X;
			// Left puts the child's right edge at the popup origin, and Right offsets it by the
			// popup's own width; Origin keeps Origin.X.
			switch (Position)
			{
				case PopupPosition.Left:
					width = -child.ActualWidth;
					break;
				case PopupPosition.Right:
					width = AssociatedObject.ActualWidth;
					break;
			}

			// Example: on a page 800 wide with pagePoint.X at 700, offset 0 and a child 200 wide,
			// widthRest is 100. Auto then shifts by Math.Min(700, 100) = 100, giving offset -100.
			// The Math.Min limit keeps the child from moving past the left page edge.
			var widthRest = page.ActualWidth - (pagePoint.X + width);
			if (child.ActualWidth > widthRest)
			{
				switch (HorizontalShiftPosition)
				{
					case PopupShiftPosition.Auto:
						width -= Math.Min(pagePoint.X, child.ActualWidth - widthRest);
						break;
					// OppositeSide flips Left and Right; for PopupPosition.Origin the offset stays
					// unchanged.
					case PopupShiftPosition.OppositeSide:
						switch (Position)
						{
							case PopupPosition.Left: width = AssociatedObject.ActualWidth; break;
							case PopupPosition.Right: width = -child.ActualWidth; break;
						}
						break;
				}
			}
			AssociatedObject.HorizontalOffset = width;


			// shift vertical position of the popup
			var height = Origin.Y;
			var heightRest = page.ActualHeight - (pagePoint.Y + height);
			if (child.ActualHeight > heightRest)
			{
				switch (VerticalShiftPosition)
				{
					case PopupShiftPosition.Auto:
						// heightRest grows by the shift, so the MaxHeight clamp uses the space
						// left after moving up. Example: page 600 high, pagePoint.Y 100, child 800
						// high gives heightRest 500. The shift is Math.Min(100, 300) = 100,
						// raising heightRest to 600, so MaxHeight becomes 600.
						var shift = Math.Min(pagePoint.Y + Origin.Y, child.ActualHeight - heightRest);
						height -= shift;
						heightRest += shift;
						break;
					case PopupShiftPosition.OppositeSide:
						// Vertically, OppositeSide leaves the offset alone, and only the MaxHeight
						// clamp applies.
						break;
				}
			}

			// ajust MaxHeight of the Popup
			if (child.ActualHeight > heightRest) child.MaxHeight = heightRest;

			AssociatedObject.VerticalOffset = height;

			child.Opacity = 1;
		}

		private void Popup_Closed(object sender, EventArgs e)
		{
			var child = AssociatedObject.Child as FrameworkElement;

			if (child != null)
			{
				// Clearing the clamp lets the next opening measure the child at its natural
				// height.
				child.MaxHeight = double.PositiveInfinity;

				// prevent askew display in a moment after the popup closes
				child.Opacity = 0;

				AssociatedObject.HorizontalOffset = 0;
				AssociatedObject.VerticalOffset = 0;
			}
		}

		public Point Origin
		{
			get { return (Point)GetValue(OriginProperty); }
			set { SetValue(OriginProperty, value); }
		}

		public PopupPosition Position
		{
			get { return (PopupPosition)GetValue(PositionProperty); }
			set { SetValue(PositionProperty, value); }
		}

		public PopupShiftPosition HorizontalShiftPosition
		{
			get { return (PopupShiftPosition)GetValue(HorizontalShiftPositionProperty); }
			set { SetValue(HorizontalShiftPositionProperty, value); }
		}

		public PopupShiftPosition VerticalShiftPosition
		{
			get { return (PopupShiftPosition)GetValue(VerticalShiftPositionProperty); }
			set { SetValue(VerticalShiftPositionProperty, value); }
		}
	}
}
