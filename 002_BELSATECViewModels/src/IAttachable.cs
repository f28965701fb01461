using System;

namespace BELSATEC.ViewModels {

	/// <summary>
	/// Defines singly attachable behavior for a widget.
	/// </summary>
	/// <remarks>
	/// Attaching yields a provided AssociatedObject.  Detaching
	/// releases the AssociatedObject.  An attached widget
	/// may be re-attached to a different AssociatedObject after
	/// being detached from the current AssociatedObject.
	/// </remarks>
	public interface IAttachable 
	{
		/// <summary>
		/// Associates an 'AssociatedObject' with its current instance.
		/// </summary>
		/// <param name="associatedObject">Arbitrary object to associate with its current instance.</param>
		void Attach (object associatedObject);

		/// <summary>
		/// Removes all associations with the instances's AssociatedObject property.
		/// </summary>
		void Detach ();
	}

	/// <summary>
	/// Defines a strongly typed AssociatedObject.
	/// </summary>
	/// <typeparam name="T">Type of the AssociatedObject.</typeparam>
	public interface IAttachable<T> : IAttachable
	{
		/// <summary>
		/// Object associated with current instance.
		/// </summary>
		T AssociatedObject { get; }

		/// <summary>
		/// Associates an object instance with current instnace.
		/// </summary>
		/// <param name="associatedObject">Strionly typed associated object instance.</param>
		void Attach (T associatedObject);

		/// <summary>
		/// Removes associations with the instance's AssociatedObject property.
		/// </summary>
		/// <param name="associatedObject">AssociatedObject whose association with the instance is to be removed.</param>
		void Detach (T associatedObject);
	}
}
