/*
 * Provides a single application-wide content control, reached through Current, that holds the
 * application's settings in Data. It also defines an Id attached property that registers elements
 * with the server content loader. The constructor refuses a second instance until Detach clears
 * the static reference, and Current throws until an instance exists. Setting a non-empty Id on any
 * DependencyObject registers it under that id through ServerContentLoader.Current.
 */
using System;
using System.Json;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Browser;


namespace BELSATEC.Core
{
    public class Frame : ContentControl
    {
        #region Singleton management

        static Frame _instance = null;

        public Frame()
        {
            // The check and the assignment are not synchronized; creating frames from two threads
            // at once is not guarded against.
            if (_instance != null)
                throw new Exception("Only one BELSATEC.Core.Frame instance can be created per application.");
            _instance = this;
            DefaultStyleKey = typeof(Frame);
        }

        public static Frame Current
        {
            get
            {
                if (_instance == null)
                    throw new Exception("No BELSATEC.Core.Frame instance has been created.");
                return _instance;
            }
        }

        /// <summary>
        /// Clearing the static reference lets a later constructor call succeed and makes Current
        /// throw again.
        /// </summary>
        internal void Detach()
        {
            _instance = null;
        }

        public static bool IsInstanciated { get { return !(_instance == null); } }

        #endregion

        public static string GetDetailedTypeName(object o)
        {
            string id = string.Empty;
            string name = string.Empty;
            if (o == null)
            {
                return "null";
            }

            if (o is DependencyObject) 
            {
                id = GetId(o as DependencyObject);
            }

            if (o is FrameworkElement)
            {
                name = (o as FrameworkElement).Name;
            }

            // For a Button with id "ok" and Name "okButton" this gives
            // "System.Windows.Controls.Button(ok/okButton)". A missing id or name leaves its part
            // empty, as in "(/)".
            return string.Format("{0}({1}/{2})", o.GetType().FullName, id, name);
        }

        public AppData Data { get; set; }

        #region Id attached property

        public static readonly DependencyProperty IdProperty =
            DependencyProperty.RegisterAttached("Id",
                                                typeof(string),
                                                typeof(Frame),
                                                new PropertyMetadata(new PropertyChangedCallback(OnIdPropertyChanged)));

        private static void OnIdPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            string id = (string)e.NewValue;

            // Null and empty ids are ignored, so clearing or blanking the Id does not unregister
            // the object.
            if (!string.IsNullOrEmpty(id))
            {
                ServerContentLoader.Current.RegisterIdentifiedObject(id, d);
            }
        }

        public static string GetId(DependencyObject element)
        {
            return element.GetValue(IdProperty) as string;
        }

        public static void SetId(DependencyObject element, string value)
        {
            element.SetValue(IdProperty, value);
        }

        static void ClearId(DependencyObject element)
        {
            element.ClearValue(IdProperty);
        }

        #endregion
    }

    /// <summary>
    /// These are plain CLR properties on a DependencyObject, not dependency properties, so setting
    /// them raises no change notification and they cannot be bound to.
    /// </summary>
    public class AppData : DependencyObject
    {
        public bool IsAlive { get; set; }
        public bool HasEndedOnError { get; set; }
        public bool IsProcessing { get; set; }
        public bool IsDevelopment { get; set; }
        public string URL { get; set; }
        public string AUIURL { get; set; }
        public string LogFileURL { get; set; }
        public string RestartURL { get; set; }
        public string InterruptURL { get; set; }
        public string FileUploadURL { get; set; }
        public string DragDropXDID { get; set; }
        public string KAURL { get; set; }

        public int UATimeout { get; set; }
        public string LaunchURL { get; set; }
        public FrontCall FrontCall { get; set; }
    }
}
