/*
 * Keeps a single process-wide instance that holds the currently registered FocusService. The
 * constructor stores the first instance statically and throws for any later one. The static
 * Register and Unregister methods need that instance to exist. Register needs the slot to be
 * empty, and Unregister needs the same service object that is currently held. Service is set
 * through CheckForPropertyChange, so bindings on Current.Service see it appear and disappear.
 */
using System;

namespace BELSATEC.ViewModels
{
    public class FocusServiceLocator : ViewModel
    {
        #region Service property

        public const string ServicePropertyName = "Service";
        static FocusServiceLocator _instance;
        FocusService _backingService;

        public FocusServiceLocator()
        {
            // _instance is never cleared, so a second instance cannot be created for the life of
            // the process.
            if(_instance != null)
            {
                throw new InvalidOperationException(string.Format("Only one instance of {0} can exist!", this));
            }
            _instance = this;
        }

        public static FocusServiceLocator Current
        {
            get { return _instance; }
        }

        public FocusService Service
        {
            get { return _backingService; }
            // The setter is private, so the Register and Unregister methods are the only way to
            // change the service and their checks always apply.
            private set
            {
                CheckForPropertyChange(ServicePropertyName, ref _backingService, value);
            }
        }

        #endregion

        public static void RegisterCurrentService(FocusService service)
        {
            if(Current == null)
            {
                throw new InvalidOperationException(string.Format("No instance of {0} has been created yet!", typeof(FocusServiceLocator)));
            }

            // A second registration throws until the current one is unregistered, even for the
            // same object.
            if(Current.Service != null)
            {
                throw new InvalidOperationException("There is already a focus service. Release the current one before setting another.");
            }

            Current.Service = service;
        }

        public static void UnregisterCurrentService(FocusService service)
        {
            if(Current == null)
            {
                throw new InvalidOperationException(string.Format("No instance of {0} has been creaated yet!", typeof(FocusServiceLocator)));
            }

            // Reference comparison: unregistering a different or null service throws and leaves
            // the current one in place.
            if(Current.Service != service)
            {
                throw new InvalidOperationException("Unregistering wrong focus service!");
            }

            Current.Service = null;
        }
    }

}
