/*
 * Runs the built program with task 0 and checks the files it writes. A quality of 20 must give a
 * smaller file than 90, and 90 a smaller file than the input. Pages must be kept and content
 * streams must gain a Flate filter. An image stored twice must come out once, beside a single
 * metadata object.
 */
using System.IO;
using System.Linq;
using Xunit;

namespace DotnetCompressPDF.Tests
{
    public class OptimizeTests
    {
        [Fact]
        public void LowerQualityWritesSmallerFilesThatKeepThePagesWithCompressedContent()
        {
            string folder = Pdfs.Folder();
            string input = Pdfs.Make(folder, Pdfs.Photo(1), Pdfs.Photo(2));
            string low = Path.Combine(folder, "20.pdf"), high = Path.Combine(folder, "90.pdf");

            Pdfs.Run("0", input, "", "", low, "20");
            Pdfs.Run("0", input, "", "", high, "90");

            // The lower bound of 1 also fails the test when a file is empty.
            Assert.InRange(new FileInfo(low).Length, 1, new FileInfo(high).Length - 1);
            Assert.InRange(new FileInfo(high).Length, 1, new FileInfo(input).Length - 1);
            Assert.Equal(2, Pdfs.Open(low).PageCount);
            Assert.Equal(2, Pdfs.Open(high).PageCount);
            // Make turns content compression off, so the input's contents have no /Filter and
            // GetName returns an empty string.
            Assert.Equal("", Pdfs.Open(input).Pages[0].Elements.GetDictionary("/Contents").Elements.GetName("/Filter"));
            Assert.Equal("/FlateDecode", Pdfs.Open(low).Pages[0].Elements.GetDictionary("/Contents").Elements.GetName("/Filter"));
        }

        [Fact]
        public void AnImageStoredTwiceAndUnreachedObjectsComeOutOnce()
        {
            string folder = Pdfs.Folder();
            string input = Pdfs.MakeTwice(folder, Pdfs.Photo(1));
            string output = Path.Combine(folder, "out.pdf");
            Assert.Equal(2, Pdfs.Objects(input, "/Subtype", "/Image"));

            Pdfs.Run("0", input, "", "", output, "100");

            // MakeTwice stores the same image in two objects, so one object here shows the
            // duplicates were linked and the spare one dropped.
            Assert.Equal(1, Pdfs.Objects(output, "/Subtype", "/Image"));
            Assert.Equal(1, Pdfs.Objects(output, "/Type", "/Metadata"));
            Assert.Equal(2, Pdfs.Open(output).PageCount);
        }
    }
}
