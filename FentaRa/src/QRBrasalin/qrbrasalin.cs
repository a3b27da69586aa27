/*
 * Renders a text as a QR code or a CODE_128 barcode bitmap, as described by an XML file named with
 * -i. It can combine the code with a picture, and it reports the outcome to an XML file named with
 * -o. QRBrasalinProcess parses the arguments, reads the settings from the code section and
 * configures a ZXing BarcodeWriter. It then takes one of three drawing paths: picture over the
 * code, code over the picture, or the plain code. On success it writes the result file and deletes
 * the input file; on a caught error it writes only the error result.
 */
namespace QRBrasalin
{
    using Fclp;
    using global::QRBrasalin.UtilityClasses;
    using System;
    using System.Drawing;
    using System.Drawing.Imaging;
    using System.IO;
    using System.Security;
    using System.Xml;
    using System.Xml.Linq;
    using ZXing;
    using ZXing.Common;
    using ZXing.QrCode;

    public class QRBrasalin
    { 
        public static void QRBrasalinProcess(string[] args)
        {
            string ConfigPath = "";        
            string ResultPath = "";
            //Fluent Command Line Parser
            var parser = new FluentCommandLineParser();
            // -i is required; without it the parser reports errors and only the final else branch
            // runs.
            parser.Setup<string>('i', "xmlInputPath").Callback(record => { ConfigPath = record; }).Required();
            parser.Setup<string>('o', "xmlOutputPath").Callback(record => { ResultPath = record; });          
            var result = parser.Parse(args);
           
            if (!result.HasErrors)
            {
                try
                {
                    XDocument xDocument = XDocument.Load(ConfigPath);
                    string codeType = "";
                    string stringToEncode = "";
                    string outputFileName = "";
                    // size sets both the width and the height requested from the writer; 1080 is
                    // used when no size element is given.
                    int size = 1080;
                    int overlayResizeScale = 1;
                    // overlayPos 1, the default, puts the picture on top of the code; any other
                    // number puts the code on top of the picture.
                    int overlayPos = 1;
                    string overlayPath = "";

                    //Parsování xml pro možnosti kódování
                    foreach (var codeElement in xDocument.Descendants("code"))
                    {
                        // Elements are matched at any depth, and later ones overwrite earlier
                        // ones. The three numeric settings must be whole numbers, or
                        // Convert.ToInt32 throws.
                        foreach (var element in codeElement.Descendants())
                        {
                            if (element.Name == "codeType")
                                codeType = element.Value;

                            if (element.Name == "stringToEncode")
                                stringToEncode = element.Value;

                            if (element.Name == "outputFileName")
                                outputFileName = element.Value;

                            if (element.Name == "size")
                                size = Convert.ToInt32(element.Value);

                            if (element.Name == "overlayPath")
                                overlayPath = element.Value;

                            if (element.Name == "overlayOnTop")
                                overlayPos = Convert.ToInt32(element.Value);

                            if (element.Name == "overlayResizeScale")
                                overlayResizeScale = Convert.ToInt32(element.Value);
                        }
                    }

                    BarcodeWriter writer = new BarcodeWriter();

                    // codeType is compared in upper case, so qr and Qr also select this branch. A
                    // value other than QR or EAN sets no format or options here.
                    if (codeType.ToUpper() == "QR")
                    {
                        writer.Format = BarcodeFormat.QR_CODE;

                        writer.Options = new QrCodeEncodingOptions
                        {
                            Width = size,
                            Height = size,
                            CharacterSet = "UTF-8",
                            Margin = 0,
                            PureBarcode = false,
                        };

                        // Error correction level H is the highest QR level, which keeps the code
                        // readable while a centred picture covers part of it.
                        writer.Options.Hints.Add(EncodeHintType.ERROR_CORRECTION, ZXing.QrCode.Internal.ErrorCorrectionLevel.H);
                    }

                    if (codeType.ToUpper() == "EAN")
                    {
                        // EAN selects the CODE_128 format here, requested at size by size through
                        // the same options class.
                        writer.Format = BarcodeFormat.CODE_128;

                        writer.Options = new QrCodeEncodingOptions
                        {
                            Width = size,
                            Height = size
                        };
                    }

                    // Pictures are combined only with QR codes. For EAN an overlayPath is ignored
                    // and the plain branch runs.
                    if (overlayPath.Length > 0 && codeType.ToUpper() == "QR")
                    {
                        if (overlayPos == 1)
                        {
                            Bitmap qrCode = writer.Write(stringToEncode);
                            Bitmap overlay = new Bitmap(overlayPath);
                            // Both sides are divided by overlayResizeScale with integer division,
                            // so 0 throws DivideByZeroException. Example: a 400 by 300 picture
                            // with scale 4 becomes 100 by 75 and, on a 1080 code, is drawn at (540
                            // - 50, 540 - 37) = (490, 503).
                            Bitmap resizedOverlay = new Bitmap(overlay, new Size((overlay.Width / overlayResizeScale), (overlay.Height / overlayResizeScale)));

                            Graphics graphics = Graphics.FromImage(qrCode);
                            graphics.DrawImage(resizedOverlay, new Point(((writer.Options.Width / 2) - (resizedOverlay.Width / 2)), (writer.Options.Height / 2) - (resizedOverlay.Height / 2)));

                            // ImageFormat.Bmp is used whatever extension outputFileName has.
                            qrCode.Save(outputFileName, ImageFormat.Bmp);
                            graphics.Dispose(); resizedOverlay.Dispose(); overlay.Dispose(); qrCode.Dispose();
                        }
                        else
                        {
                            Bitmap overlay = new Bitmap(overlayPath);
                            Bitmap backgorund = new Bitmap(overlay, new Size((overlay.Width / overlayResizeScale), (overlay.Height / overlayResizeScale)));
                            Bitmap qrCode = writer.Write(stringToEncode);
                            Graphics graphics = Graphics.FromImage(backgorund);
                            // The code is centred on the picture using the requested size.
                            // Example: a 1600 by 1200 picture at scale 1 with size 1080 puts it at
                            // (800 - 540, 600 - 540) = (260, 60). A picture smaller than the code
                            // gives negative offsets, and the code is cut off at the edges.
                            graphics.DrawImage(qrCode, new Point((backgorund.Width / 2) - (writer.Options.Width / 2), (backgorund.Height / 2) - (writer.Options.Height / 2)));

                            backgorund.Save(outputFileName, ImageFormat.Bmp);
                            graphics.Dispose(); qrCode.Dispose(); backgorund.Dispose(); overlay.Dispose();
                        }
                    }
                    else
                    {
                        Bitmap qrCode = writer.Write(stringToEncode);
                        qrCode.Save(outputFileName, ImageFormat.Bmp);
                        qrCode.Dispose();
                    }



                    if (ResultPath.Length > 0)
                    {
                        XmlDocument qrOut = new XmlDocument();
                        // DateTime.Now.ToString() follows the current culture, so the datetime
                        // text depends on the machine's regional settings.
                        qrOut.LoadXml("<codeResult><result>Success</result><exception></exception><datetime>" + DateTime.Now.ToString() + "</datetime><version>" + UtilityClass.getRunningVersion() + "</version></codeResult>");
                        XmlTextWriter resultWriter = new XmlTextWriter(ResultPath, null);
                        resultWriter.Formatting = Formatting.Indented;
                        qrOut.Save(resultWriter);
                        resultWriter.Close();
                    }

                    // The input file is deleted only on success; the catch block below leaves it
                    // on disk.
                    File.Delete(ConfigPath);
                }
                catch (Exception ex)
                {
                    if (ResultPath.Length > 0)
                    {
                        XmlDocument logout = new XmlDocument();
                        // SecurityElement.Escape keeps characters such as < and & in the message
                        // from breaking the XML that LoadXml parses.
                        logout.LoadXml("<codeResult><result>Error</result><exception>" + SecurityElement.Escape(ex.Message) + "</exception> <datetime>" + DateTime.Now.ToString() + "</datetime><version>" + UtilityClass.getRunningVersion() + "</version></codeResult>");
                        XmlTextWriter resultWriter = new XmlTextWriter(ResultPath, null);
                        resultWriter.Formatting = Formatting.Indented;
                        logout.Save(resultWriter);
                        resultWriter.Close();
                        return;
                    }
                }
            }
            else
            {
                if (ResultPath.Length > 0)
                {
                    XmlDocument logout = new XmlDocument();
                    logout.LoadXml("<codeResult><result>Error</result><exception>" + result.ErrorText + "</exception> <datetime>" + DateTime.Now.ToString() + "</datetime><version>" + UtilityClass.getRunningVersion() + "</version></codeResult>");
                    XmlTextWriter resultWriter = new XmlTextWriter(ResultPath, null);
                    resultWriter.Formatting = Formatting.Indented;
                    logout.Save(resultWriter);
                    resultWriter.Close();
                }
            }
        }
    }
}
