/*
 * Base for triggers hung on a server action: a trigger attaches to a ServerAction<ViewModel> of
 * type B and reaches that action's view model as type M through ViewModelObject. ServerAction runs
 * its pre- and post-triggers in order and stops at the first Invoke that returns false.
 * ActionTrigger queues an order with its own ServerID and always lets the chain continue.
 */
using System;
using System.Windows.Controls.Primitives;
using BELSATEC.Core;
using BELSATEC.ViewModels;

namespace BELSATEC.ViewModels.ServerActions
{
    public abstract class Trigger<B, M> : ITrigger, IAttachable<B>, IAttachable where B : ServerAction<ViewModel> where M : ViewModel
    {
        #region ITrigger

        public abstract bool Invoke();

        #endregion

        #region IAttachable

        public M ViewModelObject
        {
            get
            {
                // Reads through two levels: the trigger's action, then the object that action is
                // attached to. If that object is not an M, this throws ArgumentException.
                M vm = AssociatedObject.AssociatedObject as M;
                if(vm == null)
                {
                    throw new ArgumentException(string.Format("Cannot attach an object of type '{0}' to an object of type {1}!", typeof(Trigger<B, M>), typeof(M)), "AssociatedObject.AssociatedObject");
                }
                return vm;
            }
        }

        public void Attach(object associatedObject)
        {
            // The untyped Attach throws ArgumentException when the argument is null or not a B,
            // and otherwise forwards to the typed virtual overload.
            B o = associatedObject as B;
            if (o == null)
            {
                throw new ArgumentException(string.Format("Cannot attach an object of type '{0}' to an object of type {1}!", typeof(Trigger<B, M>), typeof(B)), "associatedObject");
            }
            Attach(o);
        }
        public void Detach()
        {
            // Detach passes the currently attached action, so overrides of the typed Detach see
            // what is being released.
            Detach(this.AssociatedObject);
        }

        public B AssociatedObject
        {
            get;
            internal set;
        }

        public virtual void Attach(B associatedObject)
        {
            AssociatedObject = associatedObject;
        }

        public virtual void Detach(B associatedObject)
        {
            // Clears the reference whatever argument is passed.
            AssociatedObject = default(B);
        }

        #endregion
    }

    public class ActionTrigger : Trigger<ServerAction<ViewModel>, ViewModel>
    {
        #region ITrigger

        public override bool Invoke()
        {
            // Sent with deferred set to false, so it is posted immediately and without a value or
            // undo callback; true lets any later triggers run.
            ServerActionQueue.Current.SendAction(ServerActionOrder.Build(ServerID), false);
            return true;
        }

        #endregion

        #region ServerID property

        ///<summary>ID para la acción en el servidor.</summary>
        public string ServerID { get; set; }

        #endregion
    }
}
