// Stand-in for Aspose.Words, which needs a paid licence and is not used here: a small replacement of just the
// members that DOCXMigrator calls. A document is read from a .docx with DocumentFormat.OpenXml (its paragraphs'
// text and explicit page breaks) and its text is written in the format asked: plain text, an HTML page, that page
// in an MHTML archive (through MimeKit), RTF, a small PDF or PostScript file, a .docx or .docm, or an image a page
// drawn with System.Drawing. Xps, OpenXps, Emf, Epub, Doc and Odt are stand-ins that get the plain text.
// License.SetLicense always refuses: the program runs as the evaluation copy.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using Aspose.Words.Saving;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using W = DocumentFormat.OpenXml.Wordprocessing;

namespace Aspose.Words
{
    public class License
    {
        public void SetLicense(Stream stream)
        {
            // Every call throws here, whatever the stream holds, unlike Aspose.Words, where
            // SetLicense applies a valid licence and throws only for a bad one.
            throw new InvalidOperationException("No licence can be set: this replacement runs as the evaluation copy.");
        }
    }

    public enum SaveFormat
    {
        Text, Html, Mhtml, Rtf, Pdf, Ps, Docx, Docm, Doc, Odt, Xps, OpenXps, Emf, Epub, Png, Jpeg, Gif, Bmp, Tiff
    }

    public enum HeaderFooterType
    {
        HeaderPrimary, HeaderFirst, HeaderEven
    }

    public class Node
    {
        internal List<Node> ChildNodes = new List<Node>();

        public Document Document { get; internal set; }

        public Node AppendChild(Node newChild)
        {
            ChildNodes.Add(newChild);
            return newChild;
        }

        public Node Clone(bool isCloneChildren)
        {
            Node clone = (Node)MemberwiseClone();
            clone.ChildNodes = isCloneChildren ? ChildNodes.Select(child => child.Clone(true)).ToList() : new List<Node>();
            return clone;
        }

        internal virtual string GetText()
        {
            return string.Concat(ChildNodes.Select(child => child.GetText()));
        }
    }

    public class Paragraph : Node
    {
        internal string Text = string.Empty;
        internal bool StartsPage;

        public Paragraph(Document doc)
        {
            Document = doc;
        }

        internal override string GetText()
        {
            return Text + base.GetText();
        }
    }

    public class HeaderFooter : Node
    {
        internal HeaderFooterType HeaderFooterType;

        public HeaderFooter(Document doc, HeaderFooterType headerFooterType)
        {
            Document = doc;
            HeaderFooterType = headerFooterType;
        }
    }

    public class HeaderFooterCollection
    {
        internal List<HeaderFooter> Items = new List<HeaderFooter>();

        public HeaderFooter this[HeaderFooterType headerFooterType]
        {
            get { return Items.FirstOrDefault(item => item.HeaderFooterType == headerFooterType); }
        }

        public void Add(HeaderFooter headerFooter)
        {
            Items.Add(headerFooter);
        }
    }

    public class Section : Node
    {
        internal List<Paragraph> Body = new List<Paragraph>();

        public Section(Document doc)
        {
            Document = doc;
            HeadersFooters = new HeaderFooterCollection();
        }

        public HeaderFooterCollection HeadersFooters { get; private set; }
    }

    public class Document : Node
    {
        public List<Section> Sections = new List<Section>();

        /// <summary>
        /// Reads the paragraphs of a .docx; a file that is not a Word document throws.
        /// </summary>
        public Document(string fileName)
        {
            // Only the .docx paragraph text, tabs and explicit page breaks are read, all into one
            // section; Aspose.Words also loads other formats and keeps formatting, tables, images,
            // headers and the section layout.
            Document = this;
            Section section = new Section(this);
            using (WordprocessingDocument package = WordprocessingDocument.Open(fileName, false))
            {
                foreach (W.Paragraph source in package.MainDocumentPart.Document.Body.Descendants<W.Paragraph>())
                {
                    Paragraph paragraph = new Paragraph(this);
                    section.Body.Add(paragraph);
                    foreach (OpenXmlElement element in source.Descendants())
                    {
                        if (element is W.Text)
                            paragraph.Text += element.InnerText;
                        else if (element is W.TabChar)
                            paragraph.Text += "\t";
                        else if (element is W.Break && ((W.Break)element).Type != null && ((W.Break)element).Type.Value == W.BreakValues.Page)
                        {
                            paragraph = new Paragraph(this) { StartsPage = true };
                            section.Body.Add(paragraph);
                        }
                    }
                }
            }
            Sections.Add(section);
        }

