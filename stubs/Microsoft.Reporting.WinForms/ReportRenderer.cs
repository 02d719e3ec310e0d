// Stands in for Microsoft.Reporting.WinForms' rendering extensions (package not served here): a
// plain renderer that lays a report's data sources out as rows of text and writes them as PDF,
// Word (RTF), Excel or HTML (an HTML table) or EMF page images.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;

namespace Microsoft.Reporting.WinForms
{
    /// <summary>
    /// One data source laid out as a table.
    /// </summary>
    internal sealed class ReportTable
    {
        public string Name { get; set; }

        public List<string> Columns { get; } = new List<string>();

        public List<string[]> Rows { get; } = new List<string[]>();

        /// <summary>
        /// Reads the rows of a data source value: each item's properties become the columns (a
        /// DataTable's or DataView's columns likewise); plain values make one Value column.
        /// </summary>
        public static ReportTable From(ReportDataSource source)
        {
            var table = new ReportTable { Name = source.Name };
            var value = source.Value is IListSource listSource ? listSource.GetList() : source.Value;
            if (!(value is IEnumerable items) || value is string)
            {
                items = value == null ? new object[0] : new[] { value };
            }

            PropertyDescriptor[] properties = null;
            foreach (var item in items)
            {
                if (properties == null)
                {
                    properties = IsPlain(item)
                        ? new PropertyDescriptor[0]
                        : TypeDescriptor.GetProperties(item).Cast<PropertyDescriptor>().ToArray();
                    table.Columns.AddRange(properties.Length == 0 ? new[] { "Value" } : properties.Select(p => p.DisplayName));
                }
                table.Rows.Add(properties.Length == 0
                    ? new[] { Format(item) }
                    : properties.Select(p => Cell(p, item)).ToArray());
            }
            return table;
        }

        /// <summary>
        /// One field of a row; a property that throws shows #Error in its field, as ReportViewer
        /// shows a field whose expression fails, and the report goes on.
        /// </summary>
        private static string Cell(PropertyDescriptor property, object item)
        {
            try
            {
                return Format(property.GetValue(item));
            }
            catch (Exception)
            {
                return "#Error";
            }
        }

        private static bool IsPlain(object item)
        {
            return item == null || item is string || item.GetType().IsPrimitive || item is decimal || item is DateTime || item is Enum;
        }

        private static string Format(object value)
        {
            switch (value)
            {
                case null:
                    return string.Empty;
                case DateTime date:
                    return date.TimeOfDay == TimeSpan.Zero ? date.ToString("d", CultureInfo.CurrentCulture) : date.ToString("g", CultureInfo.CurrentCulture);
                case IFormattable formattable:
                    return formattable.ToString(null, CultureInfo.CurrentCulture);
                default:
                    return value.ToString();
            }
        }
    }

    /// <summary>
    /// Writes a report (title and tables) in the rendering formats.
    /// </summary>
    internal sealed class ReportRenderer
    {
        private const int MaxColumnWidth = 30;
        private const double FontSize = 8;
        private const double LineHeight = 10;

        private readonly string _title;
        private readonly IList<ReportTable> _tables;

        public ReportRenderer(string title, IList<ReportTable> tables)
        {
            _title = title;
            _tables = tables;
        }

        /// <summary>
        /// The report as lines of text: the title, then each data source's name, column headings
        /// and rows, in columns padded to their widest value.
        /// </summary>
        public List<string> Lines()
        {
            var lines = new List<string> { _title, new string('=', _title.Length), string.Empty };
            foreach (var table in _tables)
            {
                lines.Add(table.Name);
                var widths = table.Columns
                    .Select((c, i) => Math.Min(MaxColumnWidth, Math.Max(c.Length, table.Rows.Select(r => r[i].Length).DefaultIfEmpty(0).Max())))
                    .ToArray();
                lines.Add(Row(table.Columns.ToArray(), widths));
                lines.Add(string.Join("  ", widths.Select(w => new string('-', w))));
                lines.AddRange(table.Rows.Select(r => Row(r, widths)));
                if (table.Rows.Count == 0)
                {
                    lines.Add("(no rows)");
                }
                lines.Add(string.Empty);
            }
            return lines;
        }

