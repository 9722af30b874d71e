// Stand-in for the maker's shared library pellenix.system, which this project does not have:
// only the member that the Importer Settings window calls.
using System;
using System.IO;
using System.Reflection;

namespace pellenix.system
{
    /// <summary>
    /// Information about the running application.
    /// </summary>
    public static class ApplicationInfo
    {
        /// <summary>
        /// Gets the all-users data folder of an application: the common application data folder,
        /// then the assembly's company, then the application name.
        /// </summary>
        /// <param name="assembly">The assembly whose company names the folder.</param>
        /// <param name="applicationName">The name of the application.</param>
        /// <returns>The path of the folder.</returns>
        public static string GetApplicationDataFolder(Assembly assembly, string applicationName)
        {
            AssemblyCompanyAttribute company =
                (AssemblyCompanyAttribute)Attribute.GetCustomAttribute(assembly, typeof(AssemblyCompanyAttribute));

            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                company == null ? string.Empty : company.Company, applicationName);
        }
    }
}