        /// <summary>
        /// Counts 1 plus the explicit page breaks, while Aspose.Words lays the document out and
        /// counts the pages that text flow gives; a long document with no breaks gives 1 here.
        /// </summary>
        public int PageCount
        {
            get { return 1 + Sections.Sum(section => section.Body.Count(paragraph => paragraph.StartsPage)); }
        }

        public void Save(string fileName, SaveFormat saveFormat)
        {
            List<List<string>> pages = GetPages();
            WritePages(fileName, saveFormat, IsImage(saveFormat) ? pages.GetRange(0, 1) : pages);
        }

        /// <summary>
        /// Saves in the options' format; an image format with a page set writes one file a page, named by the callback.
        /// </summary>
        public void Save(string fileName, SaveOptions saveOptions)
        {
            ImageSaveOptions imageOptions = saveOptions as ImageSaveOptions;
            if (imageOptions == null || imageOptions.PageSet == null)
            {
                Save(fileName, saveOptions.SaveFormat);
                return;
            }
            List<List<string>> pages = GetPages();
            foreach (PageRange range in imageOptions.PageSet.Ranges)
            {
                for (int index = range.From; index <= Math.Min(range.To, pages.Count - 1); index++)
                {
                    PageSavingArgs args = new PageSavingArgs { PageIndex = index, PageFileName = fileName };
                    if (imageOptions.PageSavingCallback != null)
                        imageOptions.PageSavingCallback.PageSaving(args);
                    WritePages(args.PageFileName, saveOptions.SaveFormat, pages.GetRange(index, 1));
                }
            }
        }

        /// <summary>
        /// The lines of each page: the headers' text, then the paragraphs.
        /// </summary>
        private List<List<string>> GetPages()
        {
            List<List<string>> pages = new List<List<string>>();
            foreach (Section section in Sections)
            {
                List<string> headers = section.HeadersFooters.Items.Select(header => header.GetText()).Where(text => text.Length > 0).Distinct().ToList();
                List<string> page = null;
                foreach (Paragraph paragraph in section.Body)
                {
                    if (page == null || paragraph.StartsPage)
                    {
                        page = new List<string>(headers);
                        pages.Add(page);
                    }
                    page.Add(paragraph.GetText());
                }
            }
            if (pages.Count == 0)
                pages.Add(new List<string>());
            return pages;
        }

        private static bool IsImage(SaveFormat saveFormat)
        {
            return saveFormat >= SaveFormat.Png;
        }

        private static void WritePages(string fileName, SaveFormat saveFormat, List<List<string>> pages)
        {
            int iFolderEnd = fileName.LastIndexOfAny(new char[] { '\\', '/' });
            if (iFolderEnd > 0)
                Directory.CreateDirectory(fileName.Substring(0, iFolderEnd));

            switch (saveFormat)
            {
                case SaveFormat.Html:
                    File.WriteAllText(fileName, ToHtml(pages), Encoding.UTF8);
                    break;
                case SaveFormat.Mhtml:
                    MimeKit.MimeMessage archive = new MimeKit.MimeMessage { Body = new MimeKit.MultipartRelated { new MimeKit.TextPart("html") { Text = ToHtml(pages) } } };
                    archive.WriteTo(fileName);
                    break;
                case SaveFormat.Rtf:
                    File.WriteAllText(fileName, ToRtf(pages), Encoding.ASCII);
                    break;
                case SaveFormat.Pdf:
                    File.WriteAllBytes(fileName, ToPdf(pages));
                    break;
                case SaveFormat.Ps:
                    File.WriteAllText(fileName, ToPostScript(pages), Encoding.GetEncoding("ISO-8859-1"));
                    break;
                case SaveFormat.Docx:
                case SaveFormat.Docm:
                    WriteDocx(fileName, pages, saveFormat == SaveFormat.Docm ? WordprocessingDocumentType.MacroEnabledDocument : WordprocessingDocumentType.Document);
                    break;
                case SaveFormat.Png:
                case SaveFormat.Jpeg:
                case SaveFormat.Gif:
                case SaveFormat.Bmp:
                case SaveFormat.Tiff:
                    WriteImage(fileName, saveFormat, pages[0]);
                    break;
                // Doc, Odt, Xps, OpenXps, Emf and Epub land here and are written as UTF-8 text
                // with form feeds between pages, not in their own formats as Aspose.Words writes
                // them.
                default:
                    File.WriteAllText(fileName, string.Join("\r\n\f", pages.Select(page => string.Join("\r\n", page))), Encoding.UTF8);
                    break;
            }
        }

        private static string ToHtml(List<List<string>> pages)
        {
            StringBuilder html = new StringBuilder("<!DOCTYPE html>\n<html>\n<head><meta charset=\"utf-8\"></head>\n<body>\n");
            for (int index = 0; index < pages.Count; index++)
            {
                if (index > 0)
                    html.Append("<hr style=\"page-break-before: always\">\n");
                foreach (string line in pages[index])
                    html.Append("<p>").Append(WebUtility.HtmlEncode(line)).Append("</p>\n");
            }
            return html.Append("</body>\n</html>\n").ToString();
        }

