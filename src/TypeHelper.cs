using System.Collections.Generic;

namespace pellenix.publisher.core.importerproperties
{
    /// <summary>
    /// Hands importer options to the window's option list.
    /// </summary>
    public static class TypeHelper
    {
        /// <summary>
        /// Gets the options as <see cref="IDependencyPropertyInfo" />, in their order, in a new list at each call,
        /// so that setting it as DataContext rebinds the editors.
        /// </summary>
        /// <param name="importerOptions">The importer options.</param>
        /// <returns>A new list of the options.</returns>
        public static List<IDependencyPropertyInfo> GetDependencyData(List<ImporterOption> importerOptions)
        {
            return new List<IDependencyPropertyInfo>(importerOptions);
        }
    }
}
