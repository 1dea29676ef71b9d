// Stand-in for Beldevo.RIP.Local: the policies that tell the RIP where and how it writes the
// dots of a page, and the COM object that rotates a TIFF file (done here with System.Drawing).
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;

namespace Beldevo.RIP.Local
{
    /// <summary>How the RIP writes the dots of a page (the RIP reads the policy's own members).</summary>
    public interface IPageDotPolicy
    {
    }

    public enum CompressMode
    {
        None = 0,
        LZW = 1,
    }

    /// <summary>Writes a preview of the dots beside the dots of the next policy: into Path, at ResXY dpi.</summary>
    [Serializable]
    public class PreviewPolicy : IPageDotPolicy
    {
        public PreviewPolicy(IPageDotPolicy next, string path)
        {
            Next = next;
            Path = path;
        }

        public IPageDotPolicy Next { get; private set; }

        public string Path { get; private set; }

        public int ResXY { get; set; }

        public CompressMode Compress { get; set; }
    }

    public interface IRotateTIF
    {
        /// <summary>Turns the TIFF file by the angle (degrees, a multiple of 90), in place.</summary>
        void Rotate(string file, int angle);
    }

    /// <summary>The COM object of the ink-zone (CIP3) files; here it rotates TIFF files.</summary>
    public class GenCIP3Class : IRotateTIF
    {
        public void Rotate(string file, int angle)
        {
            angle = ((angle % 360) + 360) % 360;
            RotateFlipType turn;
            switch (angle)
            {
                case 90: turn = RotateFlipType.Rotate90FlipNone; break;
                case 180: turn = RotateFlipType.Rotate180FlipNone; break;
                case 270: turn = RotateFlipType.Rotate270FlipNone; break;
                default: return;
            }
            Bitmap image;
            using (var stream = new MemoryStream(File.ReadAllBytes(file)))
            using (var read = new Bitmap(stream))
                image = new Bitmap(read);
            using (image)
            {
                image.RotateFlip(turn);
                image.Save(file, ImageFormat.Tiff);
            }
        }
    }
}
