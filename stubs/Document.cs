// Stand-in for the Aspose.PDF library: only the members that DotnetCompressPDF calls, handing the
// work on to PDFsharp. Not Aspose's code; its licence is always refused.
using System;
using System.Collections.Generic;
using System.IO;
using PdfSharp.Drawing;
using PdfSharp.Pdf;
using PdfSharp.Pdf.IO;
using PdfSharp.Pdf.Security;

namespace Aspose.Pdf
{
    public class License
    {
        public void SetLicense(string path)
        {
            // Aspose.PDF reads the licence file at this path and throws only when that file is
            // missing or not valid. This stub throws for every path, whatever the file holds.
            throw new InvalidOperationException("The licence is refused: this stand-in for Aspose.PDF accepts no licence (" + path + ").");
        }
    }

    public enum CryptoAlgorithm { AESx256 }

    public enum SaveFormat { Pdf }

    public enum HorizontalAlignment { None, Center }

    public enum VerticalAlignment { None, Center }

    public partial class Document
    {
        internal readonly PdfDocument Pdf;
        internal readonly string Path = "", Password = "";
        private readonly Dictionary<Image, XImage> images = new Dictionary<Image, XImage>();

        public Document()
        {
            Pdf = new PdfDocument();
            Pages = new PageCollection(this);
        }

        public Document(string path, string password)
        {
            Path = path;
            Password = password;
            try
            {
                Pdf = PdfReader.Open(path, password, PdfDocumentOpenMode.Modify);
            }
            catch (PdfReaderException)
            {
                // PDFsharp modifies no document opened with the user password alone: copy its pages.
                PdfDocument source = PdfReader.Open(path, password, PdfDocumentOpenMode.Import);
                Pdf = new PdfDocument();
                foreach (PdfPage page in source.Pages)
                {
                    Pdf.AddPage(page);
                }
            }
            Pages = new PageCollection(this);
        }

        public PageCollection Pages { get; }

        /// <summary>
        /// The algorithm argument is ignored, and PDFsharp's V5 handler, which is AES-256, is
        /// always set. Of the permission flags, only the values 4, 8, 16, 32, 256, 1024 and 2048
        /// are read, and every other bit is dropped.
        /// </summary>
        public void Encrypt(string userPassword, string ownerPassword, int permissions, CryptoAlgorithm algorithm)
        {
            PdfSecuritySettings security = Pdf.SecuritySettings;
            security.UserPassword = userPassword;
            security.OwnerPassword = ownerPassword;
            security.PermitPrint = (permissions & 4) != 0;
            security.PermitModifyDocument = (permissions & 8) != 0;
            security.PermitExtractContent = (permissions & 16) != 0;
            security.PermitAnnotations = (permissions & 32) != 0;
            security.PermitFormsFill = (permissions & 256) != 0;
            security.PermitAssembleDocument = (permissions & 1024) != 0;
            security.PermitFullQualityPrint = (permissions & 2048) != 0;
            Pdf.SecurityHandler.SetEncryptionToV5();
        }

        public void Save(string path)
        {
            Save(path, SaveFormat.Pdf);
        }

        public void Save(string path, SaveFormat format)
        {
            DrawParagraphs();
            Pdf.Save(path);
        }

        // Each paragraph is drawn once, onto the page's content.
        private void DrawParagraphs()
        {
            for (int number = 1; number <= Pages.Count; number++)
            {
                foreach (Image image in Pages[number].Paragraphs)
                {
                    Draw(Pages[number], image);
                }
                Pages[number].Paragraphs.Clear();
            }
        }

        private void Draw(Page page, Image image)
        {
            XImage picture;
            if (!images.TryGetValue(image, out picture))
            {
                image.ImageStream.Position = 0;
                picture = XImage.FromStream(image.ImageStream);
                images[image] = picture;
            }
            MarginInfo margin = page.PageInfo.Margin;
            double pageWidth = page.Pdf.Width.Point, pageHeight = page.Pdf.Height.Point;
            double scale = Math.Min(1, Math.Min((pageWidth - margin.Left - margin.Right) / picture.PixelWidth,
                (pageHeight - margin.Top - margin.Bottom) / picture.PixelHeight));
            double width = picture.PixelWidth * scale, height = picture.PixelHeight * scale;
            double x = image.HorizontalAlignment == HorizontalAlignment.Center ? (pageWidth - width) / 2 : margin.Left;
            double y = image.VerticalAlignment == VerticalAlignment.Center ? (pageHeight - height) / 2 : margin.Top;
            using (XGraphics graphics = XGraphics.FromPdfPage(page.Pdf, XGraphicsPdfPageOptions.Append))
            {
                graphics.DrawImage(picture, x, y, width, height);
            }
        }
    }

    public class PageCollection
    {
        private readonly Document document;
        private readonly List<Page> pages = new List<Page>();

        internal PageCollection(Document document)
        {
            this.document = document;
            foreach (PdfPage page in document.Pdf.Pages)
            {
                pages.Add(new Page(document, page, pages.Count + 1));
            }
        }

        public int Count => pages.Count;

        public Page this[int number] => pages[number - 1];

        public Page Add()
        {
            Page page = new Page(document, document.Pdf.AddPage(), pages.Count + 1);
            pages.Add(page);
            return page;
        }
    }

    public class Page
    {
        internal readonly Document Document;
        internal readonly PdfPage Pdf;
        internal readonly int Number;

        internal Page(Document document, PdfPage page, int number)
        {
            Document = document;
            Pdf = page;
            Number = number;
        }

        public PageInfo PageInfo { get; } = new PageInfo();

        public List<Image> Paragraphs { get; } = new List<Image>();

        /// <summary>
        /// Aspose.PDF's CropBox can also be read, but this stub only lets it be set.
        /// </summary>
        public Rectangle CropBox
        {
            set
            {
                Pdf.CropBox = new PdfRectangle(new XPoint(value.LLX, value.LLY), new XPoint(value.URX, value.URY));
            }
        }

        public void SetPageSize(double width, double height)
        {
            Pdf.Width = XUnit.FromPoint(width);
            Pdf.Height = XUnit.FromPoint(height);
        }
    }

    public class PageInfo
    {
        public MarginInfo Margin { get; } = new MarginInfo();
    }

    public class MarginInfo
    {
        public double Left { get; set; }
        public double Right { get; set; }
        public double Top { get; set; }
        public double Bottom { get; set; }
    }

    public class Rectangle
    {
        public Rectangle(double llx, double lly, double urx, double ury)
        {
            LLX = llx;
            LLY = lly;
            URX = urx;
            URY = ury;
        }

        public double LLX { get; }
        public double LLY { get; }
        public double URX { get; }
        public double URY { get; }
    }

    public class Image
    {
        public Stream ImageStream { get; set; }
        public HorizontalAlignment HorizontalAlignment { get; set; }
        public VerticalAlignment VerticalAlignment { get; set; }
        /// <summary>
        /// This value is stored but never read by the stub, so every image is drawn the same way
        /// whatever it is set to.
        /// </summary>
        public bool IsInLineParagraph { get; set; }
    }
}
