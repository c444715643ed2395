// Stand-in for ThoughtWorks.QRCode's QRCodeEncoder, written from LockScreen's calls (PwdSuoPing):
// only the members it uses; the QR code itself is made by the QRCoder package.
using System.Drawing;
using System.Text;
using QRCoder;

namespace ThoughtWorks.QRCode.Codec
{
    public class QRCodeEncoder
    {
        public enum ENCODE_MODE { ALPHA_NUMERIC, NUMERIC, BYTE }
        public enum ERROR_CORRECTION { L, M, Q, H }

        public ENCODE_MODE QRCodeEncodeMode { get; set; } = ENCODE_MODE.BYTE;
        /// <summary>Pixels per module.</summary>
        public int QRCodeScale { get; set; } = 4;
        /// <summary>0 picks the smallest version that holds the content.</summary>
        public int QRCodeVersion { get; set; }
        public ERROR_CORRECTION QRCodeErrorCorrect { get; set; } = ERROR_CORRECTION.M;

        public Bitmap Encode(string content, Encoding encoding)
        {
            var level = (QRCodeGenerator.ECCLevel)(int)QRCodeErrorCorrect;
            bool utf8 = encoding is UTF8Encoding;
            using (var generator = new QRCodeGenerator())
            using (var data = generator.CreateQrCode(content, level, utf8, false, QRCodeGenerator.EciMode.Default, QRCodeVersion == 0 ? -1 : QRCodeVersion))
            using (var code = new QRCoder.QRCode(data))
                return code.GetGraphic(QRCodeScale);
        }
    }
}
