/*
 * Runs the built program with task 1 on PDFs made by Pdfs, then checks the result by opening it
 * with PDFsharp and rasterising its pages with pdftoppm. One test first encrypts a two-photo file
 * with task 0 and rebuilds it, checking page sizes, image counts and pixel colours. The other
 * checks that a missing input leaves no output file behind.
 */
using System.Drawing;
using System.IO;
using PdfSharp.Pdf;
using Xunit;

namespace DotnetCompressPDF.Tests
{
    public class ImageTests
    {
        [Fact]
        public void RebuildingAnEncryptedFileDrawsEveryPageAtItsOwnSizeUnderTheWatermark()
        {
            string folder = Pdfs.Folder();
            string input = Path.Combine(folder, "encrypted.pdf"), output = Path.Combine(folder, "out.pdf");
            Pdfs.Run("0", Pdfs.Make(folder, Pdfs.Photo(1), Pdfs.Photo(2)), "owner", "user", input, "100");

            Pdfs.Run("1", input, "", "user", output, "50", "1");

            PdfDocument document = Pdfs.Open(output, "user");
            Assert.Equal(2, document.PageCount);
            Color[] photo = new Color[2];
            for (int i = 0; i < 2; i++)
            {
                // These ranges bracket A4, about 595 by 842 points, which is the size Make's
                // PDFsharp pages have.
                Assert.InRange(document.Pages[i].Width.Point, 594, 596);
                Assert.InRange(document.Pages[i].Height.Point, 841, 843);
                Assert.Equal(2, Pdfs.Images(document.Pages[i]));
                string png = Path.Combine(folder, "page" + i);
                // At 72 dpi one pixel is one point. The photo covers x from 0 to about 297, so
                // (20, 20) falls on it and x = 350 falls in the right half.
                Pdfs.Start("pdftoppm", "-png -r 72 -upw user -singlefile -f " + (i + 1) + " " + output + " " + png).WaitForExit();
                using (Bitmap page = new Bitmap(png + ".png"))
                {
                    photo[i] = page.GetPixel(20, 20);
                    Assert.True(photo[i].GetBrightness() < 0.9, "the photo");
                    // The top of the right half stays white, while its middle at y = 421 must show
                    // the light grey (211, 211, 211) expected from the watermark.
                    Assert.Equal(Color.White.ToArgb(), page.GetPixel(350, 20).ToArgb());
                    Assert.Equal(Color.FromArgb(211, 211, 211).ToArgb(), page.GetPixel(350, 421).ToArgb());
                }
            }
            // Seeds 1 and 2 give different photos, so equal pixels here would mean both pages drew
            // the same photo.
            Assert.NotEqual(photo[0], photo[1]);
        }

        [Fact]
        public void AMissingInputWritesNothing()
        {
            string folder = Pdfs.Folder();
            string output = Path.Combine(folder, "out.pdf");

            Pdfs.Run("1", Path.Combine(folder, "missing.pdf"), "", "", output, "50", "1");

            Assert.False(File.Exists(output));
        }
    }
}
