/*
 * Presents one child and sizes it by a layout policy that can fix, floor or derive each dimension
 * from text hints, reporting star or container lengths and extent sizes to an enclosing grid
 * layout. The first measure with an active policy turns hints into lengths; measure then decides
 * the room offered and the size reported, and arrange remembers the final size so a later shrink
 * remeasures. Initial policies become Content at the measured size once no deferred elements are
 * pending. Descendants report lengths through the grid layout parent methods, and the next measure
 * forwards them upward.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using BELSATEC.Core;
using BELSATEC.ViewModels;

namespace BELSATEC.Components.Layout
{
	public class LayoutPresenter : ContentPresenter, GridLayoutParent
	{
		/// <summary>
		/// Room granted by the policy per dimension; while it is Empty, the next measure with an
		/// active policy resolves the hints.
		/// </summary>
		private Size _availablePolicySize = Size.Empty;
		/// <summary>
		/// Last finite size offered to or arranged for the child under a Content or Fixed policy;
		/// infinity means none has been seen yet.
		/// </summary>
		private Size _availableChildSize = new Size(Double.PositiveInfinity, Double.PositiveInfinity);
		private GridLayoutLength _layoutPolicyWidth = GridLayoutLength.Auto;
		/// <summary>
		/// The presenter's own resolved lengths, kept apart from the working ones that descendants
		/// may overwrite; Auto here means the presenter had no hint, so descendants may set that
		/// dimension.
		/// </summary>
		private GridLayoutLength _presenterLayoutPolicyWidth = GridLayoutLength.Auto;
		private GridLayoutLength _layoutPolicyHeight = GridLayoutLength.Auto;
		private GridLayoutLength _presenterLayoutPolicyHeight = GridLayoutLength.Auto;
		/// <summary>
		/// Extent size last reported by a descendant, forwarded together with the policy lengths.
		/// </summary>
		private Size _extentSize = new Size(0, 0);

		protected override Size MeasureOverride(Size availableSize)
		{
			var measuredSize = new Size();
			var policy = Policy;
			// The policy counts only when enabled, present and enabling at least one dimension.
			var isPolicy = IsPolicyEnabled && policy != null && (policy.IsWidthEnabled || policy.IsHeightEnabled);
			var isPolicyAvailable = !isPolicy || !_availablePolicySize.IsEmpty;
			// Only a presenter with exactly one visual child measures it; otherwise it reports a
			// zero size.
			var child = (VisualTreeHelper.GetChildrenCount(this) == 1 ? VisualTreeHelper.GetChild(this, 0) : null) as UIElement;
			if (child != null)
			{
				if (!isPolicyAvailable)
				{
					ResolveLayoutPolicyHints(child, policy);

					_presenterLayoutPolicyWidth = _layoutPolicyWidth;
					_presenterLayoutPolicyHeight = _layoutPolicyHeight;

					if (RegisterWithParent)
					{
						// Star lengths must reach the enclosing grid, so the flag makes this
						// measure forward them.
						_layoutPolicySizesChanged = _layoutPolicyWidth.IsStar || _layoutPolicyHeight.IsStar;
					}

					// Min-type policies take the space offered now; Fixed and Content take the
					// resolved hint.
					switch (SelectBasePolicy(policy.WidthPolicy))
					{
						case SizePolicy.PreferedMin:
						case SizePolicy.Min:
							_availablePolicySize.Width = availableSize.Width;
							break;
						case SizePolicy.Fixed:
						case SizePolicy.Content:
							_availablePolicySize.Width = _layoutPolicyWidth.Value;
							break;
					}
					switch (SelectBasePolicy(policy.HeightPolicy))
					{
						case SizePolicy.PreferedMin:
						case SizePolicy.Min:
							_availablePolicySize.Height = availableSize.Height;
							break;
						case SizePolicy.Fixed:
						case SizePolicy.Content:
							_availablePolicySize.Height = _layoutPolicyHeight.Value;
							break;
					}
				}

				var measuredAvailableSpace = availableSize;
				if (isPolicy)
				{
					if (policy.IsWidthEnabled)
					{
						// Min and PreferedMin measure the child without a width limit to learn its
						// natural width.
						switch (SelectBasePolicy(policy.WidthPolicy))
						{
							case SizePolicy.Min:
							case SizePolicy.PreferedMin:
								measuredAvailableSpace.Width = Double.PositiveInfinity;
								break;
							case SizePolicy.Content:
								// Content remembers the last finite width offered and gives the
								// child the larger of it and the policy width: a policy width of
								// 120 with 300 offered gives 300, while an infinite offer with
								// nothing remembered gives 120.
								_availableChildSize.Width = Double.IsPositiveInfinity(availableSize.Width) ? _availableChildSize.Width : availableSize.Width;
								measuredAvailableSpace.Width = Double.IsPositiveInfinity(_availableChildSize.Width) ? _availablePolicySize.Width : Math.Max(_availableChildSize.Width, _availablePolicySize.Width);
								break;
							case SizePolicy.Fixed:
								measuredAvailableSpace.Width = _availablePolicySize.Width;
								break;
						}
					}
					if (policy.IsHeightEnabled)
					{
						// Height follows the same rules as width.
						switch (SelectBasePolicy(policy.HeightPolicy))
						{
							case SizePolicy.Min:
							case SizePolicy.PreferedMin:
								measuredAvailableSpace.Height = Double.PositiveInfinity;
								break;
							case SizePolicy.Content:
								_availableChildSize.Height = Double.IsPositiveInfinity(availableSize.Height) ? _availableChildSize.Height : availableSize.Height;
								measuredAvailableSpace.Height = Double.IsPositiveInfinity(_availableChildSize.Height) ? _availablePolicySize.Height : Math.Max(_availableChildSize.Height, _availablePolicySize.Height);
								break;
							case SizePolicy.Fixed:
								measuredAvailableSpace.Height = _availablePolicySize.Height;
								break;
						}
					}
				}

				child.Measure(measuredAvailableSpace);

				measuredSize = child.DesiredSize;
				if (isPolicy)
				{
					if (policy.IsWidthEnabled)
					{
						// Min reports at least the hint, so a child wanting 80 under a 100 hint
						// reports 100; Content reports the policy width whatever the child wants;
						// PreferedMin and Fixed report the child's own width.
						switch (SelectBasePolicy(policy.WidthPolicy))
						{
							case SizePolicy.Min:
								measuredSize.Width = Math.Max(measuredSize.Width, _layoutPolicyWidth.Value);
								break;
							case SizePolicy.Content:
								measuredSize.Width = _availablePolicySize.Width;
								break;
						}
						// With no deferred elements pending, an initial, hint or disabled policy
						// becomes Content fixed at the measured width, so later measures keep this
						// width instead of following the child.
						if (_deferredLoadedElements == 0 && IsInitialPolicy(policy.WidthPolicy))
						{
							policy.WidthPolicy = SizePolicy.Content;
							_availablePolicySize.Width = measuredSize.Width;
							_presenterLayoutPolicyWidth = new GridLayoutLength(measuredSize.Width);
						}
					}
					if (policy.IsHeightEnabled)
					{
						switch (SelectBasePolicy(policy.HeightPolicy))
						{
							case SizePolicy.Min:
								measuredSize.Height = Math.Max(measuredSize.Height, _layoutPolicyHeight.Value);
								break;
							case SizePolicy.Content:
								measuredSize.Height = _availablePolicySize.Height;
								break;
						}
						if (_deferredLoadedElements == 0 && IsInitialPolicy(policy.HeightPolicy))
						{
							policy.HeightPolicy = SizePolicy.Content;
							_availablePolicySize.Height = measuredSize.Height;
							_presenterLayoutPolicyHeight = new GridLayoutLength(measuredSize.Height);
						}
					}
				}

				if (_layoutPolicySizesChanged)
				{
					// Only star and container lengths are passed on; any other length is sent as
					// Auto.
					var width = _layoutPolicyWidth.IsStar || _layoutPolicyWidth.IsContainer ? _layoutPolicyWidth : GridLayoutLength.Auto;
					var height = _layoutPolicyHeight.IsStar || _layoutPolicyHeight.IsContainer ? _layoutPolicyHeight : GridLayoutLength.Auto;

					(_gridLayoutChild ?? (_gridLayoutChild = GridLayoutChild.Create(this))).UpdateElementPolicy(width, height, _extentSize);

					// Cleared so the same lengths are not sent again until something changes them.
					_layoutPolicySizesChanged = false;
				}

			}

			if (_gridLayoutChild != null)
			{
				// If the result overflows the space offered, the enclosing grid is asked to lay
				// out again.
				if (measuredSize.Width > availableSize.Width || measuredSize.Height > availableSize.Height)
					_gridLayoutChild.InvalidateParent();
			}

			return measuredSize;
		}

		protected override Size ArrangeOverride(Size finalSize)
		{
			var child = (VisualTreeHelper.GetChildrenCount(this) == 1 ? VisualTreeHelper.GetChild(this, 0) : null) as UIElement;
			if (child != null)
			{
				var policy = Policy;
				var isPolicy = IsPolicyEnabled && policy != null && (policy.IsWidthEnabled || policy.IsHeightEnabled);

				var requireRemeasure = false;
				if (isPolicy)
				{
					if (policy.IsWidthEnabled)
					{
						switch (SelectBasePolicy(policy.WidthPolicy))
						{
							case SizePolicy.Content:
							case SizePolicy.Fixed:
								{
									// Shrinking below a finite size remembered earlier needs a new
									// measure, since Content measuring offered that larger size:
									// remembered 300 with a final 200 remeasures, while remembered
									// infinity does not.
									requireRemeasure = !Double.IsPositiveInfinity(_availableChildSize.Width) && _availableChildSize.Width > finalSize.Width;
									_availableChildSize.Width = finalSize.Width;
									break;
								}
						}
					}
					if (policy.IsHeightEnabled)
					{
						switch (SelectBasePolicy(policy.HeightPolicy))
						{
							case SizePolicy.Content:
							case SizePolicy.Fixed:
								{
									requireRemeasure = requireRemeasure || !Double.IsPositiveInfinity(_availableChildSize.Height) && _availableChildSize.Height > finalSize.Height;
									_availableChildSize.Height = finalSize.Height;
									break;
								}
						}
					}
				}

				if (requireRemeasure)
					InvalidateMeasure();

				// The child always fills the whole final rectangle.
				child.Arrange(new Rect(new Point(0, 0), finalSize));
			}

			return finalSize;
		}

        /// <summary>
        /// True when any of the Disabled, Hint or Initial flags is set.
        /// </summary>
        internal static bool IsInitialPolicy(SizePolicy policy)
        {
            return (policy & (SizePolicy.Disabled | SizePolicy.Hint | SizePolicy.Initial)) != 0;
        }

		/// <summary>
		/// Strips those flags to leave the base policy, so Initial combined with Min gives Min.
		/// </summary>
		internal static SizePolicy SelectBasePolicy(SizePolicy policy)
		{
			return policy & ~(SizePolicy.Disabled | SizePolicy.Hint | SizePolicy.Initial);
		}

		/// <summary>
		/// Parses a hint such as "10px*" into size 10, pixel and star; "20" gives size 20 in
		/// character units, and "*" sets only the star, leaving the size unchanged. Callers pass
		/// only non-empty strings, and a prefix that is not an integer makes Convert.ToInt32 throw.
		/// </summary>
		private static void MatchLayoutSizePattern(string value, ref int size, ref bool isPixel, ref bool hasStar)
		{
			// a trailing star marks a proportional size
			hasStar = value[value.Length - 1] == '*';
			// check for a px suffix (before star)
			var suffixLength = hasStar ? 1 : 0;
			// isPixel is always assigned here, so the caller's starting value does not matter.
			isPixel = value.Length > 2 + suffixLength && value[value.Length - suffixLength - 2] == 'p' && value[value.Length - suffixLength - 1] == 'x';
			// the remaining prefix is the integer size
			suffixLength += isPixel ? 2 : 0;
			if (value.Length - suffixLength > 0)
				size = Convert.ToInt32(value.Substring(0, value.Length - suffixLength));
		}

		/// <summary>
		/// Static cache of text widths keyed by text, font size and family, shared by all
		/// presenters and never cleared.
		/// </summary>
		private static Dictionary<Tuple<string, double, FontFamily>, double> _WidthEMs = new Dictionary<Tuple<string, double, FontFamily>, double>();

		/// <summary>
		/// Builds a standalone TextBlock and reads its actual size; the font size and family are
		/// set only when a size is given.
		/// </summary>
		private static Size MeasureText(string text, double fontSize = Double.NaN, FontFamily fontFamily = null)
		{
			var block = new TextBlock();
			if (!Double.IsNaN(fontSize))
			{
				block.FontSize = fontSize;
				block.FontFamily = fontFamily;
			}
			block.Text = text;
			return new Size(block.ActualWidth, block.ActualHeight);
		}

		/// <summary>
		/// Width lookup through the cache; the first request for a key measures and stores it.
		/// </summary>
		private static double WidthOf(string text, double fontSize = Double.NaN, FontFamily fontFamily = null)
		{
			var toLookup = Tuple.Create(text, fontSize, fontFamily);
			double width;
			if (!_WidthEMs.TryGetValue(toLookup, out width))
				_WidthEMs.Add(toLookup, width = MeasureText(text, fontSize, fontFamily).Width);
			return width;
		}

		/// <summary>
		/// Turns the policy's width and height hints into lengths; an empty or Auto hint leaves the
		/// current length as it is.
		/// </summary>
		private void ResolveLayoutPolicyHints(UIElement element, LayoutPolicy policy)
		{
			if (!String.IsNullOrEmpty(policy.WidthHint) && policy.WidthHint != "Auto")
			{
				double hintSize = 0;
				var hasStar = false; int sizeInt = 0;
				var type = GridLayoutUnitType.Pixel;

				var isPixel = true;
				MatchLayoutSizePattern(policy.WidthHint, ref sizeInt, ref isPixel, ref hasStar);
				// Pixel hints use the number as is; otherwise the number counts characters.
				if (isPixel)
					hintSize = Convert.ToDouble(sizeInt, CultureInfo.InvariantCulture);

				// A star keeps the same number as its weight, so a bare "*" gives a star length of
				// 0.
				if (hasStar)
					type = GridLayoutUnitType.Star;

				// Character counts are measured in the element's font when it is a Control.
				if (!isPixel && sizeInt > 0)
				{
					var sizer = String.Empty;
					var fontSize = Double.NaN;
					FontFamily fontFamily = null;
					var control = element as Control;
					if (control != null)
					{
						fontSize = control.FontSize;
						fontFamily = control.FontFamily;
					}
					if (!String.IsNullOrEmpty(policy.WidthSampleHint))
					{
						// A sample is scaled per character: a 4-character sample 40 wide with a
						// count of 10 gives 100, then 107 with padding.
						hintSize = Math.Round(WidthOf(policy.WidthSampleHint, fontSize, fontFamily)) * ((double)sizeInt / policy.WidthSampleHint.Length);
					}
					else
					{
						// Without a sample, the text is M's followed by zeros past the sixth
						// character, so a count of 10 measures "MMMMMM0000".
						if (sizeInt > 6) sizer = sizer.PadLeft(sizeInt - 6, '0');
						hintSize = Math.Round(WidthOf(sizer.PadLeft(sizeInt, 'M'), fontSize, fontFamily));
					}
					hintSize += 7; // padding is of 3 on left / right of textboxes   
				}
				_layoutPolicyWidth = new GridLayoutLength(hintSize, type);
			}

			if (!String.IsNullOrEmpty(policy.HeightHint) && policy.HeightHint != "Auto")
			{
				double hintSize = 0;
				var hasStar = false; int sizeInt = 0; GridLayoutUnitType type = GridLayoutUnitType.Pixel;
				var isPixel = true;
				MatchLayoutSizePattern(policy.HeightHint, ref sizeInt, ref isPixel, ref hasStar);
				if (isPixel)
					hintSize = Convert.ToDouble(sizeInt, CultureInfo.InvariantCulture);

				if (hasStar)
					type = GridLayoutUnitType.Star;

				if (!isPixel && sizeInt > 0)
				{
					var fontSize = Double.NaN;
					FontFamily fontFamily = null;
					var control = element as Control;
					if (control != null)
					{
						fontSize = control.FontSize;
						fontFamily = control.FontFamily;
					}
					// Height is the line height of "X" times the count, at least 22: with 16-pixel
					// lines, 3 lines give 48 and 1 line gives 22, before 4 is added.
					hintSize = Math.Max(22, Math.Round(MeasureText("X", fontSize, fontFamily).Height * sizeInt));
					hintSize += 4; // padding is of 2 on top / bottom of textboxes   
				}
				_layoutPolicyHeight = new GridLayoutLength(hintSize, type);
			}

		}

		/// <summary>
		/// Swaps the subscription that remeasures when the policy enables or disables a dimension;
		/// it ends on Unloaded.
		/// </summary>
		private void PolicyChanged(LayoutPolicy oldPolicy, LayoutPolicy newPolicy)
		{
			if (oldPolicy != null && _policySubscriber != null)
			{
				_policySubscriber.Dispose();
				_policySubscriber = null;
			}

			if (newPolicy != null)
			{
				_policySubscriber = newPolicy.FromNotifyPropertyChanged("IsWidthEnabled", "IsHeightEnabled")
					.TakeUntil(Observable.FromEventPattern(this, "Unloaded"))
					.Subscribe(_ => InvalidateMeasure());
			}
		}

		#region Dependndency Properties

		/// <summary>
		/// Defaults to true; turning it on or off remeasures.
		/// </summary>
		public static readonly DependencyProperty IsPolicyEnabledProperty = DependencyProperty.Register("IsPolicyEnabled", typeof (bool), typeof (LayoutPresenter), new PropertyMetadata(true, OnIsPolicyEnabledPropertyChanged));
		public bool IsPolicyEnabled
		{
			get { return (bool) GetValue(IsPolicyEnabledProperty); }
			set{ SetValue(IsPolicyEnabledProperty, value); }
		}
		public const string IsPolicyEnabledPropertyName = "IsPolicyEnabled";
		static void OnIsPolicyEnabledPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var presenter = (LayoutPresenter)d;
			presenter.InvalidateMeasure();
		}

		/// <summary>
		/// Defaults to true; when false, descendants' lengths are ignored and star hints are not
		/// flagged for forwarding.
		/// </summary>
		public static readonly DependencyProperty RegisterWithParentProperty = DependencyProperty.Register("RegisterWithParent", typeof(bool), typeof(LayoutPresenter), new PropertyMetadata(true));
		public bool RegisterWithParent
		{
			get { return (bool)GetValue(RegisterWithParentProperty); }
			set { SetValue(RegisterWithParentProperty, value); }
		}
		public const string RegisterWithParentPropertyName = "RegisterWithParent";

		/// <summary>
		/// Changing the policy moves the enable-change subscription to the new policy.
		/// </summary>
		public static readonly DependencyProperty PolicyProperty = DependencyProperty.Register("Policy", typeof (LayoutPolicy), typeof (LayoutPresenter), new PropertyMetadata(OnPolicyPropertyChanged));
		public LayoutPolicy Policy
		{
			get { return (LayoutPolicy) GetValue(PolicyProperty); }
			set { SetValue(PolicyProperty, value); }
		}
		public const string PolicyPropertyName = "Policy";
		static void OnPolicyPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var presenter = (LayoutPresenter) d;
			presenter.PolicyChanged(e.OldValue as LayoutPolicy, e.NewValue as LayoutPolicy);
		}

		#endregion

		#region GridLayoutParent Members

		private IDisposable _policySubscriber;
		private bool _layoutPolicySizesChanged;
		int _deferredLoadedElements = 0;

		/// <summary>
		/// The presenter never freezes rows or columns and ignores attempts to set either.
		/// </summary>
		public bool AreColumnsFrozen { get { return false; } set { } }
		public bool AreRowsFrozen { get { return false; } set { } }
		public void InvalidateMinSize(UIElement child)
		{
		}
		/// <summary>
		/// Descendants report lengths here, and a reported length replaces the presenter's only in
		/// a dimension the presenter left Auto. A length change alone just sets the flag for the
		/// next measure, while an extent change also requests a new measure.
		/// </summary>
		public void RegisterElementSizePolicy(UIElement child, GridLayoutLength width, GridLayoutLength height, Size extentSize)
		{
			if (RegisterWithParent)
			{
				if (_presenterLayoutPolicyWidth.IsAuto && _layoutPolicyWidth != width)
				{
					_layoutPolicyWidth = width;
					_layoutPolicySizesChanged = true;
				}
				if (_presenterLayoutPolicyHeight.IsAuto && _layoutPolicyHeight != height)
				{
					_layoutPolicyHeight = height;
					_layoutPolicySizesChanged = true;
				}
			}
			if (_extentSize != extentSize)
			{
				_extentSize = extentSize;
				_layoutPolicySizesChanged = true;
				InvalidateMeasure();
			}
		}
		public void ClearElementPolicy(UIElement child)
		{
		}

        /// <summary>
        /// Counts deferred elements; a new measure is requested once the count reaches zero or
        /// below, and the notice is passed on to the enclosing grid.
        /// </summary>
        public void DeferredLoadingElement(bool isDeferred)
        {
            _deferredLoadedElements += isDeferred ? 1 : -1;
            if (_deferredLoadedElements <= 0)
                InvalidateMeasure();
            (_gridLayoutChild ?? (_gridLayoutChild = GridLayoutChild.Create(this))).DeferredLoadingElement(isDeferred);
        }

        /// <summary>
        /// A loaded deferred element lowers the count in the same way.
        /// </summary>
        public void OnDeferredElementLoaded()
        {
            _deferredLoadedElements -= 1;
            if (_deferredLoadedElements <= 0)
                InvalidateMeasure();
            (_gridLayoutChild ?? (_gridLayoutChild = GridLayoutChild.Create(this))).OnDeferredElementLoaded();
        }

        /// <summary>
        /// Link to the enclosing grid, created on first use by measure or by the deferred-element
        /// methods.
        /// </summary>
        private GridLayoutChild _gridLayoutChild;

		#endregion
	}
}
