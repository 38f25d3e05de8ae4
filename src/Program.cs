/*
 * Shrinks a PDF in one of two ways, chosen by the first argument: optimizing the existing
 * document's resources and recompressing its images, or rendering every page to a JPEG and
 * building a new PDF from those images. Main applies the Aspose license, parses and clamps the
 * arguments, then dispatches to one of the two routes. Both routes open the input through OpenPdf,
 * can stamp the embedded watermark bitmap on every page through AddWatermark, encrypt with AES-256
 * when either password is non-empty, and save to the output path. Errors are written to the
 * console rather than passed back to Main.
 */
using System;
using System.Text;
using System.Diagnostics;
using System.IO;
using System.Drawing.Imaging;
using System.Drawing;

using Aspose.Pdf;
using AsposeLicense = Aspose.Pdf.License;
using Aspose.Pdf.Devices;

namespace DotnetCompressPDF
{
    class Program
    {
        /// <summary>
        /// With fewer than five arguments, and no -help, the program does nothing and prints
        /// nothing.
        /// </summary>
        static void Main(string[] args)
        {
            // Licensing runs before either route. Its result is ignored, so a missing or invalid
            // license file only prints an error and processing continues.
            License();

            // -help is recognized only as the first argument. The program then waits for a key
            // press before returning.
            if (1 <= args.Length && "-help" == args[0])
            {
                System.Console.WriteLine("DotnetCompressPDF.exe [TaskId] [Intput pdf file] [Pdf owner pwd] [Pdf user pwd] [Output pdf file] [ImageQuality(10-100)] [Watermark(1/0)]");
                System.Console.WriteLine("Example:");
                System.Console.WriteLine("DotnetCompressPDF.exe 0 \"D:\\input.pdf\" \"\" \"\" \"D:\\input_compressed.pdf\" 80 1");
                System.Console.WriteLine("\n\nProgram Finished. Press any key to exit....");
                System.Console.ReadKey();

                return;
            }

            if (5 <= args.Length)
            {
                try
                {
                    string strOriginPath = args[1];
                    string strPdfOwnerPwd = args[2];
                    string strPdfUserPwd = args[3];
                    string strCompressedPath = args[4];

                    // Quality defaults to 80 when the sixth argument is absent. A given value is
                    // clamped to 10..100, so 5 becomes 10 and 150 becomes 100. A non-numeric value
                    // makes int.Parse throw, the catch below prints it, and no route runs.
                    int nImageQuality = 80;
                    if (6 <= args.Length)
                    {
                        nImageQuality = int.Parse(args[5]);
                        if (10 > nImageQuality)
                        {
                            nImageQuality = 10;
                        }
                        else if (100 < nImageQuality)
                        {
                            nImageQuality = 100;
                        }
                    }

                    // Only the exact string 1 turns the watermark on. Any other seventh argument,
                    // including true, leaves it off.
                    bool bWatermark = false;
                    if (7 <= args.Length)
                    {
                        if ("1" == args[6])
                        {
                            bWatermark = true;
                        }
                    }

                    // Task id 0 selects in-place optimization. Every other value, not only 1,
                    // selects the page-rendering route.
                    if ("0" == args[0])
                    {
                        PDFCompress(strOriginPath, strCompressedPath, strPdfOwnerPwd, strPdfUserPwd, nImageQuality, bWatermark);
                    }
                    else
                    {
                        PDFToImageCompress(strOriginPath, strCompressedPath, strPdfOwnerPwd, strPdfUserPwd, nImageQuality, bWatermark);
                    }
                }
                catch (Exception ex)
                {
                    System.Console.WriteLine(ex.ToString());
                }
            }
        }

        /// <summary>
        /// Keeps the document's own content and reduces its size by linking duplicate streams,
        /// dropping unused objects and streams, and recompressing images at nQuality. If OpenPdf
        /// returns null, nothing is written.
        /// </summary>
        private static bool PDFCompress(string strOriginPath, string strCompressedPath, string strOwnerPassword = "", string strUserPassword = "", int nQuality = 80, bool bWatermark = false)
        {
            bool bResult = false;
            try
            {
                Document pdfDocument = OpenPdf(strOriginPath, strOwnerPassword, strUserPassword);
                if (null != pdfDocument)
                {
                    // Watermark
                    if (bWatermark)
                    {
                        // The watermark is added before optimization, so its image is part of the
                        // document the optimizer processes.
                        bWatermark = AddWatermark(ref pdfDocument, nQuality);
                    }

                    pdfDocument.OptimizeResources(new Document.OptimizationOptions() 
                    { 
                        LinkDuplcateStreams = true, 
                        RemoveUnusedObjects = true, 
                        RemoveUnusedStreams = true, 
                        CompressImages = true, 
                        ImageQuality = nQuality
                    });

                    // Encryption is applied after optimization and right before Save, with the
                    // permissions argument passed as 0. Either password being non-empty is enough
                    // to encrypt.
                    if (0 < strUserPassword.Length || 0 < strOwnerPassword.Length)
                    {
                        pdfDocument.Encrypt(strUserPassword, strOwnerPassword, 0, CryptoAlgorithm.AESx256);
                    }

                    pdfDocument.Save(strCompressedPath);
                }
            }
            catch (Exception ex)
            {
                System.Console.Write(ex.Message + "\r\n" + ex.StackTrace);
            }

            return bResult;
        }

