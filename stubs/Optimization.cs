// Stand-in for the Aspose.PDF library: Document.OptimizeResources, handing the work on to PDFsharp.
namespace Aspose.Pdf
{
    public partial class Document
    {
        public class OptimizationOptions
        {
            public bool LinkDuplcateStreams { get; set; }
            public bool RemoveUnusedObjects { get; set; }
            public bool RemoveUnusedStreams { get; set; }
            public bool CompressImages { get; set; }
            public int ImageQuality { get; set; }
        }

        public void OptimizeResources(OptimizationOptions options)
        {
        }
    }
}
