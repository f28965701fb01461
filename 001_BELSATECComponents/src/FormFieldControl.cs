/*
 * Presents a FormField data context and forwards user input to that field's commands. Applying the
 * template captures the field and listens for server-driven focus on whichever FocusSource the
 * field holds at the time. Gaining focus runs the source's GotFocus command, unhandled keys go to
 * the accelerator command, and unhandled text goes to fast seek. A left click runs CatchFocus, and
 * a second click within 200 ms with no mouse move between runs DoubleClickCommand. A non-null
 * _doubleClickDisposable marks a first click that is still waiting for its second.
 */
using BELSATEC.Core;
using BELSATEC.ViewModels;
using System;
using System.Linq;
using System.Reactive.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace BELSATEC.Components
{
    public class FormFieldControl : ContentControl
    {
        #region Fields
        private FormField _formField;
        private IDisposable _doubleClickDisposable;
        #endregion
        #region Construction
        public FormFieldControl()
        {
            DefaultStyleKey = typeof(FormFieldControl);
        }
        #endregion
        #region Overrides
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // The field is captured once, here; every handler below uses this captured value.
            _formField = DataContext as FormField;
            if (_formField != null)
            {
                SetUpGotServerFocus();
            }
        }

        private void SetUpGotServerFocus()
        {
            // Each FocusSource change with a non-null new value switches to that source's
            // GotServerFocus events until the next FocusSource change, so only events from the
            // current source come through.
            var gotServerFocusArgs = NotifyPropertyChangedObservable.FromNotifyPropertyChanged(_formField, "FocusSource", true)
                .Select(args => new
                    {
                        args,
                        newFocusSource = (args.EventArgs as ExtentedPropertyChangedEventArgs).NewValue as FocusSource
                    })
                .Where(a => a.newFocusSource != null)
                .SelectMany(a => 
                    Observable.FromEventPattern<GotServerFocusArgs>
                        (a.newFocusSource, "GotServerFocus")
                    .TakeUntil(NotifyPropertyChangedObservable.FromNotifyPropertyChanged(_formField, new[] { "FocusSource" })),
                    (a, gotFocusArgs) => gotFocusArgs);

            // The subscription ends when the control raises Unloaded.
            gotServerFocusArgs.TakeUntil(Observable.FromEventPattern(this, "Unloaded"))
                .Subscribe(args =>
                {
                    // Focus is taken when nothing or a non-Control element has focus, or when the
                    // focused control's GetAncestorsOrSelf chain does not contain this control;
                    // focus already inside the field stays where it is.
                    if (FocusManager.GetFocusedElement() as Control == null || 
                        ((Control)FocusManager.GetFocusedElement())
                            .GetAncestorsOrSelf().OfType<Control>().Where(c => c == this).FirstOrDefault() == null)
                    {
                        Focus();
                    }
                });
        }

        protected override void OnGotFocus(RoutedEventArgs e)
        {
            base.OnGotFocus(e);
            // GotFocus runs only for enabled fields whose focus source has a non-empty ServerID.
            if (_formField != null && _formField.IsEnabled && 
                _formField.FocusSource != null && !String.IsNullOrEmpty(_formField.FocusSource.ServerID) &&
                _formField.FocusSource.GotFocus != null && _formField.FocusSource.GotFocus.CanExecute(e))
            {
                _formField.FocusSource.GotFocus.Execute(e);
            }
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            // Each link of the locator chain is null-checked before the shared accelerator command
            // is asked to run.
            if (!e.Handled && AcceleratorServiceLocator.Instance != null &&
                AcceleratorServiceLocator.Instance.Service != null && AcceleratorServiceLocator.Instance.Service.AcceleratorCommand != null &&
                AcceleratorServiceLocator.Instance.Service.AcceleratorCommand.CanExecute(e))
            {
                AcceleratorServiceLocator.Instance.Service.AcceleratorCommand.Execute(e);
            }
        }

        protected override void OnTextInput(TextCompositionEventArgs e)
        {
            base.OnTextInput(e);
            if (!e.Handled && _formField != null && _formField.IsSelectable && 
                FastSeekServiceLocator.Current != null && FastSeekServiceLocator.Current.FastSeekCommand != null && 
                FastSeekServiceLocator.Current.FastSeekCommand.CanExecute(e))
            {
                FastSeekServiceLocator.Current.FastSeekCommand.Execute(e);
            }
        }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            // This runs before CatchFocus marks the event handled, so a second click still sees
            // Handled as the base class left it and can fire the double-click command.
            ObserveDoubleClick(e);

            if (!e.Handled && _formField != null &&
                (_formField.IsEnabled || _formField.IsSelectable) &&
                _formField.FocusSource != null && _formField.FocusSource.CatchFocus != null &&
                _formField.FocusSource.CatchFocus.CanExecute(e))
            {
                _formField.FocusSource.CatchFocus.Execute(e);
                // Marking the event handled stops it from bubbling on to parent elements.
                e.Handled = true;
            }
        }

        /// <summary>
        /// Example: a click at 0 ms starts the window, and a click at 150 ms finds it pending,
        /// closes it and runs DoubleClickCommand. A click at 250 ms finds the field cleared by the
        /// timer at 200 ms and starts a new window.
        /// </summary>
        private void ObserveDoubleClick(MouseButtonEventArgs e)
        {
            if (_doubleClickDisposable != null)
            {
                _doubleClickDisposable.Dispose();
                _doubleClickDisposable = null;

                if (!e.Handled && _formField != null && _formField.IsSelectable && 
                    _formField.DoubleClickCommand != null && _formField.DoubleClickCommand.CanExecute(e))
                {
                    _formField.DoubleClickCommand.Execute(e);
                }
            }
            else
            {
                // ObserveOn moves the completion back to the context captured at click time, so
                // the field is reset where clicks are handled. A MouseMove ends the window early,
                // so click, move and click count as two single clicks.
                _doubleClickDisposable = Observable.Timer(TimeSpan.FromMilliseconds(200))
                    .ObserveOn(SynchronizationContext.Current)
                    .TakeUntil(Observable.FromEventPattern(this, "MouseMove"))
                    .Take(1)
                    .Subscribe(_ => { }, () => 
                        {
                            _doubleClickDisposable.Dispose();
                            _doubleClickDisposable = null;
                        });
            }
        }
        #endregion
    }
}
