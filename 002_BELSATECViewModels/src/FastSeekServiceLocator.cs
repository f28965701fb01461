/*
 * Keeps a single process-wide instance that holds at most one fast-seek command at a time. The
 * constructor records the first instance in a static field and throws for any later one. The
 * static Register and Unregister methods work through Current, so an instance must be constructed
 * first. Register needs the slot to be empty, and Unregister needs the caller's own command before
 * it clears the slot. FastSeekCommand is a plain auto-property, so changes to it raise no property
 * notification.
 */
using System;
using System.Windows.Input;
using System.Reactive.Linq;
using BELSATEC.Core;

namespace BELSATEC.ViewModels
{
    public class FastSeekServiceLocator : ViewModel
    {
        static FastSeekServiceLocator _instance;

        public FastSeekServiceLocator()
        {
            // A second construction throws even after the first instance is gone, because nothing
            // resets _instance.
            if(_instance != null)
            {
                throw new InvalidOperationException(string.Format("Only one instance of {0} can exist!", this));
            }
            _instance = this;
        }

        public static FastSeekServiceLocator Current
        {
            get { return _instance; }
        }

        public ICommand FastSeekCommand
        {
            get;
            private set;
        }

        public static void RegisterCurrentCommand(ICommand command)
        {
            if(Current == null)
            {
                throw new InvalidOperationException(string.Format("No instance of {0} has been creaated yet!", typeof(FastSeekServiceLocator)));
            }

            // Registering twice without unregistering throws, even when the same command is passed
            // again.
            if(Current.FastSeekCommand != null)
            {
                throw new InvalidOperationException("There is already a fast-seek command. Release the current one before setting another.");
            }

            Current.FastSeekCommand = command;
        }

         public static void UnregisterCurrentCommand(ICommand command)
        {
            if(Current == null)
            {
                throw new InvalidOperationException(string.Format("No instance of {0} has been created yet!", typeof(FastSeekServiceLocator)));
            }

            // Compared by reference: only the command currently held can release the slot.
            if(Current.FastSeekCommand != command)
            {
               throw new InvalidOperationException("Unregistering wrong fast-seek command!");
            }

            Current.FastSeekCommand = null;
        }
    }

}
