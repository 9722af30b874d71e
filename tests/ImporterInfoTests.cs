/*
 * Checks the importer data model with xUnit. An importer element is parsed into an ImporterInfo
 * with typed option defaults and turned into the list the window binds. It is then written back
 * through ParseToXml and reread as a saved entry. Each call to ReadDefinition parses anew, so
 * value changes in one test never reach another.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

using Xunit;

namespace pellenix.publisher.core.importerproperties
{
    /// <summary>
    /// The importer data model as the Importer Settings window uses it.
    /// </summary>
    public class ImporterInfoTests
    {
        private const string m_definition =
            "<importers xmlns=\"http://www.pellenix.com/namespaces/importers\">" +
            "<importer id=\"3\" name=\"CSV\" build=\"1.0.2\" description=\"Reads comma-separated text.\">" +
            "<option name=\"Delimiter\" displayName=\"Field delimiter\" description=\"Character between fields\" type=\"System.String\" default=\",\" />" +
            "<option name=\"HasHeader\" displayName=\"First row is a header\" type=\"System.Boolean\" default=\"true\" />" +
            "<option name=\"FirstDay\" displayName=\"First day of week\" type=\"System.DayOfWeek\" default=\"Monday\" />" +
            "</importer></importers>";

        private static ImporterInfo ReadDefinition()
        {
            // Passing false reads each option's text from default; the single importer element's
            // namespace is the one its options are looked up in.
            return new ImporterInfo(XDocument.Parse(m_definition).Root.Elements().First(), false);
        }

        [Fact]
        public void DefinitionGivesImporterAndTypedOptions()
        {
            ImporterInfo info = ReadDefinition();

            Assert.True(info.IsCorrect);
            Assert.Equal(3, info.ID);
            Assert.Equal("CSV", info.DisplayName);
            Assert.Equal("1.0.2", info.Build);
            Assert.Equal("Reads comma-separated text.", info.Description);
            Assert.Equal(new[] { "Delimiter", "HasHeader", "FirstDay" }, info.ImporterOptions.Select(option => option.Name));

            ImporterOption delimiter = info.ImporterOptions[0];
            Assert.Equal("Field delimiter", delimiter.DisplayName);
            Assert.Equal(typeof(string), delimiter.PropertyType);
            Assert.Equal(",", delimiter.Value);
            Assert.Null(delimiter.Values);

            ImporterOption hasHeader = info.ImporterOptions[1];
            Assert.Equal(typeof(bool), hasHeader.PropertyType);
            // DefaultValue is a boxed bool because the type is System.Boolean and the text is
            // exactly "true".
            Assert.Equal(true, hasHeader.DefaultValue);

            ImporterOption firstDay = info.ImporterOptions[2];
            Assert.True(firstDay.PropertyType.IsEnum);
            Assert.Equal(Enum.GetNames(typeof(DayOfWeek)), firstDay.Values);
            // Only Boolean types are converted, so an enum option's Value is the string "Monday",
            // not a DayOfWeek.
            Assert.Equal("Monday", firstDay.Value);

            List<IDependencyPropertyInfo> data = TypeHelper.GetDependencyData(info.ImporterOptions);
            Assert.Equal(info.ImporterOptions.Cast<IDependencyPropertyInfo>(), data);
            // Each call gives a fresh list holding the same options, which is what makes
            // reassigning it as DataContext rebind.
            Assert.NotSame(data, TypeHelper.GetDependencyData(info.ImporterOptions));
        }

        [Fact]
        public void EntryWithoutNumericIdIsNotCorrect()
        {
            XNamespace ns = "http://www.pellenix.com/namespaces/importers";

            Assert.False(new ImporterInfo(new XElement(ns + "importer", new XAttribute("name", "CSV")), false).IsCorrect);
            // TryParse fails for a missing id (null text) and for "x3" alike, so IsCorrect is
            // false and ID is 0.
            Assert.False(new ImporterInfo(new XElement(ns + "importer", new XAttribute("id", "x3")), false).IsCorrect);
        }

        [Fact]
        public void SavedEntryReadsBackWithChangedValues()
        {
            ImporterInfo info = ReadDefinition();
            info.ImporterOptions[0].Value = ";";
            info.ImporterOptions[2].Value = "Sunday";

            ImporterInfo saved = new ImporterInfo(info.ParseToXml(), true);

            Assert.Equal(3, saved.ID);
            Assert.Equal(new[] { "Delimiter", "HasHeader", "FirstDay" }, saved.ImporterOptions.Select(option => option.Name));
            // HasHeader reads back as the string "true": ParseToXml writes no type attribute, so
            // the reread option falls back to string and keeps its lowered text.
            Assert.Equal(new object[] { ";", "true", "Sunday" }, saved.ImporterOptions.Select(option => option.Value));
        }
    }
}
