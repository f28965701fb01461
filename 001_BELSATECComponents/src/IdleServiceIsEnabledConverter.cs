/*
 * Computes, for a Window view model, whether the idle service is enabled: true only when the
 * window has an IdleService and Server.Current reports an interactive UI. The value is set at once
 * and recomputed when the window's IdleService changes or the server raises RequestSent or
 * UIInteractive. Disposing the returned object ends those subscriptions.
 */
using BELSATEC.Core;
using System;
using System.Reactive.Linq;
using BELSATEC.ViewModels;

namespace BELSATEC.Components
{
    public class IdleServiceIsEnabledConverter : IComputedPropertyConverter
    {
        #region Methods

        public IDisposable Convert(ComputedPropertyContext property)
        {
            var window = property.ViewModel as Window;
            if (window != null)
            {
                property.ConvertedValue = ConvertToIsEnabled(window);

                return NotifyPropertyChangedObservable.FromNotifyPropertyChanged(window, new[] { "IdleService" })
                    .Merge(Observable.FromEventPattern<EventArgs>(Server.Current, "RequestSent"))
                    .Merge(Observable.FromEventPattern<EventArgs>(Server.Current, "UIInteractive"))
                    .Subscribe(_ => property.ConvertedValue = ConvertToIsEnabled(window));
            }

            // Any other view model leaves ConvertedValue unset and returns nothing to dispose.
            return null;
        }

        public void ConvertBack(ComputedPropertyContext property)
        {
            throw new NotImplementedException();
        }

        private static bool ConvertToIsEnabled(Window window)
        {
            return window.IdleService != null && Server.Current.IsUIInteractive;
        }
        #endregion
    }
}