        private static string ToRtf(List<List<string>> pages)
        {
            StringBuilder rtf = new StringBuilder(@"{\rtf1\ansi\ansicpg1252\deff0{\fonttbl{\f0 Arial;}}\f0\fs22 ");
            for (int index = 0; index < pages.Count; index++)
            {
                if (index > 0)
                    rtf.Append(@"\page ");
                foreach (string line in pages[index])
                {
                    foreach (char c in line)
                    {
                        if (c == '\\' || c == '{' || c == '}')
                            rtf.Append('\\').Append(c);
                        else if (c == '\t')
                            rtf.Append(@"\tab ");
                        else if (c > 127)
                            rtf.Append(@"\u").Append((int)(short)c).Append('?');
                        else
                            rtf.Append(c);
                    }
                    rtf.Append("\\par\r\n");
                }
            }
            return rtf.Append('}').ToString();
        }

        private static byte[] ToPdf(List<List<string>> pages)
        {
            Encoding latin1 = Encoding.GetEncoding("ISO-8859-1");
            List<string> objects = new List<string>();
            objects.Add("<< /Type /Catalog /Pages 2 0 R >>");
            objects.Add("<< /Type /Pages /Kids [" + string.Join(" ", pages.Select((page, index) => (4 + 2 * index) + " 0 R")) + "] /Count " + pages.Count + " >>");
            objects.Add("<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica /Encoding /WinAnsiEncoding >>");
            for (int index = 0; index < pages.Count; index++)
            {
                StringBuilder content = new StringBuilder("BT /F1 11 Tf 14 TL 56 786 Td\n");
                foreach (string line in pages[index].SelectMany(paragraph => Wrap(paragraph, 90)))
                    content.Append('(').Append(ToStringLiteral(line)).Append(") Tj T*\n");
                content.Append("ET");
                objects.Add("<< /Type /Page /Parent 2 0 R /MediaBox [0 0 612 842] /Resources << /Font << /F1 3 0 R >> >> /Contents " + (5 + 2 * index) + " 0 R >>");
                objects.Add("<< /Length " + latin1.GetByteCount(content.ToString()) + " >>\nstream\n" + content + "\nendstream");
            }

            StringBuilder pdf = new StringBuilder("%PDF-1.4\n");
            List<int> offsets = new List<int>();
            for (int index = 0; index < objects.Count; index++)
            {
                offsets.Add(latin1.GetByteCount(pdf.ToString()));
                pdf.Append(index + 1).Append(" 0 obj\n").Append(objects[index]).Append("\nendobj\n");
            }
            int xref = latin1.GetByteCount(pdf.ToString());
            pdf.Append("xref\n0 ").Append(objects.Count + 1).Append("\n0000000000 65535 f \n");
            foreach (int offset in offsets)
                pdf.Append(offset.ToString("D10")).Append(" 00000 n \n");
            pdf.Append("trailer\n<< /Size ").Append(objects.Count + 1).Append(" /Root 1 0 R >>\nstartxref\n").Append(xref).Append("\n%%EOF\n");
            return latin1.GetBytes(pdf.ToString());
        }

        private static string ToPostScript(List<List<string>> pages)
        {
            StringBuilder ps = new StringBuilder("%!PS-Adobe-3.0\n%%Pages: " + pages.Count + "\n");
            foreach (List<string> page in pages)
            {
                ps.Append("/Helvetica findfont 11 scalefont setfont\n");
                int y = 786;
                foreach (string line in page.SelectMany(paragraph => Wrap(paragraph, 90)))
                {
                    ps.Append("56 ").Append(y).Append(" moveto (").Append(ToStringLiteral(line)).Append(") show\n");
                    y -= 14;
                }
                ps.Append("showpage\n");
            }
            return ps.Append("%%EOF\n").ToString();
        }

        /// <summary>
        /// The line as the text of a string in PDF and PostScript, which write strings alike.
        /// </summary>
        private static string ToStringLiteral(string line)
        {
            return line.Replace("\\", "\\\\").Replace("(", "\\(").Replace(")", "\\)").Replace("\t", "    ");
        }

        private static IEnumerable<string> Wrap(string paragraph, int width)
        {
            string line = string.Empty;
            foreach (string word in paragraph.Split(' '))
            {
                if (line.Length > 0 && line.Length + 1 + word.Length > width)
                {
                    yield return line;
                    line = word;
                }
                else
                    line = line.Length > 0 ? line + " " + word : word;
            }
            yield return line;
        }

