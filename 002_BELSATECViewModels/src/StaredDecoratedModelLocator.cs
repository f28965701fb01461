/*
 * Keeps a single process-wide instance that publishes one registered DecoratedModel at a time
 * through its Model property. The constructor records the first instance and refuses a second. The
 * static Register and Unregister methods then set and clear Model on that instance, so an instance
 * must exist before either is called.
 */
using System;

namespace BELSATEC.ViewModels
{
    public class StaredDecoratedModelLocator : ViewModel
    {
        #region Property names

        public const string ModelPropertyName = "Model";

        #endregion

        #region Locator internals

        private static StaredDecoratedModelLocator _instance;
        private DecoratedModel _backingModel;

        #endregion

        #region Setup / Teardown

        public StaredDecoratedModelLocator()
        {
            if (_instance != null)
                throw new InvalidOperationException(string.Format("Only one instance of {0} can exist!", this));

            _instance = this;
        }

        #endregion

        #region Properties

        private static StaredDecoratedModelLocator Current
        {
            get { return _instance; }
        }

        public DecoratedModel Model
        {
            get { return _backingModel; }
            private set
            {
                CheckForPropertyChange(ModelPropertyName,
                    ref _backingModel, value);
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Accepts a model only while none is set. For example, after RegisterCurrentModel(a), a
        /// call to RegisterCurrentModel(b) throws until UnregisterCurrentModel(a) runs. Registering
        /// null leaves Model null.
        /// </summary>
        public static void RegisterCurrentModel(DecoratedModel model)
        {
            if (Current == null)
                throw new InvalidOperationException(string.Format("No instance of {0} has been created yet!", typeof(StaredDecoratedModelLocator)));
            if (Current.Model != null)
                throw new InvalidOperationException("There is already a stared decoration model service. Release the current one before setting another.");

            Current.Model = model;
        }

        public static void UnregisterCurrentModel(DecoratedModel model)
        {
            if (Current == null)
                throw new InvalidOperationException(string.Format("No instance of {0} has been creaated yet!", typeof(StaredDecoratedModelLocator)));
            // Compares references, so passing any reference other than the registered one throws.
            // Passing null while nothing is registered succeeds and changes nothing.
            if (Current.Model != model)
                throw new InvalidOperationException("Unregistering wrong stared decoration model service!");

            Current.Model = null;
        }
        
        #endregion
    }
}
