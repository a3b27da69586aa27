using System.Drawing;
using System.IO;
using System.Xml.Linq;
using Xunit;
using ZXing;

namespace Tests
{
    public class CodeTests
    {
        static Result Decode(string path)
        {
            using (var bitmap = new Bitmap(path))
            {
                var reader = new BarcodeReader();
                // TryHarder lets the reader find the code under the overlay.
                reader.Options.TryHarder = true;
                return reader.Decode(bitmap);
            }
        }

        static void RunJob(string work, XElement code)
        {
            new XElement("codeJob", code).Save(Path.Combine(work, "code.xml"));

            Programs.Run(Programs.FentaRa, work, "-a", "CODE", "-i", "code.xml", "-o", "result.xml");

            Assert.Equal("Success", XDocument.Load(Path.Combine(work, "result.xml")).Root.Element("result").Value);
            // The run must remove its job file after success.
            Assert.False(File.Exists(Path.Combine(work, "code.xml")));
        }

        /// <summary>
        /// Both cases expect the red overlay to cover pixel (200, 200), the center of the 400-pixel
        /// image.
        /// </summary>
        [Theory]
        [InlineData(200, "4")]
        [InlineData(50, null)] // without overlayResizeScale the overlay keeps its size
        public void QrCodeWithOverlayDecodes(int logoSize, string scale)
        {
            string work = Programs.NewWorkDir();
            using (var logo = new Bitmap(logoSize, logoSize))
            {
                using (var graphics = Graphics.FromImage(logo))
                    graphics.Clear(Color.Red);
                logo.Save(Path.Combine(work, "logo.png"));
            }

            RunJob(work, new XElement("code",
                new XElement("codeType", "QR"),
                new XElement("stringToEncode", "Platba 1250 Kč"),
                new XElement("outputFileName", "qr.bmp"),
                new XElement("size", "400"),
                new XElement("overlayPath", Path.Combine(work, "logo.png")),
                new XElement("overlayOnTop", "1"),
                scale == null ? null : new XElement("overlayResizeScale", scale)));

            using (var image = new Bitmap(Path.Combine(work, "qr.bmp")))
            {
                Assert.Equal(400, image.Width);
                Assert.Equal(Color.Red.ToArgb(), image.GetPixel(200, 200).ToArgb());
            }
            var result = Decode(Path.Combine(work, "qr.bmp"));
            Assert.Equal(BarcodeFormat.QR_CODE, result.BarcodeFormat);
            // The "č" checks that non-ASCII text survives encoding.
            Assert.Equal("Platba 1250 Kč", result.Text);
        }

        [Fact]
        public void EanCodeTypeGivesCode128()
        {
            string work = Programs.NewWorkDir();

            RunJob(work, new XElement("code",
                new XElement("codeType", "EAN"),
                new XElement("stringToEncode", "ORDER-4711"),
                new XElement("outputFileName", "bar.bmp"),
                new XElement("size", "300")));

            var result = Decode(Path.Combine(work, "bar.bmp"));
            Assert.Equal(BarcodeFormat.CODE_128, result.BarcodeFormat);
            Assert.Equal("ORDER-4711", result.Text);
        }
    }
}
