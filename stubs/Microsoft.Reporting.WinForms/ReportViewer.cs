// Stands in for Microsoft.Reporting.WinForms' ReportViewer control (package not served here).
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Printing;
using System.Windows.Forms;

namespace Microsoft.Reporting.WinForms
{
    /// <summary>
    /// Shows its local report as rows of text under a toolbar (toolStrip1: Refresh, Print), and
    /// prints it.
    /// </summary>
    public class ReportViewer : UserControl
    {
        private const float BaseFontSize = 9f;

        private readonly TextBox _page;
        private List<string> _lines = new List<string>();
        private ReportPageSettings _pageSettings;
        private ZoomMode _zoomMode = ZoomMode.PageWidth;
        private int _zoomPercent = 100;

        public ReportViewer()
        {
            LocalReport = new LocalReport();

            _page = new TextBox
            {
                Name = "reportPage",
                Dock = DockStyle.Fill,
                Multiline = true,
                ReadOnly = true,
                WordWrap = false,
                ScrollBars = ScrollBars.Both,
                BackColor = Color.White,
                Font = new Font("Courier New", BaseFontSize)
            };

            var toolStrip = new ToolStrip { Name = "toolStrip1", Dock = DockStyle.Fill, GripStyle = ToolStripGripStyle.Hidden };
            toolStrip.Items.Add(new ToolStripButton("Refresh", null, (sender, e) => RefreshReport()));
            toolStrip.Items.Add(new ToolStripButton("Print", null, (sender, e) => PrintDialog()));
            var toolbar = new Panel { Name = "toolbarPanel", Dock = DockStyle.Top, Height = 28 };
            toolbar.Controls.Add(toolStrip);

            Controls.Add(_page);
            Controls.Add(toolbar);
        }

        /// <summary>
        /// Raised when a refresh has shown the report (or failed to).
        /// </summary>
        public event EventHandler<RenderingCompleteEventArgs> RenderingComplete;

        public LocalReport LocalReport { get; }

        /// <summary>
        /// Only stored: the stub always renders LocalReport, whereas the library's Remote mode
        /// shows the server report.
        /// </summary>
        public ProcessingMode ProcessingMode { get; set; }

        /// <summary>
        /// Only stored: this toolbar has no export button for it to show or hide.
        /// </summary>
        public bool ShowExportButton { get; set; }

        public DisplayMode DisplayMode { get; private set; }

        public ZoomMode ZoomMode
        {
            get { return _zoomMode; }
            set
            {
                _zoomMode = value;
                ApplyZoom();
            }
        }

        public int ZoomPercent
        {
            get { return _zoomPercent; }
            set
            {
                _zoomPercent = value;
                ApplyZoom();
            }
        }

        public void SetDisplayMode(DisplayMode mode)
        {
            // The stub only records the mode and keeps the plain-text view; the library switches
            // to a print-layout preview.
            DisplayMode = mode;
        }

        /// <summary>
        /// Empties the view.
        /// </summary>
        public void Clear()
        {
            _lines = new List<string>();
            _page.Text = string.Empty;
        }

        /// <summary>
        /// Takes the page settings of the report's definition again.
        /// </summary>
        public void ResetPageSettings()
        {
            _pageSettings = LocalReport.HasDefinition ? LocalReport.GetDefaultPageSettings() : null;
        }

        /// <summary>
        /// Renders the report from its data sources and shows it; an error is shown in its place.
        /// </summary>
        public void RefreshReport()
        {
            // Runs synchronously, raising RenderingComplete before returning; the library
            // processes the report in the background.
            try
            {
                _lines = LocalReport.HasDefinition ? LocalReport.RenderLines() : new List<string>();
            }
            catch (Exception e)
            {
                _lines = new List<string> { "An error occurred during local report processing.", e.Message };
            }
            _page.Lines = _lines.ToArray();
            RenderingComplete?.Invoke(this, new RenderingCompleteEventArgs());
        }

        /// <summary>
        /// Asks for a printer and prints the shown report.
        /// </summary>
        public DialogResult PrintDialog()
        {
            using (var document = new PrintDocument())
            using (var dialog = new PrintDialog { Document = document, UseEXDialog = true })
            {
                if (_pageSettings != null)
                {
                    document.DefaultPageSettings.PaperSize = _pageSettings.PaperSize;
                    document.DefaultPageSettings.Landscape = _pageSettings.IsLandscape;
                    document.DefaultPageSettings.Margins = _pageSettings.Margins;
                }

                var result = dialog.ShowDialog(this);
                if (result != DialogResult.OK)
                {
                    return result;
                }

                var next = 0;
                using (var font = new Font("Courier New", BaseFontSize))
                {
                    document.PrintPage += (sender, e) =>
                    {
                        var lineHeight = font.GetHeight(e.Graphics);
                        var y = (float)e.MarginBounds.Top;
                        while (next < _lines.Count && y + lineHeight <= e.MarginBounds.Bottom)
                        {
                            e.Graphics.DrawString(_lines[next], font, Brushes.Black, e.MarginBounds.Left, y);
                            y += lineHeight;
                            next++;
                        }
                        e.HasMorePages = next < _lines.Count;
                    };
                    document.Print();
                }
                return result;
            }
        }

        private void ApplyZoom()
        {
            // PageWidth and FullPage keep the base font size; the library scales the page to fit
            // the control's width or whole area instead.
            var size = _zoomMode == ZoomMode.Percent ? BaseFontSize * _zoomPercent / 100f : BaseFontSize;
            _page.Font = new Font("Courier New", Math.Max(1f, size));
        }
    }
}
