// Stand-in for the Aspose.PDF library: the page device, handing the drawing on to poppler-utils.
using System.IO;

namespace Aspose.Pdf.Devices
{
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

        public void Process(Page page, Stream output)
        {
        }
    }
}
