/*
 * Loads selected assemblies from the folder in HPSACommon.ParentPath and hands them to the runtime
 * when it cannot resolve an assembly by name. Initialize matches each file in that folder against
 * the given file names, loads the matches with Assembly.LoadFrom, keys them by simple name, and
 * registers an AssemblyResolve handler that looks requested names up in that dictionary.
 */
using IXVEVO.SupportFramework.Common.Utilities;
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace IXVEVO.SupportFramework.Common.Utilities
{
    public static class CommonAssemblyLoader
    {
        /// <summary>
        /// Method used to reziolve assembly inside DorroNo.exe and include them in the path
        /// </summary>
        public static void Initialize(IList<string> assemblyList)
        {
            // A null list does nothing. An empty list still scans the folder and registers a
            // handler that never finds anything. Every call adds another handler with its own
            // dictionary.
            if (null != assemblyList && assemblyList.Count >= 0)
            {
                var hpsfAssemblies = new Dictionary<string, Assembly>();
                var hpsfAssemblyFiles = new List<string>();
                // The file name comparison is exact and case-sensitive, so 'Tools.dll' in the list
                // does not match 'tools.dll' on disk.
                foreach (var filepath in System.IO.Directory.GetFiles(HPSACommon.ParentPath))
                {
                    foreach (var assembly in assemblyList)
                    {
                        if (Path.GetFileName(filepath) == assembly)
                        {
                            hpsfAssemblyFiles.Add(filepath);
                            break;
                        }
                    }
                }
                foreach (string hpsfAssemblyFile in hpsfAssemblyFiles)
                {
                    Assembly assembly = Assembly.LoadFrom(hpsfAssemblyFile);
                    hpsfAssemblies.Add(assembly.FullName.Substring(0, assembly.FullName.IndexOf(",")), assembly);
                }

                AppDomain.CurrentDomain.AssemblyResolve += (object sender, ResolveEventArgs resolveEventArgs) =>
                {
                    var assemblyName = new AssemblyName(resolveEventArgs.Name);

                    Assembly value;
                    hpsfAssemblies.TryGetValue(assemblyName.Name, out value);
                    return value;
                };
            }
        }
    }
}
