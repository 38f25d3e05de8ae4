// Stand-in for the Aspose.PDF library: the page device, handing the drawing on to poppler-utils.
using System;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;

namespace Aspose.Pdf.Devices
{
    /// <summary>
    /// Resolution is kept only to pass its dots per inch to pdftoppm; the rest of this file draws
    /// pages with pdftoppm.
    /// </summary>
    public class Resolution
    {
        public Resolution(int dotsPerInch)
        {
            DotsPerInch = dotsPerInch;
        }

        internal int DotsPerInch { get; }
    }

    public class JpegDevice
    {
        private readonly Resolution resolution;

        public JpegDevice(Resolution resolution)
        {
            this.resolution = resolution;
        }

        // Draws the page from the file that its document was opened from, with that password.
        public void Process(Page page, Stream output)
        {
            // Unlike Aspose.PDF, which renders the page as held in memory, this stub renders it
            // from the file on disk. Unsaved changes such as added paragraphs or a new crop box
            // are therefore not drawn, and a document made with the empty constructor has no file
            // to render.
            string password = page.Document.Password;
            string arguments = "-jpeg -r " + resolution.DotsPerInch + " -f " + page.Number + " -l " + page.Number
                + (password.Length > 0 ? " -opw " + Quote(password) + " -upw " + Quote(password) : "") + " " + Quote(page.Document.Path);
            ProcessStartInfo info = new ProcessStartInfo("pdftoppm", arguments)
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };
            using (System.Diagnostics.Process pdftoppm = System.Diagnostics.Process.Start(info))
            {
                Task<string> errors = pdftoppm.StandardError.ReadToEndAsync();
                pdftoppm.StandardOutput.BaseStream.CopyTo(output);
                pdftoppm.WaitForExit();
                if (pdftoppm.ExitCode != 0)
                {
                    throw new InvalidOperationException("pdftoppm failed: " + errors.Result);
                }
            }
        }

        private static string Quote(string argument)
        {
            return "\"" + argument.Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"";
        }
    }
}
