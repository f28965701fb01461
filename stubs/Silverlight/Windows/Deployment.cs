// Stand-in for Silverlight's Deployment (the AppManifest.xaml parts), AssemblyPart and ExternalPart.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Reflection.Metadata;
using System.Reflection.PortableExecutable;
using System.Runtime.Loader;
using System.Xml.Linq;

namespace System.Windows
{
    /// <summary>
    /// The parts listed in AppManifest.xaml beside the program (none when the file is missing).
    /// </summary>
    public sealed class Deployment : DependencyObject
    {
        static Deployment _current;

        Deployment()
        {
            Parts = new List<AssemblyPart>();
            ExternalParts = new List<ExternalPart>();
        }

        public static Deployment Current
        {
            // The parts are read once, from AppManifest.xaml in the program's base directory;
            // Silverlight takes Deployment.Current from the manifest inside the application
            // package.
            get { return _current ?? (_current = Read(Path.Combine(AppContext.BaseDirectory, "AppManifest.xaml"))); }
        }

        public List<AssemblyPart> Parts { get; private set; }

        public List<ExternalPart> ExternalParts { get; private set; }

        static Deployment Read(string file)
        {
            Deployment deployment = new Deployment();

            if (File.Exists(file))
            {
                XElement root = XDocument.Load(file).Root;

                foreach (XElement part in Section(root, "Deployment.Parts"))
                {
                    deployment.Parts.Add(new AssemblyPart { Source = (string)part.Attribute("Source") });
                }

                foreach (XElement part in Section(root, "Deployment.ExternalParts"))
                {
                    deployment.ExternalParts.Add(new ExternalPart { Source = new Uri((string)part.Attribute("Source"), UriKind.RelativeOrAbsolute) });
                }
            }

            return deployment;
        }

        static IEnumerable<XElement> Section(XElement root, string name)
        {
            return root.Elements().Where(e => e.Name.LocalName == name).Elements().Where(e => e.Attribute("Source") != null);
        }
    }

    public class AssemblyPart : DependencyObject
    {
        public string Source { get; set; }

        /// <summary>
        /// The assembly named in the stream's metadata: the loaded one, else one the runtime
        /// finds by name, else the stream's own bytes.
        /// </summary>
        public Assembly Load(Stream assemblyStream)
        {
            MemoryStream bytes = new MemoryStream();
            assemblyStream.CopyTo(bytes);
            bytes.Position = 0;
            AssemblyName name;

            using (PEReader reader = new PEReader(bytes, PEStreamOptions.LeaveOpen))
            {
                name = reader.GetMetadataReader().GetAssemblyDefinition().GetAssemblyName();
            }

            // An assembly already loaded under the same simple name is returned without using the
            // stream's bytes, unlike Silverlight's AssemblyPart.Load, which loads the assembly
            // from the stream.
            Assembly loaded = AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => a.GetName().Name == name.Name);

            if (loaded != null)
            {
                return loaded;
            }

            try
            {
                return Assembly.Load(name);
            }
            catch (IOException)
            {
                bytes.Position = 0;
                return AssemblyLoadContext.Default.LoadFromStream(bytes);
            }
        }
    }

    public class ExternalPart : DependencyObject
    {
        public Uri Source { get; set; }
    }
}
