using System;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.ComponentModel.Composition.Primitives;
using System.Linq;
using SyreVik;

namespace Host
{
    /// <summary>
    /// Does the LC-MS host's part for the plug-in: composes the plug-in's MEF exports and calls
    /// them. Mono cannot load the plug-in's classes that hold WPF types, so only the parts called
    /// here are composed.
    /// </summary>
    public static class Program
    {
        private static readonly Type[] PluginParts =
        {
            typeof(ExecutingAssemblyInfo),
            typeof(SystemEnvironment),
            typeof(FeatureSwitches),
            typeof(MseToolRunnerFactory)
        };

        public static int Main(string[] args)
        {
            switch (args.FirstOrDefault())
            {
                case "list":
                    return List();
                default:
                    Console.Error.WriteLine("usage: Host.exe list");
                    return 2;
            }
        }

        /// <summary>
        /// Prints each export of the plug-in with its contract, its name and identifier metadata,
        /// and the type the container composed for it.
        /// </summary>
        private static int List()
        {
            var catalog = new TypeCatalog(PluginParts);
            using (var container = new CompositionContainer(catalog, CompositionOptions.DisableSilentRejection))
            {
                foreach (var export in catalog.Parts.SelectMany(part => part.ExportDefinitions))
                {
                    var import = new ContractBasedImportDefinition(export.ContractName, null, null,
                        ImportCardinality.ExactlyOne, false, false, CreationPolicy.Any);
                    var value = container.GetExports(import).Single().Value;
                    var metadata = string.Join(" ", export.Metadata
                        .Where(item => item.Key != CompositionConstants.ExportTypeIdentityMetadataName)
                        .Select(item => string.Format("{0}={1}", item.Key, item.Value)));
                    Console.WriteLine("{0}\t{1}\t{2}", export.ContractName, value.GetType().FullName, metadata);
                }
            }
            return 0;
        }
    }
}
