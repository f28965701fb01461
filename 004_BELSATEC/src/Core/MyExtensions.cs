/*
 * Helpers for walking the Silverlight visual tree up and down, stepping to the logical parent
 * where the visual parent is missing, plus Reactive Extensions observables filtered from
 * INotifyPropertyChanged.PropertyChanged for one property name. The downward and ancestor walks
 * are lazy iterators, so nothing is visited until enumerated.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using System.Reactive;
using System.Reactive.Linq;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

namespace BELSATEC.Core
{
  public static class MyExtensions
  {
    /// <summary>
    /// Depth-first and pre-order: each child is yielded before its descendants, and root itself is
    /// not included. Recursion goes as deep as the tree.
    /// </summary>
    public static IEnumerable<DependencyObject> WalkVisuals(this DependencyObject root)
    {
      int count = VisualTreeHelper.GetChildrenCount(root);
      for (int i = 0; i < count; ++i)
      {
        var child = VisualTreeHelper.GetChild(root, i);
        yield return child;
        foreach (var descendant in WalkVisuals(child))
          yield return descendant;
      }
    }

    /// <summary>
    /// Matches the exact runtime type only, not subclasses, and returns the first hit in pre-order,
    /// or null.
    /// </summary>
    public static DependencyObject GetChildElementByType(this DependencyObject root, Type type)
    {
      foreach (var descendant in WalkVisuals(root))
        if (descendant.GetType() == type) return descendant;
      return null;
    }

    /// <summary>
    /// Falls back to the logical Parent only when it is a Popup, so walking up from popup content
    /// reaches the Popup.
    /// </summary>
    static DependencyObject GetParent(DependencyObject element)
    {
      DependencyObject parent = VisualTreeHelper.GetParent(element);
      if (parent == null)
      {
        var fe = element as FrameworkElement;
        if (fe != null && fe.Parent != null && fe.Parent is Popup)
          parent = fe.Parent;
      }
      return parent;
    }

    public static IEnumerable<DependencyObject> GetAncestors(this DependencyObject element)
    {
      element = GetParent(element);

      while (element != null)
      {
        yield return element;
        element = GetParent(element);
      }
    }

    /// <summary>
    /// Same walk as GetAncestors, but element itself comes first.
    /// </summary>
    public static IEnumerable<DependencyObject> GetAncestorsOrSelf(this DependencyObject element)
    {
      yield return element;
      element = GetParent(element);

      while (element != null)
      {
        yield return element;
        element = GetParent(element);
      }
    }

    /// <summary>
    /// Starts at the parent, never element itself, and falls back to any logical parent that is a
    /// UIElement. Subclasses match; null when the top is reached.
    /// </summary>
    public static UIElement GetParentElementByType(this UIElement element, Type type)
    {
      while (element != null)
      {
        UIElement elParent = VisualTreeHelper.GetParent(element) as UIElement;
        if (elParent == null)
        {
          FrameworkElement el = element as FrameworkElement;
          if (el != null)
            elParent = el.Parent as UIElement;
        }
        element = elParent;
        if (element == null || type.IsInstanceOfType(element))
          return element;
      }
      return null;
    }

    /// <summary>
    /// True when root is element itself or is reached by walking up through visual parents, then
    /// logical parents.
    /// </summary>
    public static bool IsAncestorOrSelfOf(this DependencyObject root, UIElement element)
    {
      while (element != null)
      {
        if (ReferenceEquals(element, root))
          return true;

        var elParent = VisualTreeHelper.GetParent(element) as UIElement;
        if (null == elParent)
        {
          var el = element as FrameworkElement;
          if (null != el)
            elParent = el.Parent as UIElement;
        }

        element = elParent;
      }

      return false;
    }

    /// <summary>
    /// An ancestor that is not a FrameworkElement is passed over; null when the top is reached with
    /// no match.
    /// </summary>
    public static FrameworkElement GetParentElementByName(this UIElement element, string name)
    {
      while (element != null)
      {
        UIElement elParent = VisualTreeHelper.GetParent(element) as UIElement;
        if (elParent == null)
        {
          FrameworkElement el = element as FrameworkElement;
          if (el != null)
            elParent = el.Parent as UIElement;
        }
        element = elParent;
        FrameworkElement fe = element as FrameworkElement;
        if (element == null || (fe != null && fe.Name == name))
          return fe;
      }
      return null;
    }

    public static IObservable<EventPattern<EventArgs>> FromPropertyChanged<T>(this INotifyPropertyChanged target, Expression<Func<T>> property)
    {
      // Only the outermost member is used: () => vm.Title.Length listens for "Length", not
      // "Title".
      var body = property.Body as MemberExpression;
      if (body == null) throw new ArgumentException("The specified expression does not reference a property.", "property");

      return target.FromPropertyChanged(body.Member.Name);
    }

    public static IObservable<EventPattern<EventArgs>> FromPropertyChanged(this INotifyPropertyChanged target, string property)
    {
      // The event is found by name at subscription; the filter matches PropertyName exactly, so a
      // null or empty name passes only when property equals it.
      var events = Observable.FromEventPattern<EventArgs>(target, "PropertyChanged");
      return Observable.Where(events, e => ((PropertyChangedEventArgs)e.EventArgs).PropertyName == property);
    }
  }
}
