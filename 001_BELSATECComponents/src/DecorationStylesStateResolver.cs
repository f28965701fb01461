/*
 * Supplies a string State to XAML, computed by an IComputedPropertyConverter from a ViewModel. As
 * a markup extension, ProvideValue hands back the resolver itself, so bindings reach its
 * properties directly. The converter receives the resolver as its ComputedPropertyContext and
 * writes results through ConvertedValue, which sets State and raises StateChanged. Conversion
 * stays off until IsInitialized is first read. After that, each ViewModel change disposes the
 * previous converter result and runs Convert again when both Converter and ViewModel are set.
 */
using System;
using System.Windows;
using System.Xaml;
using BELSATEC.ViewModels;

namespace BELSATEC.Components
{
    public class DecorationStylesStateResolver : DependencyObject, IMarkupExtension<DecorationStylesStateResolver>, ComputedPropertyContext
    {
        public static readonly DependencyProperty ConverterProperty = DependencyProperty.Register(
            ConverterPropertyName,
            typeof(IComputedPropertyConverter),
            typeof(DecorationStylesStateResolver),
            null);

        public const string ConverterPropertyName = "Converter";

        public static readonly DependencyProperty ViewModelProperty = DependencyProperty.Register(
            ViewModelPropertyName,
            typeof(ViewModel),
            typeof(DecorationStylesStateResolver),
            new PropertyMetadata(OnViewModelPropertyChanged));

        public const string ViewModelPropertyName = "ViewModel";

        /// <summary>
        /// Handle returned by the last Convert call. It is disposed before each new call, so only
        /// the newest conversion stays active.
        /// </summary>
        private IDisposable _disposable;

        /// <summary>
        /// Set only by the first IsInitialized read and never reset. Until then PropertyChanged
        /// does nothing.
        /// </summary>
        private bool _isRequested;

        private string _state;

        public DecorationStylesStateResolver ProvideValue(IServiceProvider serviceProvider)
        {
            return this;
        }

        /// <summary>
        /// Shared step for the first IsInitialized read and for every ViewModel change. When
        /// Converter or ViewModel is null, an existing handle is still disposed but no new
        /// conversion starts.
        /// </summary>
        private void PropertyChanged()
        {
            if (this._isRequested)
            {
                if (this._disposable != null)
                    this._disposable.Dispose();

                if (this.Converter != null && this.ViewModel != null)
                    this._disposable = this.Converter.Convert(this);
            }
        }

        /// <summary>
        /// Reading this getter has a side effect: it marks the resolver as requested, which runs the
        /// converter for a ViewModel already set and enables later ViewModel changes to run it.
        /// </summary>
        public bool IsInitialized
        {
            get
            {
                if (!this._isRequested)
                {
                    this._isRequested = true;
                    PropertyChanged();
                }
                // The result depends only on ViewModel, not on whether a conversion actually ran.
                return this.ViewModel != null;
            }
        }

        public string State
        {
            get
            {
                return this._state;
            }
            // Raises StateChanged on every assignment, even when the new value equals the current
            // one.
            set
            {
                this._state = value;
                if (this.StateChanged != null)
                    this.StateChanged(this, new DecorationStylesStateResolverArgs(this._state));
            }
        }

        public event EventHandler<DecorationStylesStateResolverArgs> StateChanged;

        #region ComputedPropertyContext Members

        public object ConvertedValue
        {
            get
            {
                return this.State;
            }
            set
            {
                // A value that is neither a string nor null fails here with InvalidCastException.
                this.State = (string) value;
            }
        }

        /// <summary>
        /// Both accessors throw, so this context offers the converter no input value. Output can
        /// only be written through ConvertedValue.
        /// </summary>
        public object Value
        {
            get
            {
                throw new NotSupportedException();
            }
            set
            {
                throw new NotSupportedException();
            }
        }
        #endregion

        #region PROPERTIES
        public IComputedPropertyConverter Converter
        {
            get
            {
                return (IComputedPropertyConverter) this.GetValue(ConverterProperty);
            }
            set
            {
                this.SetValue(ConverterProperty, value);
            }
        }

        public ViewModel ViewModel
        {
            get
            {
                return (ViewModel) this.GetValue(ViewModelProperty);
            }
            set
            {
                this.SetValue(ViewModelProperty, value);
            }
        }
        #endregion
        #region PROPERTY_CHANGED
        /// <summary>
        /// ViewModel changes, once IsInitialized was read, trigger conversion; changing Converter alone does not
        /// resubscribe.
        /// </summary>
        private static void OnViewModelPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as DecorationStylesStateResolver).PropertyChanged();
        }
        #endregion
    }
}
