/*
 * Describes a call request as markup objects: a target, function, expected return count and an
 * ordered list of string parameters that XAML fills through the content property.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Markup;

namespace BELSATEC.Core
{
	public class FrontCallParameter : DependencyObject
	{
		public String Value { get; set; }
	}

	[ContentProperty("Parameters")]
	public class FrontCall : DependencyObject
	{
		public String XDID { get; set; }
		public String Module { get; set; }
		public String Function { get; set; }
		public Int32 ReturnCount { get; set; }
		private Collection<FrontCallParameter> _parameters;
		public Collection<FrontCallParameter> Parameters
		{
			get
			{
				// The list is created on first read, so markup can add parameters without ever
				// assigning a collection.
				if (_parameters == null)
					_parameters = new Collection<FrontCallParameter>();
				return _parameters;
			}
		}
	}
}
