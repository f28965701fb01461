/*
 * Exposes a fast-seek value provider and a command that pushes typed text into it, and registers
 * both the command and this model with static locators from construction until Detach.
 */
using System.Windows.Input;
using BELSATEC.Core;
using BELSATEC.ViewModels.ServerActions;
using nRoute.Components;

namespace BELSATEC.ViewModels
{
    public class UserInterface : DecoratedModel
    {
        public UserInterface()
        {
            // Must run before registration, or a null command would be registered.
            SetUpFastSeekCommand();
            FastSeekServiceLocator.RegisterCurrentCommand(FastSeekCommand);
            StaredDecoratedModelLocator.RegisterCurrentModel(this);
        }

        private readonly ValueProvider _backingFastSeekProvider = new ValueProvider();
        public ValueProvider FastSeekProvider
        {
            get
            {
                return _backingFastSeekProvider;
            }
        }
        
        /// <summary>
        /// Unregisters in the reverse of the constructor's order, then runs the base cleanup.
        /// </summary>
        public override void Detach()
        {
            StaredDecoratedModelLocator.UnregisterCurrentModel(this);
            FastSeekServiceLocator.UnregisterCurrentCommand(FastSeekCommand);
            base.Detach();
        }

        ICommand FastSeekCommand { get; set; }

	    void SetUpFastSeekCommand()
	    {
		    // Each text composition hands its Text, with a null second argument, to the provider's
		    // Value.
		    FastSeekCommand = new ActionCommand<TextCompositionEventArgs>((args) => FastSeekProvider.Value(args.Text, null));
	    }
	}
}
