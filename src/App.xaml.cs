using System.Drawing;
using System.ServiceModel;
using System.Windows;

using pellenix.publisher.core.importerproperties;

namespace ImporterProperties
{
    /// <summary>
    /// Interaction logic for App.xaml: starts the Importer Settings window.
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// Gets or sets the host that closing the window aborts; <c>null</c> when none runs.
        /// </summary>
        /// <value>The host.</value>
        public static ServiceHost Host { get; set; }

        /// <summary>
        /// Reads the arguments <c>[requiredImporterId] [appContext] [x y width height]</c> and shows the
        /// window, or shuts down when its data is not ready.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.StartupEventArgs"/> instance containing the event data.</param>
        private void ApplicationStartup(object sender, StartupEventArgs e)
        {
            string[] args = e.Args;
            int requiredImporterId = args.Length > 0 ? int.Parse(args[0]) : -1;
            string appContext = args.Length > 1 ? args[1] : string.Empty;
            Rectangle position = args.Length > 5
                ? new Rectangle(int.Parse(args[2]), int.Parse(args[3]), int.Parse(args[4]), int.Parse(args[5]))
                : Rectangle.Empty;

            ImporterSetting window = new ImporterSetting(requiredImporterId, appContext, position);
            if (!window.IsDataReady)
            {
                Shutdown();
                return;
            }

            window.Show();
        }
    }
}