        private static void WriteDocx(string fileName, List<List<string>> pages, WordprocessingDocumentType documentType)
        {
            using (WordprocessingDocument package = WordprocessingDocument.Create(fileName, documentType))
            {
                W.Body body = new W.Body();
                for (int index = 0; index < pages.Count; index++)
                {
                    if (index > 0)
                        body.Append(new W.Paragraph(new W.Run(new W.Break { Type = W.BreakValues.Page })));
                    foreach (string line in pages[index])
                        body.Append(new W.Paragraph(new W.Run(new W.Text(line) { Space = SpaceProcessingModeValues.Preserve })));
                }
                package.AddMainDocumentPart().Document = new W.Document(body);
            }
        }

        private static void WriteImage(string fileName, SaveFormat saveFormat, List<string> page)
        {
            ImageFormat[] imageFormats = { ImageFormat.Png, ImageFormat.Jpeg, ImageFormat.Gif, ImageFormat.Bmp, ImageFormat.Tiff };
            using (Bitmap bitmap = new Bitmap(794, 1123))
            using (Graphics graphics = Graphics.FromImage(bitmap))
            using (Font font = new Font(FontFamily.GenericSansSerif, 12))
            {
                graphics.Clear(Color.White);
                graphics.DrawString(string.Join("\n", page), font, Brushes.Black, new RectangleF(72, 72, 650, 980));
                //Through a managed stream, so that MONO_IOMAP maps the path as for every other file.
                using (FileStream stream = File.Create(fileName))
                    bitmap.Save(stream, imageFormats[saveFormat - SaveFormat.Png]);
            }
        }
    }
}

namespace Aspose.Words.Saving
{
    public abstract class SaveOptions
    {
        public virtual SaveFormat SaveFormat { get; set; }
    }

    public class ImageSaveOptions : SaveOptions
    {
        public ImageSaveOptions(SaveFormat saveFormat)
        {
            SaveFormat = saveFormat;
        }

        public PageSet PageSet { get; set; }

        public IPageSavingCallback PageSavingCallback { get; set; }
    }

    public enum OoxmlCompliance
    {
        Iso29500_2008_Strict
    }

    public class OoxmlSaveOptions : SaveOptions
    {
        public OoxmlSaveOptions()
        {
            SaveFormat = SaveFormat.Docx;
        }

        /// <summary>
        /// Compliance is stored but never read: Save writes the same .docx whatever it holds, while
        /// Aspose.Words writes Strict OOXML for Iso29500_2008_Strict.
        /// </summary>
        public OoxmlCompliance Compliance { get; set; }
    }

    public class PageRange
    {
        internal int From;
        internal int To;

        public PageRange(int from, int to)
        {
            From = from;
            To = to;
        }
    }

    public class PageSet
    {
        internal PageRange[] Ranges;

        public PageSet(params PageRange[] ranges)
        {
            Ranges = ranges;
        }
    }

    public class PageSavingArgs
    {
        public int PageIndex { get; internal set; }

        public string PageFileName { get; set; }
    }

    public interface IPageSavingCallback
    {
        void PageSaving(PageSavingArgs args);
    }
}

namespace Aspose.Words.Drawing
{
    public enum ShapeType { TextPlainText }
    public enum RelativeHorizontalPosition { Page }
    public enum RelativeVerticalPosition { Page }
    public enum WrapType { None }
    public enum VerticalAlignment { Center }
    public enum HorizontalAlignment { Center }

    public class TextPath
    {
        public string Text { get; set; }
        public string FontFamily { get; set; }
    }

    public class Fill
    {
        public Color Color { get; set; }
    }

    /// <summary>
    /// Size, fill, stroke, rotation, wrap and alignment are only stored, and Save writes just
    /// TextPath.Text as a line of text, unlike Aspose.Words, which draws the shape.
    /// </summary>
    public class Shape : Node
    {
        public Shape(Document doc, ShapeType shapeType)
        {
            Document = doc;
            TextPath = new TextPath();
            Fill = new Fill();
        }

        public string Name { get; set; }
        public TextPath TextPath { get; private set; }
        public Fill Fill { get; private set; }
        public double Width { get; set; }
        public double Height { get; set; }
        public double Rotation { get; set; }
        public Color StrokeColor { get; set; }
        public RelativeHorizontalPosition RelativeHorizontalPosition { get; set; }
        public RelativeVerticalPosition RelativeVerticalPosition { get; set; }
        public WrapType WrapType { get; set; }
        public VerticalAlignment VerticalAlignment { get; set; }
        public HorizontalAlignment HorizontalAlignment { get; set; }

        internal override string GetText()
        {
            return TextPath.Text;
        }
    }
}

namespace Aspose.Words.Lists
{
}

namespace Aspose.Words.Layout
{
}
