// Stands in for the ViewPro report-preview ActiveX control (AxVIEWPR32Lib.AxViewPro), with the members the
// reports call. It keeps each page's text, lines and erased areas (in twips), paints the current page at Zoom,
// writes one page to a file and reads it back (ExportPage/ImportPage; a text file of the draw calls, whatever
// the extension), and prints through System.Drawing.Printing, or to PNG files in PrintFolder where no printer is.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Printing;
using System.Globalization;
using System.IO;
using System.Text;
using System.Windows.Forms;
using VIEWPR32Lib;

namespace AxVIEWPR32Lib
{
    public class AxViewPro : ScrollableControl, ISupportInitialize
    {
        const string PageHeader = "VIEWPRO-PAGE 1";
        const int Margin = 360;           // twips between the paper edge and x=0, y=0
        static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

        class Attributes
        {
            public enumFontName FontName;
            public short FontSize = 8;
            public bool FontBold;
            public Color ForeColor = Color.Black;
            public enumObjectAlign ObjectAlign;
            public Attributes Copy() { return (Attributes)MemberwiseClone(); }
        }

        readonly List<List<string>> pages = new List<List<string>>();
        readonly Stack<Attributes> saved = new Stack<Attributes>();
        Attributes attr = new Attributes();
        short currentPage = 1;
        short zoom = 100;

        /// <summary>Folder of the PNG files written by a print where no printer is installed.</summary>
        static readonly string PrintFolder = Path.Combine(Application.StartupPath, "TEMP");

        public AxViewPro()
        {
            AutoScroll = true;
            BackColor = Color.Gray;
            DoubleBuffered = true;
            pages.Add(new List<string>());
        }

        public AxHost.State OcxState { get; set; }
        public enumOrientation Orientation { get; set; }
        public new Color ForeColor { get { return attr.ForeColor; } set { attr.ForeColor = value; } }
        public enumFontName FontName { get { return attr.FontName; } set { attr.FontName = value; } }
        public bool FontBold { get { return attr.FontBold; } set { attr.FontBold = value; } }
        public short FontSize { get { return attr.FontSize; } set { attr.FontSize = value; } }
        public enumObjectAlign ObjectAlign { get { return attr.ObjectAlign; } set { attr.ObjectAlign = value; } }
        public short TotalPages { get { return (short)pages.Count; } }

        public short CurrentPage
        {
            get { return currentPage; }
            set { currentPage = (short)Math.Max(1, Math.Min((int)value, pages.Count)); Invalidate(); }
        }

        /// <summary>Percent of the real size (the report window offers 30 to 200).</summary>
        public short Zoom
        {
            get { return zoom; }
            set { zoom = value; Preview(); }
        }

        /// <summary>1 shows the current page, 2 prints every page; other values do nothing.</summary>
        public enumAction Action
        {
            set
            {
                if ((int)value == 1) Preview();
                if ((int)value == 2) PrintDoc();
            }
        }

        public void BeginInit() { SuspendLayout(); }
        public void EndInit() { ResumeLayout(false); }

        /// <summary>A new document of one empty page; the drawing attributes carry over.</summary>
        public void StartDoc()
        {
            pages.Clear();
            pages.Add(new List<string>());
            currentPage = 1;
        }

        public void EndDoc() { Invalidate(); }

        public void NewPage() { pages.Add(new List<string>()); }

        public void SaveAttributes() { saved.Push(attr.Copy()); }

        /// <summary>Back to the last saved attributes; with none saved the current ones stay.</summary>
        public void RestoreAttributes()
        {
            if (saved.Count > 0)
                attr = saved.Pop();
        }

        public void DrawText(int x, int y, string text)
        {
            Last.Add(string.Join("\t", "T", I(x), I(y), I((int)attr.FontName), I(attr.FontSize), attr.FontBold ? "1" : "0",
                I(attr.ForeColor.ToArgb()), I((int)attr.ObjectAlign), Escape(text ?? "")));
        }

        public void DrawLine2(int x1, int y1, int x2, int y2)
        {
            Last.Add(string.Join("\t", "L", I(x1), I(y1), I(x2), I(y2), I(attr.ForeColor.ToArgb())));
        }

        public void EraseArea(int x, int y, int width, int height)
        {
            Last.Add(string.Join("\t", "E", I(x), I(y), I(width), I(height)));
        }

        /// <summary>Writes page number `page` (1 = first) of the document to `file`.</summary>
        public void ExportPage(string file, short page)
        {
            List<string> lines = new List<string> { PageHeader };
            lines.AddRange(pages[page - 1]);
            File.WriteAllLines(file, lines.ToArray(), Encoding.UTF8);
        }

        /// <summary>Draws the calls kept in a file written by ExportPage onto the last page.</summary>
        public void ImportPage(string file)
        {
            string[] lines = File.ReadAllLines(file, Encoding.UTF8);
            if (lines.Length == 0 || lines[0] != PageHeader)
                throw new InvalidDataException("Not a ViewPro page file: " + file);
            for (int i = 1; i < lines.Length; i++)
                Last.Add(lines[i]);
        }

        /// <summary>Repaints the control with the current page at Zoom.</summary>
        public void Preview()
        {
            Size paper = PaperTwips();
            float scale = Scale100 * zoom / 100f;
            AutoScrollMinSize = new Size((int)(paper.Width * scale) + 20, (int)(paper.Height * scale) + 20);
            Invalidate();
        }

