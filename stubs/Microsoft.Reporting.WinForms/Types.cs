// Stands in for Microsoft.Reporting.WinForms' small types (package not served here): the modes,
// data sources, warnings and page settings the report screens use.
using System;
using System.Collections.ObjectModel;
using System.Drawing.Printing;
using System.IO;
using System.Text;

namespace Microsoft.Reporting.WinForms
{
    public enum ProcessingMode
    {
        Local,
        Remote
    }

    public enum ZoomMode
    {
        Percent,
        PageWidth,
        FullPage
    }

    public enum DisplayMode
    {
        Normal,
        PrintLayout
    }

    /// <summary>
    /// Gives the stream each rendered page (or stream) is written to.
    /// </summary>
    public delegate Stream CreateStreamCallback(string name, string extension, Encoding encoding, string mimeType, bool willSeek);

    /// <summary>
    /// One named data set of a report and the rows that fill it (an enumerable of objects, a
    /// DataTable or a DataView).
    /// </summary>
    public sealed class ReportDataSource
    {
        public ReportDataSource(string name, object dataSourceValue)
        {
            Name = name;
            Value = dataSourceValue;
        }

        public string Name { get; set; }

        public object Value { get; set; }
    }

    public sealed class ReportDataSourceCollection : Collection<ReportDataSource>
    {
    }

    /// <summary>
    /// Something the renderer noticed but that did not stop it; this renderer reports none.
    /// </summary>
    public sealed class Warning
    {
    }

    /// <summary>
    /// The paper a report definition asks for.
    /// </summary>
    public sealed class ReportPageSettings
    {
        internal ReportPageSettings(PaperSize paperSize, bool isLandscape, Margins margins)
        {
            PaperSize = paperSize;
            IsLandscape = isLandscape;
            Margins = margins;
        }

        public PaperSize PaperSize { get; }

        public bool IsLandscape { get; }

        public Margins Margins { get; }
    }

    public class RenderingCompleteEventArgs : EventArgs
    {
    }
}
