namespace BELSATEC.Components
{
    using System;
    using BELSATEC.Core;
    using BELSATEC.ViewModels;

    /// <summary>Generic interface for converting properties.</summary>
    public interface ComputedPropertyContext
    {
        /// <summary>
        /// Gets or sets The converted value that may be assigned the computed property.
        /// No subscriptions to a converter are necessary. This instance is recreated
        /// anytime the target property changes.
        /// </summary>
        /// <value>The converted value.</value>
        object ConvertedValue { get; set; }

        /// <summary>
        /// Gets or sets the value of the ViewModel property. This may be used to
        /// force a converter to be triggered.
        /// </summary>
        /// <value>
        /// The target value of the view model.
        /// </value>
        object Value { get; set; }

        /// <summary>Gets the target view model.</summary>
        /// <value>The target view model.</value>
        ViewModel ViewModel { get; }
    }

    /// <summary>Implements custom logic to convert between a view model source and a UI target.</summary>
    public interface IComputedPropertyConverter
    {
        /// <summary>Initializes the converter to convert the given context.</summary>
        /// <param name="property">The property.</param>
        /// <returns>A unsubscription action.</returns>
        IDisposable Convert(ComputedPropertyContext property);

        /// <summary>Converts back value to the source value.</summary>
        /// <param name="property">The property.</param>
        void ConvertBack(ComputedPropertyContext property);
    }
}
