using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Xml.Linq;

using pellenix.system;
using System.Drawing;

namespace pellenix.publisher.core.importerproperties
{
    /// <summary>
    /// Interaction logic for ImporterSetting.xaml
    /// </summary>
    public partial class ImporterSetting : Window
    {
        /// <summary>
        /// The licence lookup, the importer file names and the options file name are all built from
        /// this name, so changing it changes which files are read and written.
        /// </summary>
        private const string m_applicationName = "PubCore";

        readonly string m_savePath;

        readonly XNamespace m_nsImporters = "http://www.pellenix.com/namespaces/importers";
        private string m_appContext = string.Empty;

        private Dictionary<int, ImporterInfo> m_importers = new Dictionary<int, ImporterInfo>();
        private Dictionary<int, ImporterInfo> m_licensedImporters = new Dictionary<int, ImporterInfo>();
        private int m_requiredImporterId = -1;

        private bool m_isDataParsed = false;
        private long m_checkSum = 0;
        private bool m_selectImporter = false;

        /// <summary>
        /// Initializes a new instance of the <see cref="ImporterSetting" /> class.
        /// </summary>
        /// <param name="requiredImporterId">The required importer id.</param>
        /// <param name="appContext">The app context.</param>
        public ImporterSetting(int requiredImporterId, string appContext, Rectangle position)
        {
            this.InitializeComponent();

            textBoxDescription.Text = string.Empty;
            labelBuild.Content = string.Empty;
            labelSaveResult.Content = string.Empty;
            warningDescription.Text = string.Empty;

            m_appContext = appContext;
            m_requiredImporterId = requiredImporterId;

            // A System.Drawing.Rectangle is empty only when X, Y, Width and Height are all zero.
            // In that case the size and position set in XAML are kept.
            if (!position.IsEmpty)
            {
                this.Left = position.X;
                this.Top = position.Y;
                this.Width = position.Width;
                this.Height = position.Height;
            }

            if (!string.IsNullOrEmpty(m_appContext))
            {
                this.Title = string.Format("Importer Settings for {0}", m_appContext);
            }

            string currDir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);

            string sharedDataFolderPath = ApplicationInfo.GetApplicationDataFolder(Assembly.GetExecutingAssembly(), m_applicationName);

            string defaultLicensePath = Path.Combine(currDir, string.Format("{0}.al", m_applicationName));

            // A licence specific to the context is preferred over the shared one. For example, the
            // context "Web" looks for "PubCoreWeb.al" before "PubCore.al". An empty context
            // resolves to the shared file.
            string contextLicensePath = Path.Combine(currDir, m_applicationName + m_appContext + ".al");

            if (File.Exists(contextLicensePath))
                defaultLicensePath = contextLicensePath;

            if(!File.Exists(defaultLicensePath))
            {
                MessageBox.Show(string.Format("Unable to retrieve license file: [{1}]{0}Application will be closed.",
                    Environment.NewLine, defaultLicensePath),
                    "Importer Properties", MessageBoxButton.OK, MessageBoxImage.Error);

                // Each early return leaves the importer list empty, m_savePath unset and
                // IsDataReady false. The constructor itself does not close the window.
                return;
            }

