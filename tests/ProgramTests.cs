/*
 * Runs the built program from the command line. The help output waits for a key. Task 0 with
 * passwords and a trailing 1 encrypts with AES-256 and adds one image to each page. Bad arguments,
 * passwords or numbers leave no output file.
 */
using System.IO;
using System.Linq;
using System.Text;
using PdfSharp.Pdf;
using Xunit;

namespace DotnetCompressPDF.Tests
{
    public class ProgramTests
    {
        [Fact]
        public void HelpPrintsTheUsageAndEndsAfterAKey()
        {
            // Mono waits for a key only on a terminal, so the program runs under script(1).
            using (var process = Pdfs.Start("script", "-qec \"mono " + Pdfs.Exe + " -help\" /dev/null"))
            {
                // A false result means the program is still running after two seconds, waiting for
                // the key.
                Assert.False(process.WaitForExit(2000));
                process.StandardInput.Write("k");
                process.StandardInput.Close();
                Assert.True(process.WaitForExit(10000));
                Assert.Contains("DotnetCompressPDF.exe [TaskId] [Intput pdf file]", process.StandardOutput.ReadToEnd());
            }
        }

        [Fact]
        public void OptimisingWithPasswordsAndWatermarkEncryptsAndAddsAnImageToEveryPage()
        {
            string folder = Pdfs.Folder();
            string input = Pdfs.Make(folder, Pdfs.Photo(1), Pdfs.Photo(2));
            string output = Path.Combine(folder, "out.pdf");

            Pdfs.Run("0", input, "owner", "user", output, "60", "1");

            // /AESV3 is the PDF crypt filter name for AES-256.
            Assert.Contains("/AESV3", Encoding.ASCII.GetString(File.ReadAllBytes(output)));
            Assert.Throws<PdfSharp.Pdf.IO.PdfReaderException>(() => Pdfs.Open(output, "wrong"));
            PdfDocument before = Pdfs.Open(input);
            foreach (string password in new[] { "owner", "user" })
            {
                PdfDocument after = Pdfs.Open(output, password);
                Assert.Equal(2, after.PageCount);
                // Each page must hold exactly one image more than the same page of the input.
                Assert.All(Enumerable.Range(0, 2), i => Assert.Equal(Pdfs.Images(before.Pages[i]) + 1, Pdfs.Images(after.Pages[i])));
            }
        }

        [Fact]
        public void ErrorPathsWriteNoFile()
        {
            string folder = Pdfs.Folder();
            string input = Pdfs.Make(folder, Pdfs.Photo(1));
            string output = Path.Combine(folder, "out.pdf");

            string tooFew = Pdfs.Run("0", input, "", "");
            Assert.StartsWith("The licence is refused", tooFew);
            Assert.DoesNotContain("DotnetCompressPDF.exe [TaskId]", tooFew);
            // With only four arguments, the output must be the licence message followed by nothing
            // but stack frame lines starting with "  at ".
            Assert.Single(tooFew.Split('\n'), line => !line.StartsWith("  at "));

            string encrypted = Path.Combine(folder, "encrypted.pdf");
            Pdfs.Run("0", input, "owner", "user", encrypted);
            Assert.True(File.Exists(encrypted));
            // Opening the encrypted file with wrong passwords must fail before anything is
            // written.
            Pdfs.Run("0", encrypted, "wrong", "wrong", output);
            Assert.False(File.Exists(output));

            // A quality that is not a number must print a FormatException and write no file.
            Assert.Contains("System.FormatException", Pdfs.Run("0", input, "", "", output, "high"));
            Assert.False(File.Exists(output));
        }
    }
}