        /// <summary>The texts drawn on a page (1 = first), in drawing order.</summary>
        public string[] PageTexts(short page)
        {
            List<string> texts = new List<string>();
            foreach (string op in pages[page - 1])
                if (op.StartsWith("T\t"))
                    texts.Add(Unescape(op.Split('\t')[8]));
            return texts.ToArray();
        }

        /// <summary>Draws page `page` on g, whose units become twips scaled by `scale` pixels per twip.</summary>
        void RenderPage(Graphics g, short page, float scale, PointF origin)
        {
            GraphicsState state = g.Save();
            g.TranslateTransform(origin.X, origin.Y);
            g.ScaleTransform(scale, scale);
            Size paper = PaperTwips();
            g.FillRectangle(Brushes.White, 0, 0, paper.Width, paper.Height);
            g.IntersectClip(new Rectangle(Point.Empty, paper));
            g.TranslateTransform(Margin, Margin);
            foreach (string op in pages[page - 1])
            {
                string[] f = op.Split('\t');
                switch (f[0])
                {
                    case "T":
                        FontStyle style = f[5] == "1" ? FontStyle.Bold : FontStyle.Regular;
                        string family = N(f[3]) == 1 ? "Courier New" : "Arial";
                        using (Font font = new Font(family, N(f[4]) * 20f, style, GraphicsUnit.Pixel))
                        using (Brush brush = new SolidBrush(Color.FromArgb(N(f[6]))))
                        {
                            string text = Unescape(f[8]);
                            float x = N(f[1]);
                            if (N(f[7]) == 1)
                                x -= g.MeasureString(text, font).Width;
                            g.DrawString(text, font, brush, x, N(f[2]));
                        }
                        break;
                    case "L":
                        using (Pen pen = new Pen(Color.FromArgb(N(f[5])), 1f / scale))
                            g.DrawLine(pen, N(f[1]), N(f[2]), N(f[3]), N(f[4]));
                        break;
                    case "E":
                        g.FillRectangle(Brushes.White, N(f[1]), N(f[2]), N(f[3]), N(f[4]));
                        break;
                }
            }
            g.Restore(state);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            float scale = Scale100 * zoom / 100f;
            RenderPage(e.Graphics, currentPage, scale, new PointF(AutoScrollPosition.X + 10, AutoScrollPosition.Y + 10));
        }

        /// <summary>Sends every page to the default printer; where there is none, writes one PNG per page.</summary>
        void PrintDoc()
        {
            if (PrinterSettings.InstalledPrinters.Count > 0)
            {
                short page = 1;
                PrintDocument doc = new PrintDocument();
                doc.PrintPage += delegate(object s, PrintPageEventArgs e)
                {
                    // Each page goes to the paper as a 150 dpi picture (page units are hundredths of an
                    // inch), turned a quarter when landscape: Mono prints on portrait paper only, and
                    // scales text drawn on the page itself wrongly.
                    const float perInch = 100f;
                    using (Bitmap bmp = PageBitmap(page, 150f / 1440f))
                    {
                        if (Orientation == enumOrientation.ORIENT_LANDSCAPE)
                            bmp.RotateFlip(RotateFlipType.Rotate90FlipNone);
                        e.Graphics.DrawImage(bmp, 0, 0, bmp.Width * perInch / 150f, bmp.Height * perInch / 150f);
                    }
                    e.HasMorePages = ++page <= pages.Count;
                };
                doc.Print();
                return;
            }
            Directory.CreateDirectory(PrintFolder);
            string stamp = DateTime.Now.ToString("yyyyMMdd_HHmmss", Inv);
            for (short p = 1; p <= pages.Count; p++)
                using (Bitmap bmp = PageBitmap(p, Scale100))
                    bmp.Save(Path.Combine(PrintFolder, "ViewPro_" + stamp + "_" + p + ".png"), System.Drawing.Imaging.ImageFormat.Png);
        }

        /// <summary>Page `page` drawn on a bitmap of the paper's size at `scale` pixels per twip.</summary>
        Bitmap PageBitmap(short page, float scale)
        {
            Size paper = PaperTwips();
            Bitmap bmp = new Bitmap((int)(paper.Width * scale), (int)(paper.Height * scale));
            using (Graphics g = Graphics.FromImage(bmp))
                RenderPage(g, page, scale, PointF.Empty);
            return bmp;
        }

        // Pixels per twip at 100%, on a 96 dpi screen.
        const float Scale100 = 96f / 1440f;

        Size PaperTwips()
        {
            return Orientation == enumOrientation.ORIENT_LANDSCAPE ? new Size(15840, 12240) : new Size(12240, 15840);
        }

        List<string> Last { get { return pages[pages.Count - 1]; } }

        static string I(int value) { return value.ToString(Inv); }
        static int N(string value) { return int.Parse(value, Inv); }

        static string Escape(string text)
        {
            return text.Replace("\\", "\\\\").Replace("\t", "\\t").Replace("\r", "\\r").Replace("\n", "\\n");
        }

        static string Unescape(string text)
        {
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < text.Length; i++)
            {
                if (text[i] == '\\' && i + 1 < text.Length)
                {
                    char c = text[++i];
                    sb.Append(c == 't' ? '\t' : c == 'r' ? '\r' : c == 'n' ? '\n' : c);
                }
                else
                    sb.Append(text[i]);
            }
            return sb.ToString();
        }
    }
}
