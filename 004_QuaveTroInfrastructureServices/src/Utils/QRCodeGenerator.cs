using System;
using System.IO;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace QuaveTro.Infrastructure.Utils
{
    /// <summary>
    /// 二维码图片，由 QRCoder 生成
    /// </summary>
    public static class QRCodeGenerator
    {
        /// <summary>
        /// content 的二维码（含静区），边长约 pixels 像素（按模块取整），已冻结
        /// </summary>
        public static ImageSource Generate(string content, int pixels)
        {
            using (var generator = new QRCoder.QRCodeGenerator())
            using (var data = generator.CreateQrCode(content ?? "", QRCoder.QRCodeGenerator.ECCLevel.M))
            {
                byte[] png = new QRCoder.PngByteQRCode(data).GetGraphic(Math.Max(1, pixels / data.ModuleMatrix.Count));
                var image = new BitmapImage();
                image.BeginInit();
                image.CacheOption = BitmapCacheOption.OnLoad;
                image.StreamSource = new MemoryStream(png);
                image.EndInit();
                image.Freeze();
                return image;
            }
        }
    }
}
