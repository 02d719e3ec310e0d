// Stands in for Microsoft.Reporting.WinForms' Report and LocalReport (package not served here).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Xml.Linq;

namespace Microsoft.Reporting.WinForms
{
    /// <summary>
    /// A report that can be rendered to a file format.
    /// </summary>
    public abstract class Report
    {
        /// <summary>
        /// Renders the report in the format (PDF, Word, Excel, HTML, Image) with the device
        /// information's page size.
        /// </summary>
        public abstract void Render(string format, string deviceInfo, CreateStreamCallback createStream, out Warning[] warnings);

        public byte[] Render(string format)
        {
            return Render(format, null);
        }

        /// <summary>
        /// Renders the report and returns the file's bytes (for Image, the first page).
        /// </summary>
        public byte[] Render(string format, string deviceInfo)
        {
            var streams = new List<MemoryStream>();
            Render(format, deviceInfo, (name, extension, encoding, mimeType, willSeek) =>
            {
                var stream = new MemoryStream();
                streams.Add(stream);
                return stream;
            }, out _);
            return streams.Count == 0 ? new byte[0] : streams[0].ToArray();
        }
    }

    /// <summary>
    /// A report processed here: its definition is an embedded .rdlc resource, its data comes from
    /// DataSources, one per data set the definition names.
    /// </summary>
    public sealed class LocalReport : Report
    {
        private string _reportEmbeddedResource;
        private Assembly _resourceAssembly;

        public LocalReport()
        {
            DataSources = new ReportDataSourceCollection();
        }

        /// <summary>
        /// The full manifest name of the .rdlc resource, looked for first in the assembly that
        /// sets it.
        /// </summary>
        public string ReportEmbeddedResource
        {
            get { return _reportEmbeddedResource; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                _reportEmbeddedResource = value;
                _resourceAssembly = Assembly.GetCallingAssembly();
            }
        }

        public ReportDataSourceCollection DataSources { get; }

        /// <summary>
        /// The names of the data sets the definition declares.
        /// </summary>
        public IList<string> GetDataSourceNames()
        {
            return Definition().DataSetNames.ToList();
        }

        /// <summary>
        /// The paper size, orientation and margins the definition asks for.
        /// </summary>
        public ReportPageSettings GetDefaultPageSettings()
        {
            return Definition().PageSettings();
        }

        public override void Render(string format, string deviceInfo, CreateStreamCallback createStream, out Warning[] warnings)
        {
            var definition = Definition();
            var tables = new List<ReportTable>();
            foreach (var name in definition.DataSetNames)
            {
                var source = DataSources.FirstOrDefault(d => d.Name == name);
                if (source == null)
                {
                    throw new InvalidOperationException($"A data source instance has not been supplied for the data source '{name}'.");
                }
                tables.Add(ReportTable.From(source));
            }

            new ReportRenderer(definition.Name, tables).Render(format, PageLayout(definition, deviceInfo), createStream);
            warnings = new Warning[0];
        }

        /// <summary>
        /// The report as lines of text, for the viewer and its printing.
        /// </summary>
        internal List<string> RenderLines()
        {
            var definition = Definition();
            var tables = definition.DataSetNames
                .Select(name => DataSources.FirstOrDefault(d => d.Name == name) ??
                    throw new InvalidOperationException($"A data source instance has not been supplied for the data source '{name}'."))
                .Select(ReportTable.From)
                .ToList();
            return new ReportRenderer(definition.Name, tables).Lines();
        }

        internal bool HasDefinition => !string.IsNullOrEmpty(_reportEmbeddedResource);

        private ReportDefinition Definition()
        {
            if (!HasDefinition)
            {
                throw new InvalidOperationException("The report definition for report 'main' has not been specified.");
            }
            return ReportDefinition.Load(_reportEmbeddedResource, _resourceAssembly);
        }

        /// <summary>
        /// The page from the device information (PageWidth, PageHeight, Margin*), else from the
        /// definition.
        /// </summary>
        private static PageLayout PageLayout(ReportDefinition definition, string deviceInfo)
        {
            var page = new PageLayout
            {
                Width = definition.PageWidth,
                Height = definition.PageHeight,
                MarginLeft = definition.MarginLeft,
                MarginRight = definition.MarginRight,
                MarginTop = definition.MarginTop,
                MarginBottom = definition.MarginBottom
            };
            if (string.IsNullOrWhiteSpace(deviceInfo))
            {
                return page;
            }

            var info = XElement.Parse(deviceInfo);
            double? Setting(string name) => ReportDefinition.ParseLength(info.Element(name)?.Value);
            page.Width = Setting("PageWidth") ?? page.Width;
            page.Height = Setting("PageHeight") ?? page.Height;
            page.MarginLeft = Setting("MarginLeft") ?? page.MarginLeft;
            page.MarginRight = Setting("MarginRight") ?? page.MarginRight;
            page.MarginTop = Setting("MarginTop") ?? page.MarginTop;
            page.MarginBottom = Setting("MarginBottom") ?? page.MarginBottom;
            return page;
        }
    }
}