            XDocument xDoc = null;
            try
            {
                xDoc = XDocument.Load(defaultLicensePath);
            }
            catch (Exception)
            {
                MessageBox.Show(string.Format("License file could not be loaded: [{1}]{0}Application will be closed.",
                    Environment.NewLine, defaultLicensePath),
                    "Importer Properties", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            // The licence is read before the importer file because ParseImporterXml keeps only the
            // IDs found here.
            m_licensedImporters = GetLicensedImporters(xDoc);

            if (m_licensedImporters.Values.Count == 0)
            {
                MessageBox.Show(string.Format("License does not support importers: [{1}]{0}Application will be closed.",
                    Environment.NewLine, defaultLicensePath),
                    "Importer Properties", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            // Each context gets its own options file in the shared data folder. For example, "Web"
            // gives "PubCoreWeb.options", and an empty context gives "PubCore.options".
            m_savePath = Path.Combine(sharedDataFolderPath, string.Format("{0}{1}.options", m_applicationName, m_appContext));

            try
            {
                string importersFilePath = Path.Combine(currDir, m_applicationName + ".importers");
                if (File.Exists(importersFilePath))
                {
                    XDocument xmlDoc = XDocument.Load(importersFilePath);
                    // A missing root element makes the parse return false, and the window then
                    // shows "No importers detected".
                    m_isDataParsed = ParseImporterXml(xmlDoc);
                }
                else
                {
                    MessageBox.Show(string.Format("Unable to retrieve importer properties XML: [{1}]{0}Application will be closed.",
                    Environment.NewLine, importersFilePath),
                    "Importer Properties", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(string.Format("Exception occurs on parsing of importer properties data :{0}{1}{0}Application will be closed.",
                    Environment.NewLine, ex.Message),
                    "Importer Properties", MessageBoxButton.OK, MessageBoxImage.Error);
            }

            // The editing controls are enabled only when parsing succeeded and at least one
            // licensed importer with options was kept.
            if (m_isDataParsed && m_importers.Count > 0)
            {
                EnableWorkingState(true);

                if (File.Exists(m_savePath))
                {
                    // Saved values are merged into the defaults from the importer file. Importers
                    // or options absent from the saved file keep their defaults, and a file that
                    // cannot be read leaves all of them at their defaults.
                    try
                    {
                        XDocument newXDoc = XDocument.Load(m_savePath);
                        UpdateImporterValues(newXDoc);
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show(string.Format("Saved importer properties could not be loaded: [{1}]{0}{2}",
                            Environment.NewLine, m_savePath, ex.Message),
                            "Importer Properties", MessageBoxButton.OK, MessageBoxImage.Warning);
                    }
                    // The dictionary is rebuilt in DisplayName order so that the combo box, which
                    // is filled by enumerating it, lists importers alphabetically. This happens
                    // only when an options file exists.
                    m_importers = SortDictionary(m_importers);
                }
                // The baseline is taken after the saved values are merged, so options loaded from
                // disk do not count as unsaved changes.
                m_checkSum = CalculateCheckSum(m_importers);

                InitImporterComboBox(requiredImporterId);
            }
            else
            {
                warningDescription.Text = "No importers detected";
                EnableWorkingState(false);
            }
        }

        /// <summary>
        /// Gets the required importer id.
        /// </summary>
        /// <value>The required importer id.</value>
        public int RequiredImporterId
        {
            get { return m_requiredImporterId; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is data ready.
        /// </summary>
        /// <value><c>true</c> if this instance is data ready; otherwise, <c>false</c>.</value>
        public bool IsDataReady
        {
            get { return m_isDataParsed; }
            set { m_isDataParsed = value; }
        }

        /// <summary>
        /// Gets the position.
        /// </summary>
        /// <value>The position.</value>
        public Rectangle Position
        {
            // Window coordinates are doubles and are truncated to whole pixels here.
            get { return new Rectangle((int)Left, (int)Top, (int)Width, (int)Height); }
        }

        /// <summary>
        /// Gets or sets the application context.
        /// </summary>
        /// <value>The application context.</value>
        public string AppContext
        {
            get { return m_appContext; }
            set { m_appContext = value; }
        }

        private void EnableWorkingState(bool isEnable = true)
        {
            comboBoxImporter.IsEnabled = isEnable;
            buttonOK.IsEnabled = isEnable;
            buttonReset.IsEnabled = isEnable;
            buttonApply.IsEnabled = isEnable;

            if (isEnable)
            {
                warningDescription.Visibility = Visibility.Hidden;
                importersGrid.Visibility = Visibility.Visible;
            }
            else
            {
                warningDescription.Visibility = Visibility.Visible;
                importersGrid.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// Only a positive ID can preselect an item. If no item matches, the first importer is
        /// selected, so a selection always exists when the list is not empty.
        /// </summary>
        private void InitImporterComboBox(int requiredImporterId)
        {
            comboBoxImporter.Items.Clear();

            foreach (KeyValuePair<int, ImporterInfo> importer in m_importers)
            {
                ComboBoxItem item = new ComboBoxItem
                                        {
                                            Tag = importer.Value,
                                            Content = importer.Value.DisplayName
                                        };

                comboBoxImporter.Items.Add(item);

                if (requiredImporterId > 0 && importer.Value.ID == requiredImporterId)
                {
                    item.IsSelected = true;
                }
            }

            if (comboBoxImporter.SelectedIndex < 0)
                comboBoxImporter.SelectedIndex = 0;
        }

        /// <summary>
        /// This combines the hash codes of every option value's text, with null counted as the empty
        /// string, weighted by position so that values swapped between options change the result. It
        /// is only ever compared with a baseline computed in the same run, to detect whether anything
        /// changed.
        /// </summary>
        private long CalculateCheckSum(Dictionary<int, ImporterInfo> importers)
        {
            long result = 0;
            foreach (ImporterInfo importerData in importers.Values)
            {
                foreach (ImporterOption importerOption in importerData.ImporterOptions)
                {
                    if (importerOption.Value != null)
                        result = result * 31 + importerOption.Value.ToString().GetHashCode();
                    else
                        result = result * 31 + string.Empty.GetHashCode();
                }
            }
            return result;
        }

        private Dictionary<int, ImporterInfo> GetLicensedImporters(XDocument licenseFileXml)
        {
            Dictionary<int, ImporterInfo> result = new Dictionary<int, ImporterInfo>();

            XNamespace nsLicensing = "http://www.pellenix.com/namespaces/licensing";

            // The application element is matched by an exact, case-sensitive comparison of its
            // name attribute, and only the first match is used. No match yields an empty result,
            // which makes the constructor stop.
            XElement applicationNode =
                licenseFileXml.Root.Descendants(nsLicensing + "application")
                .Where(appNode => appNode.Attribute("name").Value.CompareTo(m_applicationName) == 0)
                .FirstOrDefault();

            if (applicationNode != null)
            {
                foreach (XElement rootNode in applicationNode.Descendants(nsLicensing + "importer"))
                {
                    ImporterInfo licensedImporter = new ImporterInfo(rootNode, false);
                    // When an ID appears twice in the licence, the first correct entry is kept and
                    // later ones are ignored.
                    if (licensedImporter.IsCorrect && !result.ContainsKey(licensedImporter.ID))
                    {
                        result.Add(licensedImporter.ID, licensedImporter);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Parses the importer XML.
        /// </summary>
        /// <param name="impFileXml">The imp file XML.</param>
        /// <returns></returns>
        private bool ParseImporterXml(XDocument impFileXml)
        {
            XElement foundImporters = impFileXml.Element(m_nsImporters + "importers");
            if (foundImporters != null) // a root element found, continue parsing
            {
                foreach (XElement rootNode in foundImporters.Descendants(m_nsImporters + "importer"))
                {
                    ImporterInfo importerInfo = new ImporterInfo(rootNode, false);
                    // An importer is kept only when it is correct, has an ID other than 25, and is
                    // licensed.
                    if (importerInfo.IsCorrect && importerInfo.ID != 25 &&
                        m_licensedImporters.ContainsKey(importerInfo.ID))
                    {
                        // A later entry with the same ID replaces an earlier one. If that later
                        // entry has no options, the earlier one is removed and nothing replaces
                        // it.
                        if (m_importers.ContainsKey(importerInfo.ID))
                        {
                            m_importers.Remove(importerInfo.ID);
                        }
                        // Importers without options are left out, because the window would have
                        // nothing to edit for them.
                        if (importerInfo.ImporterOptions.Count > 0)
                        {
                            m_importers.Add(importerInfo.ID, importerInfo);
                        }
                    }
                }
                return true;
            }

            return false;
        }

        /// <summary>
        /// Updates the importer values.
        /// </summary>
        /// <param name="localFileXml">The local file XML.</param>
        private void UpdateImporterValues(XDocument localFileXml)
        {
            XElement foundImporters = localFileXml.Element(m_nsImporters + "importers");
            if (foundImporters != null) // a root element found, continue parsing
            {
                foreach (XElement rootNode in foundImporters.Descendants(m_nsImporters + "importer"))
                {
                    ImporterInfo newInfo = new ImporterInfo(rootNode, true);
                    if (newInfo.IsCorrect && m_importers.ContainsKey(newInfo.ID))
                    {
                        ImporterInfo origInfo;
                        // Within one importer, each default option takes its value from the first
                        // saved option with the same name. Saved options that match no known
                        // option are ignored.
                        if (m_importers.TryGetValue(newInfo.ID, out origInfo))
                        {
                            foreach (ImporterOption origOption in origInfo.ImporterOptions)
                            {
                                foreach (ImporterOption newOption in newInfo.ImporterOptions)
                                {
                                    if (origOption.Name.CompareTo(newOption.Name) == 0)
                                    {
                                        // The type of the default value decides how the saved text
                                        // is read. For bool options, only text comparing equal to
                                        // "true" gives true, and any other text gives false. Other
                                        // options take the saved value as it is.
                                        if (origOption.DefaultValue.GetType() == typeof(bool))
                                        {
                                            if (newOption.Value.ToString().CompareTo("true") == 0)
                                            {
                                                origOption.Value = true;
                                                break;
                                            }
                                            origOption.Value = false;
                                            break;
                                        }
                                        origOption.Value = newOption.Value;
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Sorts the dictionary.
        /// </summary>
        /// <param name="importers">The importers.</param>
        /// <returns></returns>
        private Dictionary<int, ImporterInfo> SortDictionary(Dictionary<int, ImporterInfo> importers)
        {
            IOrderedEnumerable<KeyValuePair<int, ImporterInfo>> sortedImporters =
                from pair in importers orderby pair.Value.DisplayName select pair;

            return sortedImporters.ToDictionary(item => item.Key, item => item.Value);
        }

        /// <summary>
        /// Saves the properties.
        /// </summary>
        /// <returns></returns>
        private bool SaveProperties()
        {
            // The whole file is rewritten from the in-memory importers, so every importer shown is
            // saved, not just the one selected.
            XDocument xdoc = new XDocument(new XDeclaration("1.0", "UTF-8", null));
            XElement root = new XElement(m_nsImporters + "importers");
            xdoc.Add(root);

            foreach (XElement node in
                m_importers.Select(importerInfo => importerInfo.Value.ParseToXml()))
            {
                root.Add(node);
            }

            try
            {
                // The shared data folder may not exist on first use, so it is created before
                // saving.
                string saveFolder = Path.GetDirectoryName(m_savePath);
                if (!Directory.Exists(saveFolder))
                {
                    Directory.CreateDirectory(saveFolder);
                }
                xdoc.Save(m_savePath);

            }
            catch (Exception ex)
            {
                MessageBox.Show(string.Format("Could not save importer properties settings by required path [{0}]{1}Exception occurs:{1}{2}",
                    m_savePath,
                    Environment.NewLine, ex.Message),
                    "Importer Properties", MessageBoxButton.OK, MessageBoxImage.Error);
                // On failure the error has already been shown to the user. Apply updates its status
                // text, and OK keeps the window open.
                return false;
            }

            return true;
        }

        /// <summary>
        /// Handles the SelectionChanged event of the comboBoxImporter control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.Controls.SelectionChangedEventArgs"/> instance containing the event data.</param>
        private void ComboBoxImporterSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ComboBoxItem selectedItem = comboBoxImporter.SelectedItem as ComboBoxItem;
            if (selectedItem != null)
            {
                ImporterInfo importerInfo = (ImporterInfo)selectedItem.Tag;
                if (importerInfo != null)
                {
                    // This flag stops ComboBoxSelectionChanged from clearing the save status while
                    // the option list is rebound for the new importer.
                    m_selectImporter = true;
                    DataContext = TypeHelper.GetDependencyData(importerInfo.ImporterOptions);
                    labelBuild.Content = string.Format("Build: {0}", importerInfo.Build);
                    textBoxDescription.Text = importerInfo.Description;
                    m_selectImporter = false;

                    // The last importer viewed becomes RequiredImporterId, which the owner can
                    // read back.
                    m_requiredImporterId = importerInfo.ID;
                }
            }
        }

        /// <summary>
        /// Handles the Click event of the buttonApply control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void ButtonApplyClick(object sender, RoutedEventArgs e)
        {
            long newCheckSum = CalculateCheckSum(m_importers);

            // Nothing is written when the values match the last saved or loaded state.
            if (newCheckSum == m_checkSum)
                return;

            if (SaveProperties())
            {
                // The baseline moves only after a successful save, so a failed Apply still counts
                // as unsaved when OK is pressed.
                m_checkSum = newCheckSum;
                labelSaveResult.Content = "Options saved successfully";
            }
            else
            {
                labelSaveResult.Content = "Options could not be saved";
            }
        }

        /// <summary>
        /// Handles the Click event of the buttonCancel control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void ButtonCancelClick(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Handles the Click event of the buttonOK control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void ButtonOkClick(object sender, RoutedEventArgs e)
        {
            long newCheckSum = CalculateCheckSum(m_importers);

            // Closing with OK asks to save only when the checksum differs from the baseline.
            // Cancel, or Yes with a failed save, keeps the window open, and No closes without saving.
            if (m_checkSum != newCheckSum)
            {
                MessageBoxResult result = MessageBox.Show(string.Format("Some properties have been updated.{0}" +
                    "Do you want to save these changes?", Environment.NewLine),
                    "Importer Properties", MessageBoxButton.YesNoCancel, MessageBoxImage.Question);

                switch (result)
                {
                    case MessageBoxResult.Cancel:
                        return;
                    case MessageBoxResult.Yes:
                        if (!SaveProperties())
                            return;
                        break;
                }
            }
            Close();
        }

        /// <summary>
        /// Handles the Click event of the buttonReset control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void ButtonResetClick(object sender, RoutedEventArgs e)
        {
            ComboBoxItem selectedItem = comboBoxImporter.SelectedItem as ComboBoxItem;
            if (selectedItem != null)
            {
                ImporterInfo importerInfo = (ImporterInfo)selectedItem.Tag;
                if (importerInfo != null)
                {
                    // Only the selected importer is reset to its defaults. Rebinding the option
                    // list makes the editors show the restored values.
                    foreach (ImporterOption importerOption in importerInfo.ImporterOptions)
                    {
                        importerOption.Value = importerOption.DefaultValue;
                    }

                    DataContext = TypeHelper.GetDependencyData(importerInfo.ImporterOptions);
                }
            }
        }

        /// <summary>
        /// Handles the Click event of the CheckBox control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void CheckedChanged(object sender, RoutedEventArgs e)
        {
            labelSaveResult.Content = string.Empty;
        }

        /// <summary>
        /// Handles the SelectionChanged event of the ComboBox control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.Controls.SelectionChangedEventArgs"/> instance containing the event data.</param>
        private void ComboBoxSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!m_selectImporter)
                labelSaveResult.Content = string.Empty;
        }

        private void ListBoxSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Rows in the option list are editors rather than choices, so any selection is cleared
            // as soon as it is made.
            if (((ListBox)sender).SelectedItems.Count > 0)
                ((ListBox)sender).UnselectAll();
        }

        /// <summary>
        /// Handles the TextChanged event of the TextBox control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.Controls.TextChangedEventArgs"/> instance containing the event data.</param>
        private void TextBoxTextChanged(object sender, TextChangedEventArgs e)
        {
            labelSaveResult.Content = string.Empty;
        }

        private void ImporterSetting_OnClosing(object sender, CancelEventArgs e)
        {
            try
            {
                // Closing the window aborts the host if one is running. Any exception from
                // aborting is swallowed so that closing always proceeds.
                if (ImporterProperties.App.Host != null)
                    ImporterProperties.App.Host.Abort();
            }
            catch
            { }
        }

        /// <summary>
        /// Selecting by index raises ComboBoxImporterSelectionChanged, which rebinds the options.
        /// An ID with no matching item leaves the selection unchanged.
        /// </summary>
        public void SetCurrentImporter(int importerId)
        {
            for (int i = 0; i < comboBoxImporter.Items.Count; i++)
            {
                ComboBoxItem item = (ComboBoxItem)comboBoxImporter.Items[i];
                ImporterInfo importerInfo = (ImporterInfo)item.Tag;
                if (importerInfo != null)
                {
                    if (importerInfo.ID == importerId)
                    {
                        comboBoxImporter.SelectedIndex = i;
                        break;
                    }
                }
            }
        }
    }
}
