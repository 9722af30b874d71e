using System;
using System.Xml.Linq;

namespace pellenix.publisher.core.importerproperties
{
    /// <summary>
    /// One option of an importer, read from an <c>option</c> element.
    /// </summary>
    public class ImporterOption : IDependencyPropertyInfo
    {
        private readonly string m_name;
        private readonly string m_displayName;
        private readonly string m_description;
        private readonly Type m_propertyType;
        private readonly object m_defaultValue;
        private object m_value;

        /// <summary>
        /// Initializes a new instance of the <see cref="ImporterOption" /> class.
        /// </summary>
        /// <param name="node">The option element.</param>
        /// <param name="isSavedOption"><c>true</c> when the text is read from <c>value</c> (saved options file),
        /// <c>false</c> when it is read from <c>default</c> (importer definition).</param>
        public ImporterOption(XElement node, bool isSavedOption)
        {
            m_name = (string)node.Attribute("name");
            m_displayName = (string)node.Attribute("displayName");
            m_description = (string)node.Attribute("description");

            string typeName = (string)node.Attribute("type");
            m_propertyType = (typeName == null ? null : Type.GetType(typeName)) ?? typeof(string);

            string text = (string)node.Attribute(isSavedOption ? "value" : "default") ?? string.Empty;
            if (m_propertyType == typeof(bool))
                m_defaultValue = text == "true";
            else
                m_defaultValue = text;

            m_value = m_defaultValue;
        }

        /// <summary>
        /// Gets the name.
        /// </summary>
        /// <value>The name.</value>
        public string Name
        {
            get { return m_name; }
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
        /// Gets the description.
        /// </summary>
        /// <value>The description.</value>
        public string Description
        {
            get { return m_description; }
        }

        /// <summary>
        /// Gets the type of the property.
        /// </summary>
        /// <value>The type of the property.</value>
        public Type PropertyType
        {
            get { return m_propertyType; }
        }

        /// <summary>
        /// Gets the default value: a bool for a Boolean option, else the text.
        /// </summary>
        /// <value>The default value.</value>
        public object DefaultValue
        {
            get { return m_defaultValue; }
        }

        /// <summary>
        /// Gets or sets the value.
        /// </summary>
        /// <value>The value.</value>
        public object Value
        {
            get { return m_value; }
            set { m_value = value; }
        }

        /// <summary>
        /// Gets the names of the members for an enum option, else <c>null</c>.
        /// </summary>
        /// <value>The values.</value>
        public string[] Values
        {
            get { return m_propertyType.IsEnum ? Enum.GetNames(m_propertyType) : null; }
        }
    }
}
