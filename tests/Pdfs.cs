/*
 * Helpers shared by the tests. Each test gets a fresh temporary folder, runs the built program
 * under mono with quoted arguments, builds input PDFs from seeded noise JPEGs with PDFsharp, and
 * reads results back in import mode to count pages, objects and images. Make always writes in.pdf
 * in the folder given, so MakeTwice rewrites that same file.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using PdfSharp.Drawing;
using PdfSharp.Pdf;
using PdfSharp.Pdf.Advanced;
using PdfSharp.Pdf.IO;

namespace DotnetCompressPDF.Tests
{
    // Runs the built program as a user does and makes and reads the PDFs that the tests need.
    internal static class Pdfs
    {
        internal static string Folder()
        {
            // The "N" format gives 32 hex digits without hyphens, and each call makes a new folder
            // so tests never share files.
            string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }

        /// <summary>
        /// The program is looked for beside the test assembly, in the test's own output folder.
        /// </summary>
        internal static readonly string Exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "DotnetCompressPDF.exe");

        internal static Process Start(string program, string arguments)
        {
            // Standard input is redirected so callers can write to it or close it, and output is
            // redirected so it can be read back. Standard error is left to the runner's console.
            return Process.Start(new ProcessStartInfo(program, arguments)
            {
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
            });
        }

        internal static string Run(params string[] args)
        {
            // Every argument is wrapped in double quotes, so an empty password still reaches the
            // program as an empty argument.
            using (Process process = Start("mono", string.Join(" ", new[] { Exe }.Concat(args).Select(a => "\"" + a + "\""))))
            {
                // Standard input is closed first, so the program finds no input rather than
                // waiting on the test.
                process.StandardInput.Close();
                // Output is read to the end before WaitForExit, which keeps a full pipe from
                // blocking the child while the test waits for it to exit.
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return output;
            }
        }

        // A noisy photo-like JPEG stored at high quality.
        internal static byte[] Photo(int seed)
        {
            // A fixed seed gives the same photo on every run, and different seeds give different
            // photos.
            Random random = new Random(seed);
            using (Bitmap bitmap = new Bitmap(400, 300))
            using (MemoryStream stream = new MemoryStream())
            {
                for (int y = 0; y < bitmap.Height; y++)
                {
                    for (int x = 0; x < bitmap.Width; x++)
                    {
                        // Red rises with x and blue with y, reaching 254 at x = 399 and y = 299.
                        // The random green gives noise that JPEG cannot store compactly, which
                        // makes the file large.
                        bitmap.SetPixel(x, y, Color.FromArgb(x * 255 / 400, random.Next(256), y * 255 / 300));
                    }
                }
                // The parameterless constructor makes room for one parameter, which Param[0]
                // fills.
                EncoderParameters parameters = new EncoderParameters();
                parameters.Param[0] = new EncoderParameter(Encoder.Quality, 100L);
                bitmap.Save(stream, ImageCodecInfo.GetImageEncoders().First(codec => codec.MimeType == "image/jpeg"), parameters);
                return stream.ToArray();
            }
        }

        // One A4 page for each photo given, each photo drawn on the left half of its page by an
        // uncompressed content stream.
        internal static string Make(string folder, params byte[][] photos)
        {
            string path = Path.Combine(folder, "in.pdf");
            PdfDocument document = new PdfDocument();
            // Content is left uncompressed so tests can see that the program compresses it.
            document.Options.CompressContentStreams = false;
            foreach (byte[] photo in photos)
            {
                PdfPage page = document.AddPage();
                using (XGraphics graphics = XGraphics.FromPdfPage(page))
                {
                    // The photo is stretched to half the page width and the full page height.
                    graphics.DrawImage(XImage.FromStream(new MemoryStream(photo)), 0, 0, page.Width.Point / 2, page.Height.Point);
                }
            }
            document.Save(path);
            return path;
        }

        // The photo on two pages, stored twice: PDFsharp itself stores equal images once.
        internal static string MakeTwice(string folder, byte[] photo)
        {
            string path = Make(folder, photo, photo);
            PdfDocument document = PdfReader.Open(path, PdfDocumentOpenMode.Modify);
            PdfDictionary xObjects = document.Pages[1].Resources.Elements.GetDictionary("/XObject");
            string name = xObjects.Elements.Keys.Single();
            // Cloning the second page's image dictionary copies its stream into a second image
            // object with the same bytes. Single() throws if the page holds more than one XObject.
            PdfDictionary copy = (PdfDictionary)xObjects.Elements.GetDictionary(name).Clone();
            document.Internals.AddObject(copy);
            // The second page is pointed at the copy, leaving the first page on the original.
            xObjects.Elements[name] = copy.Reference;
            document.Save(path);
            return path;
        }

        internal static PdfDocument Open(string path, string password = "")
        {
            // A wrong password makes Open throw a PdfReaderException, which ProgramTests relies
            // on.
            return PdfReader.Open(path, password, PdfDocumentOpenMode.Import);
        }

        internal static int Objects(string path, string key, string name)
        {
            // Counts every dictionary among the file's objects whose key holds the given name.
            return Open(path).Internals.GetAllObjects().OfType<PdfDictionary>().Count(item => item.Elements.GetName(key) == name);
        }

        internal static int Images(PdfPage page)
        {
            PdfDictionary xObjects = page.Resources.Elements.GetDictionary("/XObject");
            // A page without /XObject counts 0. Each entry is cast to a reference, and form
            // XObjects are not counted.
            return xObjects == null ? 0 : xObjects.Elements.Values.Count(item => ((PdfReference)item).Value is PdfDictionary image && image.Elements.GetName("/Subtype") == "/Image");
        }
    }
}
