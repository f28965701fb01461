// Stand-in for Silverlight's Application (events, root visual, resources, component loading), Window, ClosingEventArgs and StreamResourceInfo.
using System;
using System.ComponentModel;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Windows.Markup;
using System.Windows.Resources;

namespace System.Windows
{
    public enum InstallState
    {
        NotInstalled = 0,
        Installing = 1,
        Installed = 2,
        InstallFailed = 3
    }

    public delegate void StartupEventHandler(object sender, StartupEventArgs e);

    public sealed class StartupEventArgs : EventArgs
    {
        internal StartupEventArgs()
        {
        }
    }

    public class ApplicationUnhandledExceptionEventArgs : EventArgs
    {
        public ApplicationUnhandledExceptionEventArgs(Exception ex, bool handled)
        {
            ExceptionObject = ex;
            Handled = handled;
        }

        public Exception ExceptionObject { get; set; }

        public bool Handled { get; set; }
    }

    public class Application
    {
        static Application _current;

        UIElement _rootVisual;
        Window _mainWindow;

        public Application()
        {
            _current = this;
            Resources = new ResourceDictionary();
            InstallState = RunningOutOfBrowser ? InstallState.Installed : InstallState.NotInstalled;
        }

        // Set by the host before the application is made.
        internal static bool RunningOutOfBrowser { get; set; }

        public static Application Current
        {
            get { return _current; }
        }

        /// <summary>
        /// The page shown; setting it puts the tree in the live tree (templates, Loaded).
        /// </summary>
        public UIElement RootVisual
        {
            get { return _rootVisual; }
            // The root can be replaced here, the old tree leaving the live tree, whereas
            // Silverlight lets RootVisual be set only once.
            set
            {
                if (_rootVisual != value)
                {
                    UIElement old = _rootVisual;
                    _rootVisual = value;

                    if (old != null)
                    {
                        old.SetLive(false);
                    }

                    if (value != null)
                    {
                        value.SetLive(true);
                    }
                }
            }
        }

        public ResourceDictionary Resources { get; set; }

        public bool IsRunningOutOfBrowser
        {
            get { return RunningOutOfBrowser; }
        }

        public InstallState InstallState { get; private set; }

        public Window MainWindow
        {
            get { return _mainWindow ?? (_mainWindow = new Window()); }
        }

        public event StartupEventHandler Startup;

        public event EventHandler Exit;

        public event EventHandler<ApplicationUnhandledExceptionEventArgs> UnhandledException;

        public event EventHandler InstallStateChanged;

        internal void RaiseStartup()
        {
            if (Startup != null)
            {
                Startup(this, new StartupEventArgs());
            }
        }

        internal void RaiseExit()
        {
            if (Exit != null)
            {
                Exit(this, EventArgs.Empty);
            }
        }

        internal void SetInstallState(InstallState state)
        {
            InstallState = state;

            if (InstallStateChanged != null)
            {
                InstallStateChanged(this, EventArgs.Empty);
            }
        }

        // Gives an exception that escaped UI work to UnhandledException; true when handled.
        internal static bool ReportUnhandledException(Exception e)
        {
            Application application = _current;

            if (application == null || application.UnhandledException == null)
            {
                return false;
            }

            ApplicationUnhandledExceptionEventArgs args = new ApplicationUnhandledExceptionEventArgs(e, false);
            application.UnhandledException(application, args);

            return args.Handled;
        }

        /// <summary>
        /// "/Assembly;component/path/file" gives the embedded resource "Assembly.path.file" of that
        /// assembly; a relative "X.dll" gives the file beside the program. Null when missing.
        /// </summary>
        public static StreamResourceInfo GetResourceStream(Uri uriResource)
        {
            string uri = uriResource.OriginalString;
            int component = uri.IndexOf(";component/", StringComparison.OrdinalIgnoreCase);

            if (component < 0)
            {
                string file = Path.Combine(AppContext.BaseDirectory, uri.TrimStart('/'));

                return File.Exists(file) ? new StreamResourceInfo(new MemoryStream(File.ReadAllBytes(file)), null) : null;
            }

            string assemblyName = uri.Substring(0, component).TrimStart('/');
            string name = assemblyName + "." + uri.Substring(component + ";component/".Length).Replace('/', '.');
            Assembly assembly = AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => a.GetName().Name == assemblyName) ?? Assembly.Load(new AssemblyName(assemblyName));
            // Matched ignoring case among the assembly's manifest resources, not read from its
            // compiled .g.resources as in Silverlight.
            string found = assembly.GetManifestResourceNames().FirstOrDefault(n => string.Equals(n, name, StringComparison.OrdinalIgnoreCase));
            Stream stream = found != null ? assembly.GetManifestResourceStream(found) : null;

            return stream != null ? new StreamResourceInfo(stream, null) : null;
        }

        /// <summary>
        /// A part of a package: the zip entry when the stream is a zip, else the stream itself.
        /// </summary>
        public static StreamResourceInfo GetResourceStream(StreamResourceInfo zipPackageStreamResourceInfo, Uri uriResource)
        {
            Stream stream = zipPackageStreamResourceInfo.Stream;

            if (stream.CanSeek && stream.Length > 2 && stream.ReadByte() == 'P' && stream.ReadByte() == 'K')
            {
                stream.Position = 0;

                using (ZipArchive zip = new ZipArchive(stream, ZipArchiveMode.Read, true))
                {
                    ZipArchiveEntry entry = zip.GetEntry(uriResource.OriginalString.TrimStart('/'));

                    if (entry == null)
                    {
                        return null;
                    }

                    MemoryStream part = new MemoryStream();

                    using (Stream source = entry.Open())
                    {
                        source.CopyTo(part);
                    }

                    part.Position = 0;

                    return new StreamResourceInfo(part, null);
                }
            }

            if (stream.CanSeek)
            {
                stream.Position = 0;
            }

            return new StreamResourceInfo(stream, null);
        }

        /// <summary>
        /// Applies the markup of a resource (its x:Class root) to an existing object.
        /// </summary>
        public static void LoadComponent(object component, Uri resourceLocator)
        {
            StreamResourceInfo resource = GetResourceStream(resourceLocator);

            if (resource == null)
            {
                throw new ArgumentException(string.Format("The resource '{0}' was not found.", resourceLocator), "resourceLocator");
            }

            using (StreamReader reader = new StreamReader(resource.Stream))
            {
                XamlReader.LoadInto(component, reader.ReadToEnd());
            }
        }
    }

    /// <summary>
    /// The out-of-browser window; Close asks Closing first.
    /// </summary>
    public sealed class Window : DependencyObject
    {
        // Set by the host: what closing the window does.
        internal static Action HostClose;

        public event EventHandler<ClosingEventArgs> Closing;

        public void Close()
        {
            if (RaiseClosing() && HostClose != null)
            {
                HostClose();
            }
        }

        // True when nobody cancelled.
        internal bool RaiseClosing()
        {
            ClosingEventArgs e = new ClosingEventArgs(true);

            if (Closing != null)
            {
                Closing(this, e);
            }

            return !e.Cancel;
        }
    }
}

namespace System.Windows.Resources
{
    public class StreamResourceInfo
    {
        public StreamResourceInfo(Stream stream, string contentType)
        {
            Stream = stream;
            ContentType = contentType;
        }

        public Stream Stream { get; private set; }

        public string ContentType { get; private set; }
    }
}

namespace System.ComponentModel
{
    public class ClosingEventArgs : CancelEventArgs
    {
        public ClosingEventArgs(bool isCancelable)
        {
            IsCancelable = isCancelable;
        }

        public bool IsCancelable { get; private set; }
    }
}
