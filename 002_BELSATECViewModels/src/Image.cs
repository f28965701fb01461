/*
 * Holds the settings for an image element and derives its read-only Source string from Uri and
 * IsEmbedded. Properties are filled in during an ISupportInitialize pass. EndInit then computes
 * Source once and subscribes to later changes of IsEmbedded or Uri, recomputing Source each time
 * until the Unloaded sequence signals. A non-embedded relative path is made absolute through the
 * static ConvertToAbsoluteUri, which asks Server.Current for the host-based form.
 */
using System;
using System.ComponentModel;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Media;
using BELSATEC.Core;
using nRoute.Components;

namespace BELSATEC.ViewModels
{
    [TypeConverter(typeof(ImageTypeConverter))]
    public class Image : ViewModel, ISupportInitialize
    {
        #region Property names

        /// <summary>
        /// SetUpSource listens for the IsEmbedded and Uri names, so they must match the strings
        /// their setters pass.
        /// </summary>
        public const string HasBorderPropertyName = "HasBorder";
        public const string StretchPropertyName = "Stretch";
        public const string WidthPropertyName = "Width";
        public const string HeightPropertyName = "Height";
        public const string UriPropertyName = "Uri";
        public const string IsEmbeddedPropertyName = "IsEmbedded";
        public const string SourcePropertyName = "Source"; 

        #endregion

        #region Backing fields

        private bool _backingHasBorder;
        /// <summary>
        /// Field initializers, not the DefaultValue attributes, give the starting values. Keep each
        /// pair equal: Stretch at None, and Width and Height at NaN.
        /// </summary>
        private string _backingStretch = "None";
        private double _backingWidth = double.NaN;
        private double _backingHeight = double.NaN;
        private string _backingUri;
        private bool _backingIsEmbedded;
        private string _backingSource;

        #endregion
        
        #region ISupportInitialize

        public void BeginInit() { }

        /// <summary>
        /// Runs SetUpSource only after every property set during initialization is in place, so the
        /// first Source value sees the final Uri and IsEmbedded rather than a partial state.
        /// </summary>
        public void EndInit()
        {
            SetUpSource();
        }

        #endregion

        #region Properties

        public bool HasBorder
        {
            get { return _backingHasBorder; }
            set
            {
                CheckForPropertyChange(HasBorderPropertyName,
                    ref _backingHasBorder, value);
            }
        }

        [DefaultValue("None")]
        public string Stretch
        {
            get { return _backingStretch; }
            set
            {
                CheckForPropertyChange(StretchPropertyName,
                    ref _backingStretch, value);
            }
        }

        [DefaultValue(Double.NaN)]
        public double Width
        {
            get { return _backingWidth; }
            set
            {
                CheckForPropertyChange(WidthPropertyName,
                    ref _backingWidth, value);
            }
        }

        [DefaultValue(Double.NaN)]
        public double Height
        {
            get { return _backingHeight; }
            set
            {
                CheckForPropertyChange(HeightPropertyName,
                    ref _backingHeight, value);
            }
        }

        public string Uri
        {
            get { return _backingUri; }
            set
            {
                CheckForPropertyChange(UriPropertyName,
                    ref _backingUri, value);
            }
        }

        public bool IsEmbedded
        {
            get { return _backingIsEmbedded; }
            set
            {
                CheckForPropertyChange(IsEmbeddedPropertyName,
                                       ref _backingIsEmbedded, value);
            }
        }

        public string Source
        {
            get { return _backingSource; }
            // Only SetUpSource writes Source, so callers change it through Uri and IsEmbedded.
            private set
            {
                CheckForPropertyChange(SourcePropertyName,
                    ref _backingSource, value);
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// The rule is: embedded gives Uri unchanged, even null or empty; otherwise a null or empty
        /// Uri gives null, and any other Uri goes through ConvertToAbsoluteUri. For example,
        /// IsEmbedded false with Uri images/logo.png yields the host-resolved absolute form. The
        /// same expression is reapplied on every later change until the base class's Unloaded
        /// sequence produces a value.
        /// </summary>
        private void SetUpSource()
        {
            // Initial setup
            Source = IsEmbedded 
                ? Uri 
                : (!string.IsNullOrEmpty(Uri) 
                    ? ConvertToAbsoluteUri(Uri) 
                    : null);

            // Subscribe to changes that occur after the initialize step
            NotifyPropertyChangedObservable.FromNotifyPropertyChanged(this, IsEmbeddedPropertyName, UriPropertyName)
                                           .TakeUntil(Unloaded)
                                           .Subscribe(_ => Source = IsEmbedded
                                                                        ? Uri
                                                                        : (!string.IsNullOrEmpty(Uri)
                                                                               ? ConvertToAbsoluteUri(Uri)
                                                                               : null));

        }

        /// <summary>
        /// Parses with UriKind.RelativeOrAbsolute, so both forms are accepted. An absolute string
        /// comes back exactly as passed in, while a relative one is replaced by the AbsoluteUri of
        /// what Server.Current.AbsoluteURIToHost returns. A null argument makes the Uri constructor
        /// throw ArgumentNullException.
        /// </summary>
        public static string ConvertToAbsoluteUri(string uri)
        {
            var parsedUri = new Uri(uri, UriKind.RelativeOrAbsolute);

            if (!parsedUri.IsAbsoluteUri)
            {
                var newUri = Server.Current.AbsoluteURIToHost(uri);
                // A null lookup result is turned into an ArgumentException that quotes the input
                // string.
                if (newUri == null)
                    throw new ArgumentException(string.Format("'{0}' is invalid!", uri));

                uri = newUri.AbsoluteUri;
            }

            return uri;
        } 

        #endregion

    }
}