        /// <summary>
        /// Renders the report in the named format (PDF, Word, Excel, HTML, Image as EMF pages),
        /// asking createStream for each stream written.
        /// </summary>
        public void Render(string format, PageLayout page, CreateStreamCallback createStream)
        {
            // Every format shows only the title and the data sources as plain text tables, so the
            // layout in the .rdlc (text boxes, tables, grouping and expressions) is never drawn.
            // The library renders the definition's layout.
            switch ((format ?? string.Empty).ToUpperInvariant())
            {
                case "PDF":
                    Write(createStream, "pdf", "application/pdf", Pdf(page));
                    break;
                // Both Word formats give an RTF document in a "doc" stream with the msword MIME
                // type. The library writes a binary Word file for WORD and a .docx package for
                // WORDOPENXML.
                case "WORD":
                case "WORDOPENXML":
                    Write(createStream, "doc", "application/msword", Rtf());
                    break;
                // Both Excel formats give the HTML page in an "xls" stream. The library writes a
                // binary workbook for EXCEL and an .xlsx package for EXCELOPENXML.
                case "EXCEL":
                case "EXCELOPENXML":
                    Write(createStream, "xls", "application/vnd.ms-excel", Html());
                    break;
                case "HTML4.0":
                case "HTML5":
                case "HTML":
                    Write(createStream, "html", "text/html", Html());
                    break;
                // IMAGE always gives EMF pages here, and any OutputFormat in the device
                // information is ignored, since only its page size and margins reach PageLayout.
                // The library renders TIFF by default and honours OutputFormat.
                case "IMAGE":
                    WriteEmfPages(page, createStream);
                    break;
                default:
                    throw new ArgumentException($"The rendering format '{format}' is not supported.", nameof(format));
            }
        }

        private void Write(CreateStreamCallback createStream, string extension, string mimeType, byte[] bytes)
        {
            var stream = createStream(_title, extension, Encoding.UTF8, mimeType, false);
            stream.Write(bytes, 0, bytes.Length);
        }

        private List<List<string>> Pages(PageLayout page)
        {
            var linesPerPage = Math.Max(1, (int)((page.ContentHeight * 72) / LineHeight));
            var charsPerLine = Math.Max(10, (int)((page.ContentWidth * 72) / (FontSize * 0.6)));
            return Lines()
                .Select(l => l.Length > charsPerLine ? l.Substring(0, charsPerLine) : l)
                .Select((l, i) => new { l, i })
                .GroupBy(x => x.i / linesPerPage, x => x.l)
                .Select(g => g.ToList())
                .ToList();
        }

        /// <summary>
        /// A PDF of the lines in Courier, page by page.
        /// </summary>
        private byte[] Pdf(PageLayout page)
        {
            var pages = Pages(page);
            var width = page.Width * 72;
            var height = page.Height * 72;
            var objects = new List<string>
            {
                "<< /Type /Catalog /Pages 2 0 R >>",
                null,
                "<< /Type /Font /Subtype /Type1 /BaseFont /Courier /Encoding /WinAnsiEncoding >>"
            };
            var pageIds = new List<int>();
            foreach (var lines in pages)
            {
                var content = new StringBuilder();
                content.Append(FormattableString.Invariant($"BT /F1 {FontSize} Tf {LineHeight} TL {page.MarginLeft * 72:0.##} {height - page.MarginTop * 72 - FontSize:0.##} Td\n"));
                foreach (var line in lines)
                {
                    content.Append('(').Append(PdfText(line)).Append(") '\n");
                }
                content.Append("ET");
                objects.Add($"<< /Length {content.Length} >>\nstream\n{content}\nendstream");
                var contentId = objects.Count;
                objects.Add(FormattableString.Invariant($"<< /Type /Page /Parent 2 0 R /MediaBox [0 0 {width:0.##} {height:0.##}] /Resources << /Font << /F1 3 0 R >> >> /Contents {contentId} 0 R >>"));
                pageIds.Add(objects.Count);
            }
            objects[1] = $"<< /Type /Pages /Kids [{string.Join(" ", pageIds.Select(id => id + " 0 R"))}] /Count {pageIds.Count} >>";

            var pdf = new StringBuilder("%PDF-1.4\n");
            var offsets = new List<int>();
            for (var i = 0; i < objects.Count; i++)
            {
                offsets.Add(pdf.Length);
                pdf.Append(i + 1).Append(" 0 obj\n").Append(objects[i]).Append("\nendobj\n");
            }
            var xref = pdf.Length;
            pdf.Append("xref\n0 ").Append(objects.Count + 1).Append("\n0000000000 65535 f \n");
            foreach (var offset in offsets)
            {
                pdf.Append(offset.ToString("D10", CultureInfo.InvariantCulture)).Append(" 00000 n \n");
            }
            pdf.Append("trailer\n<< /Size ").Append(objects.Count + 1).Append(" /Root 1 0 R >>\nstartxref\n").Append(xref).Append("\n%%EOF\n");
            // Every character is one byte (see PdfText), so the offsets above are byte offsets.
            return Encoding.Latin1.GetBytes(pdf.ToString());
        }