        /// <summary>
        /// Rebuilds the PDF as one full-page JPEG per source page. Text, links and other content of
        /// the input are not carried over, so output pages hold only images and the optional
        /// watermark. The input file must exist and the output path must be non-empty; otherwise
        /// nothing happens.
        /// </summary>
        private static bool PDFToImageCompress(string strOriginPath, string strCompressedPath, string strOwnerPassword = "", string strUserPassword = "", int nQuality = 80, bool bWatermark = false)
        {
            bool bResult = false;
            try
            {
                Document pdfDoc = null, NewPdfFile = null;
                if (File.Exists(strOriginPath) && 0 < strCompressedPath.Length)
                {
                    // Open Pdf document
                    pdfDoc = OpenPdf(strOriginPath, strOwnerPassword, strUserPassword);

                    if (null != pdfDoc)
                    {
                        // Create new pdf
                        NewPdfFile = new Document();
                        if (null != NewPdfFile)
                        {
                            // Get total page count
                            int pageCount = pdfDoc.Pages.Count;

                            // Set the image quality
                            long[] quality= new long[] { nQuality };
                            // The single Quality parameter passes nQuality to the JPEG encoder.
                            // When called from Main, that value is already clamped to 10..100.
                            EncoderParameter parameter = new EncoderParameter(System.Drawing.Imaging.Encoder.Quality, quality);
                            EncoderParameters parameters = new EncoderParameters();
                            parameters.Param[0] = parameter;
                            ImageCodecInfo jpegCodecInfo = GetCodecInfo("image/jpeg");

                            // Create objects
                            Bitmap bmp = null;
                            MemoryStream ms = null;
                            Aspose.Pdf.Image img = null;
                            Aspose.Pdf.Page page = null;
                            System.Drawing.Image image = null;
                            // A new stream is made for every page because each page's image keeps
                            // its stream as ImageStream until the document is saved. Reusing or
                            // disposing one would affect pages already added. Pages are drawn at
                            // 72 dots per inch, one pixel per point, so each new page keeps its
                            // original size; nQuality sets only the JPEG quality.
                            JpegDevice jDevice = new JpegDevice(new Resolution(72));

                            // Aspose page indexes start at 1, so the loop runs from 1 to pageCount
                            // inclusive.
                            for (int i = 1; i <= pageCount; i++)
                            {
                                ms = new MemoryStream();
                                // The device writes a JPEG using its own settings. It is decoded
                                // and re-encoded below, so the stored image uses the requested
                                // quality.
                                jDevice.Process(pdfDoc.Pages[i], ms);

                                // Re-encode the rendered page as JPEG
                                image = System.Drawing.Image.FromStream(ms);
                                // A fresh stream receives the re-encoded JPEG, and this is the
                                // stream the page image keeps.
                                ms = new MemoryStream();
                                image.Save(ms, jpegCodecInfo, parameters);
                                image.Dispose();

                                // Add new page
                                page = NewPdfFile.Pages.Add();
                                // Zero margins let the image start at the page corner and fill the
                                // page instead of being inset.
                                page.PageInfo.Margin.Bottom = 0;
                                page.PageInfo.Margin.Top = 0;
                                page.PageInfo.Margin.Left = 0;
                                page.PageInfo.Margin.Right = 0;

                                // The re-encoded JPEG is decoded again only to read its pixel
                                // size. At 72 dpi a pixel equals a point, so a 612 x 792 point
                                // Letter page yields a 612 x 792 pixel image and a 612 x 792 point
                                // new page.
                                bmp = new Bitmap(ms);
                                page.SetPageSize(bmp.Width, bmp.Height);
                                // The crop box matches the page size, so viewers show the whole
                                // image from the origin.
                                page.CropBox = new Aspose.Pdf.Rectangle(0, 0, bmp.Width, bmp.Height);
                                bmp.Dispose();

                                // Place image on the page
                                img = new Aspose.Pdf.Image();
                                page.Paragraphs.Add(img);
                                img.ImageStream = ms;
                            }

                            // Clean
                            img = null;
                            ms = null;

                            // Watermark
                            if (bWatermark)
                            {
                                // The watermark is added after the loop, so every image page
                                // already exists and receives it.
                                bWatermark = AddWatermark(ref NewPdfFile, nQuality);
                            }
                            
                            // Passwords are applied to the new document, the one that is saved.
                            if (0 < strUserPassword.Length || 0 < strOwnerPassword.Length)
                            {
                                NewPdfFile.Encrypt(strUserPassword, strOwnerPassword, 0, CryptoAlgorithm.AESx256);
                            }
                             
                            // Save pdf
                            NewPdfFile.Save(strCompressedPath, SaveFormat.Pdf);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                System.Console.Write(ex.Message + "\r\n" + ex.StackTrace);
            }

            return bResult;
        }

        /// <summary>
        /// Searches the installed GDI+ encoders linearly for an exact MIME type match. Returns null
        /// when no encoder matches.
        /// </summary>
        private static ImageCodecInfo GetCodecInfo(string mimeType)
        {
            ImageCodecInfo[] CodecInfo = ImageCodecInfo.GetImageEncoders();
            foreach (ImageCodecInfo ici in CodecInfo)
            {
                if (ici.MimeType == mimeType) return ici;
            }
            return null;
        }

        /// <summary>
        /// Tries the owner password first and falls back to the user password only when the first
        /// attempt throws. Each failure is printed, and null comes back when both attempts fail.
        /// Both callers then skip all further work.
        /// </summary>
        private static Document OpenPdf(string strPath, string strOwnerPassword, string strUserPassword)
        {
            Document pdfDocument = null;
            try
            {
                pdfDocument = new Document(strPath, strOwnerPassword);
            }
            catch (Exception ex)
            { 
            	System.Console.Write(ex.Message + "\r\n" + ex.StackTrace);
            }

            try
            {
                if (null == pdfDocument)
                {
                    pdfDocument = new Document(strPath, strUserPassword);
                }
            }
            catch (Exception ex)
            {
            	System.Console.Write(ex.Message + "\r\n" + ex.StackTrace);
            }

            return pdfDocument;
        }

        /// <summary>
        /// Places the embedded Watermark bitmap centered on every page. The same Image object is
        /// added to each page's paragraphs. Returns true only when the document has at least one
        /// page.
        /// </summary>
        private static bool AddWatermark(ref Document pdfDocument, int nQuality)
        {
            bool bResult = false;
            try
            {
                if (null != pdfDocument)
                {
                    Bitmap bmpWatermark = Resource.Watermark;
                    MemoryStream msWatermark = new MemoryStream();
                    // The bitmap is converted to PNG in memory. The position is then reset to 0 so
                    // the image stream is read from its start.
                    bmpWatermark.Save(msWatermark, ImageFormat.Png);
                    msWatermark.Position = 0;
                    Aspose.Pdf.Image imgWatermark = new Aspose.Pdf.Image();
                    imgWatermark.ImageStream = msWatermark;
                    imgWatermark.VerticalAlignment = VerticalAlignment.Center;
                    imgWatermark.HorizontalAlignment = HorizontalAlignment.Center;
                    imgWatermark.IsInLineParagraph = true;


                    int pageCount = pdfDocument.Pages.Count;
                    for (int count = 1; count <= pageCount; count++)
                    {
                        pdfDocument.Pages[count].Paragraphs.Add(imgWatermark);
                    }

                    // An empty document leaves the result false even though nothing failed.
                    if (0 < pageCount)
                    {
                        bResult = true;
                    }
                }
            }
            catch (Exception ex)
            {
            	System.Console.Write(ex.Message + "\r\n" + ex.StackTrace);
            }

            return bResult;
        }

        private static bool License()
        { 
            try 
	        {	        
                // The license file is expected in the application's base directory under a fixed
                // name.
                string licpath = AppDomain.CurrentDomain.SetupInformation.ApplicationBase + "\\Aspose.Total.lic";
                AsposeLicense license = new AsposeLicense();
                license.SetLicense(licpath);

                return true;
	        }
	        catch (System.Exception ex)
	        {
                // Errors are printed, and false tells the caller that licensing failed.
                System.Console.Write(ex.Message + "\r\n" + ex.StackTrace);
                return false;
	        }
        }
    }
}
