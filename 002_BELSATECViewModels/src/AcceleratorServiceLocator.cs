/*
 * A single application-wide locator that keeps registered AcceleratorService instances as a stack.
 * It exposes the most recently registered one as Service, with property-change notification.
 * Constructing a second locator throws, and registering or unregistering before one exists throws
 * InvalidOperationException.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace BELSATEC.ViewModels
{
    public class AcceleratorServiceLocator : ViewModel
    {
        public const string ServicePropertyName = "Service";

        private static AcceleratorServiceLocator _instance;

        public AcceleratorServiceLocator()
        {
            if (_instance != null)
                throw new InvalidOperationException(String.Format("Only one instance of {0} can exist!", this));
            _instance = this;
        }

        public static AcceleratorServiceLocator Instance
        {
            get
            {
                return _instance;
            }
        }

        private AcceleratorService _backingService;
        public AcceleratorService Service
        {
            get
            {
                return _backingService;
            }
            private set
            {
                CheckForPropertyChange(ServicePropertyName, ref _backingService, value);
            }
        }

        private List<AcceleratorService> _services = new List<AcceleratorService>();
        public static void RegisterService(AcceleratorService service)
        {
            if (Instance == null)
                throw new InvalidOperationException(String.Format("No instance of {0} has been created yet!", typeof(AcceleratorServiceLocator)));
            // The newest service goes to the front and becomes current; the same service
            // registered twice appears twice.
            Instance._services.Insert(0, service);
            Instance.Service = service;
        }

        public static void UnregisterService(AcceleratorService service)
        {
            if (Instance == null)
                throw new InvalidOperationException(String.Format("No instance of {0} has been creaated yet!", typeof(AcceleratorServiceLocator)));
            // Remove drops only the first occurrence. The current service becomes the front entry,
            // or null when none remain.
            Instance._services.Remove(service);
            Instance.Service = Instance._services.FirstOrDefault();
        }
    }
}
