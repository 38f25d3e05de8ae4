// Stand-in for the Aspose.PDF library: Document.OptimizeResources, handing the work on to PDFsharp
// and to System.Drawing's JPEG encoder.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using PdfSharp.Pdf;
using PdfSharp.Pdf.Advanced;

namespace Aspose.Pdf
{
    public partial class Document
    {
        public class OptimizationOptions
        {
            public bool LinkDuplcateStreams { get; set; }
            public bool RemoveUnusedObjects { get; set; }
            /// <summary>
            /// This stub never reads the option, whereas Aspose.PDF removes unused streams when it
            /// is set.
            /// </summary>
            public bool RemoveUnusedStreams { get; set; }
            public bool CompressImages { get; set; }
            public int ImageQuality { get; set; }
        }

        // Objects that nothing reaches from the root, unused streams among them, PDFsharp drops on save.
        public void OptimizeResources(OptimizationOptions options)
        {
            DrawParagraphs();
            foreach (PdfPage page in Pdf.Pages)
            {
                foreach (PdfContent content in page.Contents)
                {
                    if (!content.Stream.IsFiltered())
                    {
                        content.Stream.Zip();
                    }
                }
            }
            if (options.RemoveUnusedObjects)
            {
                // PDFsharp writes new XMP metadata on save, after dropping unreached objects, and
                // would leave the old metadata unreached in the file.
                Pdf.Internals.Catalog.Elements.Remove("/Metadata");
            }
            PdfObject[] objects = Pdf.Internals.GetAllObjects();
            PdfDictionary[] streams = objects.OfType<PdfDictionary>().Where(item => item.Stream != null).ToArray();
            if (options.CompressImages)
            {
                foreach (PdfDictionary image in streams.Where(item => item.Elements.GetName("/Subtype") == "/Image"
                    && item.Elements.GetInteger("/BitsPerComponent") == 8
                    && (item.Elements["/Filter"]?.ToString() == "/DCTDecode" || item.Elements["/Filter"]?.ToString() == "[/DCTDecode]")))
                {
                    Recompress(image, options.ImageQuality);
                }
            }
            if (options.LinkDuplcateStreams)
            {
                Dictionary<string, PdfReference> kept = new Dictionary<string, PdfReference>();
                Dictionary<PdfReference, PdfReference> links = new Dictionary<PdfReference, PdfReference>();
                foreach (PdfDictionary stream in streams)
                {
                    string key = string.Join(" ", stream.Elements.Where(element => element.Key != "/Length")) + Convert.ToBase64String(stream.Stream.Value);
                    PdfReference first;
                    if (kept.TryGetValue(key, out first))
                    {
                        links[stream.Reference] = first;
                    }
                    else
                    {
                        kept[key] = stream.Reference;
                    }
                }
                foreach (PdfObject item in objects)
                {
                    Link(item, links);
                }
            }
        }

        private static void Recompress(PdfDictionary image, int quality)
        {
            byte[] jpeg = image.Stream.Value;
            using (System.Drawing.Image source = System.Drawing.Image.FromStream(new MemoryStream(jpeg)))
            using (Bitmap bitmap = new Bitmap(source))
            using (MemoryStream output = new MemoryStream())
            {
                EncoderParameters parameters = new EncoderParameters(1);
                parameters.Param[0] = new EncoderParameter(Encoder.Quality, (long)quality);
                bitmap.Save(output, ImageCodecInfo.GetImageEncoders().First(codec => codec.MimeType == "image/jpeg"), parameters);
                if (output.Length < jpeg.Length)
                {
                    // The encoder writes 8-bit RGB.
                    image.Stream.Value = output.ToArray();
                    image.Elements.SetName("/ColorSpace", "/DeviceRGB");
                    image.Elements.Remove("/Decode");
                    image.Elements.Remove("/DecodeParms");
                }
            }
        }

        private static PdfItem Link(PdfItem item, Dictionary<PdfReference, PdfReference> links)
        {
            PdfReference reference = item as PdfReference, kept;
            if (reference != null)
            {
                return links.TryGetValue(reference, out kept) ? kept : item;
            }
            PdfDictionary dictionary = item as PdfDictionary;
            if (dictionary != null)
            {
                foreach (string key in dictionary.Elements.Keys.ToArray())
                {
                    dictionary.Elements[key] = Link(dictionary.Elements[key], links);
                }
            }
            PdfArray array = item as PdfArray;
            if (array != null)
            {
                for (int i = 0; i < array.Elements.Count; i++)
                {
                    array.Elements[i] = Link(array.Elements[i], links);
                }
            }
            return item;
        }
    }
}
