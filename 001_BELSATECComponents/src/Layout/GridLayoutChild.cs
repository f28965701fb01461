/*
 * Finds the nearest enclosing GridLayoutParent of an element and forwards size-policy,
 * deferred-loading and invalidation calls to that parent for the ancestor sitting directly below
 * it. Instances come only from Create, and when no such parent exists, Parent and Child stay null
 * and every forwarding method does nothing.
 */
using System.Windows;
using BELSATEC.Core;
using System.Linq;

namespace BELSATEC.Components.Layout
{
    public class GridLayoutChild
    {
        public static GridLayoutChild Create(UIElement element)
        {
            GridLayoutChild gridLayoutChild = new GridLayoutChild();
            GridLayoutParent gridLayoutParent = null;
            UIElement child = element;
            // Child trails one step behind the walk, in the order GetAncestors yields the
            // ancestors. When a parent matches, Child holds the element just before it on that
            // path, which is the element itself if the first ancestor matches.
            foreach (var el in element.GetAncestors().OfType<UIElement>())
            {
                gridLayoutParent = el as GridLayoutParent;
                if (null != gridLayoutParent)
                {
                    gridLayoutChild.Parent = gridLayoutParent;
                    gridLayoutChild.Child = child;
                    break;
                }
                child = el;
            }
            return gridLayoutChild;
        }

        private GridLayoutChild()
        {
        }

        public GridLayoutParent Parent { get; private set; }
        private UIElement Child { get; set; }

        public void UpdateElementPolicy(GridLayoutLength width, GridLayoutLength height, Size extentSize)
        {
            if (null != Parent)
            {
                Parent.RegisterElementSizePolicy(Child, width, height, extentSize);
            }
        }

        public void DeferredLoadingElement(bool isDeferred)
        {
            if (null != Parent)
            {
                Parent.DeferredLoadingElement(isDeferred);
            }
        }

        public void OnDeferredElementLoaded()
        {
            if (null != Parent)
            {
                Parent.OnDeferredElementLoaded();
            }
        }

        public void InvalidateParent()
        {
            if (null != Parent)
            {
                Parent.InvalidateMinSize(Child);
            }
        }

        public void ClearElementPolicy()
        {
            if (null != Parent)
            {
                Parent.ClearElementPolicy(Child);
            }
        }
    }
}
