/*
 * A ContentPresenter that measures its single visual child against a shared ContentWidth value.
 * When AdjustWidth is off and ContentWidth is not NaN, the child is measured against that width. A
 * presenter with AdjustWidth raises ContentWidth to its child's desired width. A master presenter
 * fills ContentWidth when it is NaN. Writes to ContentWidth made during measuring are flagged so
 * that they do not invalidate this presenter's measure again; writes from elsewhere do invalidate
 * it.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace BELSATEC.Components.Layout
{
	public class OrderedPresenter : ContentPresenter
	{
		public const string IsMasterPropertyName = "IsMaster";
		public static readonly DependencyProperty IsMasterProperty =
			DependencyProperty.Register(
			IsMasterPropertyName,
			typeof(bool),
			typeof(OrderedPresenter),
			new PropertyMetadata(false));

		public const string AdjustWidthPropertyName = "AdjustWidth";
		public static readonly DependencyProperty AdjustWidthProperty =
			DependencyProperty.Register(
			AdjustWidthPropertyName,
			typeof(bool),
			typeof(OrderedPresenter),
			new PropertyMetadata(false));

		public const string AdjustHeightPropertyName = "AdjustHeight";
		public static readonly DependencyProperty AdjustHeightProperty =
			DependencyProperty.Register(
			AdjustHeightPropertyName,
			typeof(bool),
			typeof(OrderedPresenter),
			new PropertyMetadata(false));

		public const string ContentWidthPropertyName = "ContentWidth";
		public static readonly DependencyProperty ContentWidthProperty =
			DependencyProperty.Register(
			ContentWidthPropertyName,
			typeof(double),
			typeof(OrderedPresenter),
			new PropertyMetadata(double.PositiveInfinity, OnContentWidthPropertyChanged));

		public const string ContentHeightPropertyName = "ContentHeight";
		public static readonly DependencyProperty ContentHeightProperty =
			DependencyProperty.Register(
			ContentHeightPropertyName,
			typeof(double),
			typeof(OrderedPresenter),
			new PropertyMetadata(double.PositiveInfinity, OnContentHeightPropertyChanged));

		/// <summary>
		/// Set only while MeasureOverride itself writes ContentWidth, so that the change callbacks
		/// skip InvalidateMeasure and the presenter does not re-measure itself in a loop.
		/// </summary>
		private bool _updatingContentSizes;

		protected override Size MeasureOverride(Size availableSize)
		{
			var desiredSize = new Size(0, 0);

			// A child is used only when there is exactly one visual child; otherwise the else
			// branch zeroes both content sizes and the desired size stays 0 by 0.
			var child = VisualTreeHelper.GetChildrenCount(this) == 1 ? VisualTreeHelper.GetChild(this, 0) as UIElement : null;
			if (child != null)
			{
				var size = availableSize;
				// With AdjustWidth the child keeps the full available width, so its natural width
				// can be found; at the default ContentWidth of PositiveInfinity the constraint
				// becomes infinite.
				if (!AdjustWidth && !double.IsNaN(ContentWidth)) size.Width = ContentWidth;

				child.Measure(size);

				desiredSize = child.DesiredSize;

				_updatingContentSizes = true;

				// calculate desired size of all presenters
				if ((double.IsNaN(ContentWidth) && IsMaster) || (AdjustWidth && ContentWidth < child.DesiredSize.Width)) ContentWidth = child.DesiredSize.Width;

				// Example: with ContentWidth 120 and a child wanting 80, the desired width is 120;
				// at the default infinity it falls back to the child's 80.
				desiredSize.Width = !double.IsPositiveInfinity(ContentWidth) && !double.IsNaN(ContentWidth) ? ContentWidth : child.DesiredSize.Width;

				_updatingContentSizes = false;
			}
			else ContentWidth = ContentHeight = 0;

			return desiredSize;
		}

		public bool IsMaster
		{
			get { return (bool)GetValue(IsMasterProperty); }
			set { SetValue(IsMasterProperty, value); }
		}

		public bool AdjustWidth
		{
			get { return (bool)GetValue(AdjustWidthProperty); }
			set { SetValue(AdjustWidthProperty, value); }
		}

		public bool AdjustHeight
		{
			get { return (bool)GetValue(AdjustHeightProperty); }
			set { SetValue(AdjustHeightProperty, value); }
		}

		public double ContentWidth
		{
			get { return (double)GetValue(ContentWidthProperty); }
			set { SetValue(ContentWidthProperty, value); }
		}

		/// <summary>
		/// The cast always succeeds because the property is registered only for OrderedPresenter.
		/// </summary>
		private static void OnContentWidthPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var orderedPresenter = d as OrderedPresenter;

			if (!orderedPresenter._updatingContentSizes)
			{
				orderedPresenter.InvalidateMeasure();
			}
		}

		public double ContentHeight
		{
			get { return (double)GetValue(ContentHeightProperty); }
			set { SetValue(ContentHeightProperty, value); }
		}

		private static void OnContentHeightPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var orderedPresenter = d as OrderedPresenter;

			if (!orderedPresenter._updatingContentSizes)
			{
				orderedPresenter.InvalidateMeasure();
			}
		}
	}
}
