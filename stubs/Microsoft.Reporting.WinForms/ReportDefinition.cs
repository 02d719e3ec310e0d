// Stands in for the report definition handling of Microsoft.Reporting.WinForms (package not served
// here): reads the .rdlc embedded resource for its data set names and page size.
using System;
using System.Collections.Generic;
using System.Drawing.Printing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;

namespace Microsoft.Reporting.WinForms
{
    /// <summary>
    /// What the renderer reads from a report definition (.rdlc): its name, data sets and page.
    /// </summary>
    internal sealed class ReportDefinition
    {
        private ReportDefinition(string name, XDocument document)
        {
            Name = name;
            DataSetNames = document.Descendants()
                .Where(e => e.Name.LocalName == "DataSet" && e.Parent?.Name.LocalName == "DataSets")
                .Select(e => (string)e.Attribute("Name"))
                .Where(n => !string.IsNullOrEmpty(n))
                .ToList();
            PageWidth = Length(document, "PageWidth") ?? 8.5;
            PageHeight = Length(document, "PageHeight") ?? 11;
            MarginLeft = Length(document, "LeftMargin") ?? 1;
            MarginRight = Length(document, "RightMargin") ?? 1;
            MarginTop = Length(document, "TopMargin") ?? 1;
            MarginBottom = Length(document, "BottomMargin") ?? 1;
        }

        /// <summary>
        /// The report's name: the resource name's last part before ".rdlc".
        /// </summary>
        public string Name { get; }

        public IList<string> DataSetNames { get; }

        /// <summary>
        /// Page size and margins in inches.
        /// </summary>
        public double PageWidth { get; }

        public double PageHeight { get; }

        public double MarginLeft { get; }

        public double MarginRight { get; }

        public double MarginTop { get; }

        public double MarginBottom { get; }

        public ReportPageSettings PageSettings()
        {
            // System.Drawing.Printing measures in hundredths of an inch.
            return new ReportPageSettings(
                new PaperSize("Custom", Hundredths(PageWidth), Hundredths(PageHeight)),
                PageWidth > PageHeight,
                new Margins(Hundredths(MarginLeft), Hundredths(MarginRight), Hundredths(MarginTop), Hundredths(MarginBottom)));
        }

        /// <summary>
        /// Loads the embedded definition from the assembly given first, else from any loaded one.
        /// </summary>
        public static ReportDefinition Load(string resourceName, Assembly preferred)
        {
            var assemblies = new[] { preferred, Assembly.GetEntryAssembly() }
                .Concat(AppDomain.CurrentDomain.GetAssemblies())
                .Where(a => a != null && !a.IsDynamic)
                .Distinct();
            foreach (var assembly in assemblies)
            {
                if (!assembly.GetManifestResourceNames().Contains(resourceName))
                {
                    continue;
                }
                using (var stream = assembly.GetManifestResourceStream(resourceName))
                {
                    var name = resourceName.EndsWith(".rdlc", StringComparison.OrdinalIgnoreCase)
                        ? resourceName.Substring(0, resourceName.Length - ".rdlc".Length)
                        : resourceName;
                    name = name.Substring(name.LastIndexOf('.') + 1);
                    return new ReportDefinition(name, XDocument.Load(stream));
                }
            }
            throw new InvalidOperationException($"The report definition '{resourceName}' was not found in the loaded assemblies.");
        }

        /// <summary>
        /// A length such as "8.5in", "21cm", "210mm" or "612pt", in inches.
        /// </summary>
        internal static double? ParseLength(string text)
        {
            if (string.IsNullOrWhiteSpace(text))
            {
                return null;
            }
            text = text.Trim().ToLowerInvariant();
            var units = new Dictionary<string, double> { { "in", 1 }, { "cm", 1 / 2.54 }, { "mm", 1 / 25.4 }, { "pt", 1 / 72.0 }, { "pc", 1 / 6.0 } };
            foreach (var unit in units)
            {
                if (text.EndsWith(unit.Key, StringComparison.Ordinal) &&
                    double.TryParse(text.Substring(0, text.Length - unit.Key.Length), NumberStyles.Float, CultureInfo.InvariantCulture, out var value))
                {
                    return value * unit.Value;
                }
            }
            return null;
        }

        private static double? Length(XDocument document, string elementName)
        {
            var element = document.Descendants().FirstOrDefault(e => e.Name.LocalName == elementName);
            return ParseLength(element?.Value);
        }

        private static int Hundredths(double inches)
        {
            return (int)Math.Round(inches * 100);
        }
    }
}