        private static string PdfText(string line)
        {
            var text = new StringBuilder();
            foreach (var c in line)
            {
                if (c == '\\' || c == '(' || c == ')')
                {
                    text.Append('\\').Append(c);
                }
                else
                {
                    text.Append(c >= 32 && c <= 255 ? c : '?');
                }
            }
            return text.ToString();
        }

        /// <summary>
        /// An RTF document of the lines in Courier New, which Word opens.
        /// </summary>
        private byte[] Rtf()
        {
            var rtf = new StringBuilder(@"{\rtf1\ansi\deff0{\fonttbl{\f0\fmodern Courier New;}}\f0\fs16 ");
            foreach (var line in Lines())
            {
                foreach (var c in line)
                {
                    if (c == '\\' || c == '{' || c == '}')
                    {
                        rtf.Append('\\').Append(c);
                    }
                    else if (c > 127)
                    {
                        rtf.Append(@"\u").Append((int)c).Append('?');
                    }
                    else
                    {
                        rtf.Append(c);
                    }
                }
                rtf.Append(@"\par ");
            }
            rtf.Append('}');
            return Encoding.ASCII.GetBytes(rtf.ToString());
        }

        /// <summary>
        /// An HTML page with one table per data source (Excel opens it as a sheet).
        /// </summary>
        private byte[] Html()
        {
            var html = new StringBuilder();
            html.Append("<html><head><meta charset=\"utf-8\"><title>").Append(WebUtility.HtmlEncode(_title)).Append("</title></head><body>");
            html.Append("<h1>").Append(WebUtility.HtmlEncode(_title)).Append("</h1>");
            foreach (var table in _tables)
            {
                html.Append("<h2>").Append(WebUtility.HtmlEncode(table.Name)).Append("</h2><table border=\"1\"><tr>");
                foreach (var column in table.Columns)
                {
                    html.Append("<th>").Append(WebUtility.HtmlEncode(column)).Append("</th>");
                }
                html.Append("</tr>");
                foreach (var row in table.Rows)
                {
                    html.Append("<tr>");
                    foreach (var cell in row)
                    {
                        html.Append("<td>").Append(WebUtility.HtmlEncode(cell)).Append("</td>");
                    }
                    html.Append("</tr>");
                }
                html.Append("</table>");
            }
            html.Append("</body></html>");
            return Encoding.UTF8.GetBytes(html.ToString());
        }

        /// <summary>
        /// One EMF image per page, each written to its own stream.
        /// </summary>
        private void WriteEmfPages(PageLayout page, CreateStreamCallback createStream)
        {
            var pages = Pages(page);
            for (var i = 0; i < pages.Count; i++)
            {
                var stream = createStream(_title + (i + 1), "emf", null, "image/emf", true);
                using (var screen = Graphics.FromHwnd(IntPtr.Zero))
                {
                    var hdc = screen.GetHdc();
                    Metafile metafile;
                    try
                    {
                        metafile = new Metafile(stream, hdc, new RectangleF(0, 0, (float)page.Width, (float)page.Height), MetafileFrameUnit.Inch, EmfType.EmfPlusDual);
                    }
                    finally
                    {
                        screen.ReleaseHdc(hdc);
                    }
                    using (metafile)
                    using (var graphics = Graphics.FromImage(metafile))
                    using (var font = new Font("Courier New", (float)FontSize, GraphicsUnit.Point))
                    {
                        graphics.PageUnit = GraphicsUnit.Point;
                        for (var line = 0; line < pages[i].Count; line++)
                        {
                            graphics.DrawString(pages[i][line], font, Brushes.Black,
                                (float)(page.MarginLeft * 72), (float)(page.MarginTop * 72 + line * LineHeight));
                        }
                    }
                }
            }
        }

        private static string Row(string[] cells, int[] widths)
        {
            return string.Join("  ", cells.Select((c, i) => (c.Length > widths[i] ? c.Substring(0, widths[i]) : c).PadRight(widths[i]))).TrimEnd();
        }
    }

    /// <summary>
    /// A page's size and margins in inches.
    /// </summary>
    internal sealed class PageLayout
    {
        public double Width { get; set; }

        public double Height { get; set; }

        public double MarginLeft { get; set; }

        public double MarginRight { get; set; }

        public double MarginTop { get; set; }

        public double MarginBottom { get; set; }

        public double ContentWidth => Math.Max(1, Width - MarginLeft - MarginRight);

        public double ContentHeight => Math.Max(1, Height - MarginTop - MarginBottom);
    }
}
