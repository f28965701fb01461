/*
 * Raises QAReady once each time the server signals UIInteractive while a dialog other than the
 * last reported one is current. The raise is deferred through Server.Current.DeferAction with a
 * delay argument of 20. The subscription is made in the constructor, so Server.Current must
 * already exist then, and it ends when Unloaded fires.
 */
using System;
using System.Reactive.Linq;
using BELSATEC.Core;
using System.Windows.Markup;

namespace BELSATEC.ViewModels
{
    public class QAReadyService : ViewModel
    {
        public QAReadyService()
        {
            SetUpQAReadyCommand();
        }

        #region DialogID property

        public const string DialogIDPropertyName = "DialogID";
        string _backingDialogID;

        public string DialogID
        {
            get { return _backingDialogID; }
            set
            {
                CheckForPropertyChange(DialogIDPropertyName, ref _backingDialogID, value);
            }
        }

        #endregion

        void SetUpQAReadyCommand()
        {
            Observable.FromEventPattern(Server.Current, "UIInteractive")
                              .TakeUntil(Unloaded)
                              .Where(_ =>
                              {
                                  // Repeated UIInteractive events for the same dialog are dropped.
                                  // _lastActiveDialog starts null, so the first event passes
                                  // unless DialogID is also null.
                                  return DialogID != this._lastActiveDialog;
                              })
                              .Subscribe(_ =>
                              {
                                  Server.Current.DeferAction(() =>
                                  {
                                      if(QAReady != null)
                                      {
                                          QAReady(this, EventArgs.Empty);
                                      }
                                  }, 20);
                                  // Recorded right away, before the deferred raise has run, so
                                  // further events for the same dialog are filtered out even while
                                  // a raise is still pending.
                                  this._lastActiveDialog = DialogID;
                              });
        }

        string _lastActiveDialog;
        public event EventHandler QAReady;
    }

}
