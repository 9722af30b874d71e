using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace pellenix.publisher.core.importerproperties
{
    /// <summary>
    /// An importer with its options, read from an <c>importer</c> element.
    /// </summary>
    public class ImporterInfo
    {
        private readonly XNamespace m_namespace;
        private readonly int m_id;
        private readonly bool m_isCorrect;
        private readonly string m_displayName;
        private readonly string m_build;
        private readonly string m_description;
        private readonly List<ImporterOption> m_importerOptions;

        /// <summary>
        /// Initializes a new instance of the <see cref="ImporterInfo" /> class.
        /// </summary>
        /// <param name="node">The importer element.</param>
        /// <param name="isSavedOptions"><c>true</c> for an entry of the saved options file, whose options
        /// carry <c>value</c>; <c>false</c> for a definition or licence entry, whose options carry <c>default</c>.</param>
        public ImporterInfo(XElement node, bool isSavedOptions)
        {
            m_namespace = node.Name.Namespace;
            m_isCorrect = int.TryParse((string)node.Attribute("id"), out m_id);
            m_displayName = (string)node.Attribute("name");
            m_build = (string)node.Attribute("build");
            m_description = (string)node.Attribute("description");
            m_importerOptions = node.Elements(m_namespace + "option")
                .Select(option => new ImporterOption(option, isSavedOptions))
                .ToList();
        }

        /// <summary>
        /// Gets the ID.
        /// </summary>
        /// <value>The ID.</value>
        public int ID
        {
            get { return m_id; }
        }

        /// <summary>
        /// Gets a value indicating whether the entry has an integer ID.
        /// </summary>
        /// <value><c>true</c> if this instance is correct; otherwise, <c>false</c>.</value>
        public bool IsCorrect
        {
            get { return m_isCorrect; }
        }

        /// <summary>
        /// Gets the name of the display.
        /// </summary>
        /// <value>The name of the display.</value>
        public string DisplayName
        {
            get { return m_displayName; }
        }

        /// <summary>
        /// Gets the build.
        /// </summary>
        /// <value>The build.</value>
        public string Build
        {
            get { return m_build; }
        }

        /// <summary>
        /// Gets the description.
        /// </summary>
        /// <value>The description.</value>
        public string Description
        {
            get { return m_description; }
        }

        /// <summary>
        /// Gets the importer options.
        /// </summary>
        /// <value>The importer options.</value>
        public List<ImporterOption> ImporterOptions
        {
            get { return m_importerOptions; }
        }

        /// <summary>
        /// Gives the entry of the saved options file: the ID and each option's name and current value.
        /// </summary>
        /// <returns>The importer element.</returns>
        public XElement ParseToXml()
        {
            // UpdateImporterValues reads true only from exactly "true", so a bool is written in lower case.
            return new XElement(m_namespace + "importer",
                new XAttribute("id", m_id),
                m_importerOptions.Select(option => new XElement(m_namespace + "option",
                    new XAttribute("name", option.Name),
                    new XAttribute("value", option.Value is bool
                        ? option.Value.ToString().ToLowerInvariant()
                        : option.Value ?? string.Empty))));
        }
    }
}
