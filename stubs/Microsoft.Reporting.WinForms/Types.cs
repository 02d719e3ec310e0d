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

    public enum Severity
    {
        Warning,
        Error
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
    /// Something the renderer noticed but that did not stop it.
    /// </summary>
    public sealed class Warning
    {
        public Warning(string code, string message, string objectName, string objectType, Severity severity)
        {
            Code = code;
            Message = message;
            ObjectName = objectName;
            ObjectType = objectType;
            Severity = severity;
        }

        public string Code { get; }

        public string Message { get; }

        public string ObjectName { get; }

        public string ObjectType { get; }

        public Severity Severity { get; }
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
        public RenderingCompleteEventArgs(Warning[] warnings, Exception exception)
        {
            Warnings = warnings;
            Exception = exception;
        }

        public Warning[] Warnings { get; }

        public Exception Exception { get; }
    }
}
