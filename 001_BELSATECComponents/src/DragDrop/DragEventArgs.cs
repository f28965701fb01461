/*
 * Carries a drag event's surface element and originating mouse arguments, both fixed at
 * construction, plus a DragOperation that handlers may set.
 */
using System;
using System.Windows;
using System.Windows.Input;


namespace BELSATEC.Components.DragDrop
{
    public class DragEventArgs : EventArgs
    {
        private FrameworkElement _backingSurfaceElement;       
        private MouseEventArgs _backingMouseEventArgs;

        public DragEventArgs(FrameworkElement element, MouseEventArgs args)
        {
            this._backingSurfaceElement = element;            
            this._backingMouseEventArgs = args;
        }

        #region PROPERTIES
        public FrameworkElement SurfaceElement
        {
            get
            {
                return this._backingSurfaceElement;
            }
        }

        public MouseEventArgs MouseEventArgs
        {
            get
            {
                return this._backingMouseEventArgs;
            }
        }

        /// <summary>
        /// The only member that can change after construction; it keeps its default until set.
        /// </summary>
        public DragOperation DragOperation
        {
            get;
            set;
        }
        #endregion
    }
}
