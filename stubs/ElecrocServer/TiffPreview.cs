// Stand-in for the Elecroc workflow server (see Program.cs): the TIFF preview sessions of the TIFF
// preview page. A session is over the dot files of one face, the screened TIFFs "face_colour.tif"
// beside the one it is opened on (one per separation); it composes the colours chosen, with their
// CMYK (process colours as such, spot colours as the page sets them), into an RGB image of a
// region at the TIFFs' resolution or at a thumbnail's. Images are PNG files under
// ServerSetup\Preview\Sessions (thumbnails where the page names them), which the page streams.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using Beldevo.Brabetra.Client;
using Elecroc.Client.PreviewSession;

namespace Beldevo.Brabetra.ElecrocServer
{
    public partial class ElecrocClientService
    {
        readonly ConcurrentDictionary<int, TiffSession> _sessions = new ConcurrentDictionary<int, TiffSession>();
        int _lastSession;

        RetInt Answer(NewSession r)
        {
            var session = new TiffSession(Local(r.TiffPath).TrimEnd('/') + "/" + r.TiffName);
            int id = Interlocked.Increment(ref _lastSession);
            _sessions[id] = session;
            return new RetInt { Value = id };
        }

        /// <summary>1 when the session's TIFFs were written, added or removed since it was opened or last asked.</summary>
        RetInt Answer(IsSessionChanged r)
        {
            return new RetInt { Value = Session(r.SessionID).Refresh() ? 1 : 0 };
        }

        RetDotProp Answer(GetDotProp r)
        {
            TiffSession s = Session(r.SessionID);
            return new RetDotProp { PixelX = s.Width, PixelY = s.Height, Colors = s.Files.Keys.ToDictionary(c => c, c => s.CMYK(c)) };
        }

        /// <summary>The size of the thumbnail at ResXY dpi.</summary>
        RetDotProp Answer(GetThumbProp r)
        {
            TiffSession s = Session(r.SessionID);
            Size size = s.Scaled(r.ResXY / s.Resolution);
            return new RetDotProp { PixelX = size.Width, PixelY = size.Height, Colors = new Dictionary<string, float[]>() };
        }

        void Answer(SelectColors r)
        {
            Session(r.SessionID).Selected = (r.Colors ?? new string[0]).Where(c => !string.IsNullOrEmpty(c)).ToArray();
        }

        void Answer(SetSpotCMYK r)
        {
            TiffSession s = Session(r.SessionID);
            foreach (var kv in r.Colors ?? new Dictionary<string, float[]>())
                s.Spots[kv.Key] = kv.Value;
        }

        /// <summary>The region Rect (left, top, width, height) at the TIFFs' resolution.</summary>
        RetString Answer(CreateDotImage r)
        {
            return new RetString { Value = SessionImage(r.SessionID, "dot", 1f, r.Rect) };
        }

        /// <summary>The region Rect of the thumbnail at ResXY dpi.</summary>
        RetString Answer(CreateThumbImage r)
        {
            TiffSession s = Session(r.SessionID);
            return new RetString { Value = SessionImage(r.SessionID, "thumb", r.ResXY / s.Resolution, r.Rect) };
        }

        /// <summary>Writes the thumbnail (72 dpi) of the colours named (all when none) of the TIFF's face as DestPath\ThumbName; answers 0.</summary>
        RetInt Answer(ComposeThumbImg r)
        {
            var s = new TiffSession(Local(r.TiffPathName));
            s.Selected = (r.Colors ?? new string[0]).Where(c => !string.IsNullOrEmpty(c)).ToArray();
            string dir = Local(r.DestPath).TrimEnd('/');
            Directory.CreateDirectory(dir);
            float scale = 72f / s.Resolution;
            Size size = s.Scaled(scale);
            using (Bitmap bmp = s.Compose(scale, new Rectangle(Point.Empty, size)))
                bmp.Save(dir + "/" + r.ThumbName, r.ThumbName.EndsWith(".jpg", StringComparison.OrdinalIgnoreCase) ? ImageFormat.Jpeg : ImageFormat.Png);
            return new RetInt { Value = 0 };
        }

        TiffSession Session(int id)
        {
            TiffSession s;
            if (!_sessions.TryGetValue(id, out s))
                throw new ExceptionBase(-1, "No preview session " + id);
            return s;
        }

        string SessionImage(int id, string kind, float scale, int[] rect)
        {
            if (rect == null || rect.Length < 4 || rect[2] <= 0 || rect[3] <= 0)
                return null;
            string name = Beldevo.Brabetra.Preview.PreviewConfig.DEFAULT_LocalDir + @"\Sessions\" + id + "_" + kind + ".png";
            Directory.CreateDirectory(Path.GetDirectoryName(name));
            using (Bitmap bmp = Session(id).Compose(scale, new Rectangle(rect[0], rect[1], rect[2], rect[3])))
                bmp.Save(Local(name), ImageFormat.Png);
            return name;
        }
    }

    /// <summary>One face's dot files and what the page chose to see of them.</summary>
    class TiffSession
    {
        static readonly Dictionary<string, float[]> Process = new Dictionary<string, float[]>(StringComparer.OrdinalIgnoreCase)
        {
            { "Cyan", new[] { 1f, 0, 0, 0 } }, { "Magenta", new[] { 0, 1f, 0, 0 } },
            { "Yellow", new[] { 0, 0, 1f, 0 } }, { "Black", new[] { 0, 0, 0, 1f } },
        };

        readonly string _dir, _face;
        Dictionary<string, DateTime> _stamps;

        /// <summary>Colour to file, in the order of the file names.</summary>
        public Dictionary<string, string> Files;
        public readonly Dictionary<string, float[]> Spots = new Dictionary<string, float[]>();
        public string[] Selected = new string[0];
        public int Width, Height;
        public float Resolution;

        /// <summary>Opens the face of tiff: "face_colour.tif" gives the files face_*.tif; a name without "_" is one black separation.</summary>
        public TiffSession(string tiff)
        {
            if (!File.Exists(tiff))
                throw new ExceptionBase(-1, "No TIFF " + tiff);
            _dir = Path.GetDirectoryName(tiff);
            string name = Path.GetFileNameWithoutExtension(tiff);
            int sep = name.LastIndexOf('_');
            _face = sep < 0 ? null : name.Substring(0, sep);
            Load(tiff);
        }

        void Load(string tiff)
        {
            Files = _face == null ? new Dictionary<string, string> { { "Black", tiff } }
                : Directory.GetFiles(_dir, _face + "_*.tif").OrderBy(f => f, StringComparer.Ordinal)
                    .ToDictionary(f => Path.GetFileNameWithoutExtension(f).Substring(_face.Length + 1), f => f);
            _stamps = Files.Values.ToDictionary(f => f, File.GetLastWriteTimeUtc);
            using (Image img = Image.FromFile(Files.Values.First()))
            {
                Width = img.Width;
                Height = img.Height;
                Resolution = img.HorizontalResolution > 0 ? img.HorizontalResolution : 72f;
            }
        }

        /// <summary>Reloads the files when they changed since the last look; whether they had.</summary>
        public bool Refresh()
        {
            string first = Files.Values.First();
            var now = _face == null ? new[] { first } : Directory.GetFiles(_dir, _face + "_*.tif");
            bool changed = now.Length != _stamps.Count || now.Any(f => !_stamps.ContainsKey(f) || _stamps[f] != File.GetLastWriteTimeUtc(f));
            if (changed && now.Length > 0)
                Load(now.Contains(first) ? first : now[0]);
            return changed;
        }

        /// <summary>A process colour's CMYK, or a spot colour's as set (null until then).</summary>
        public float[] CMYK(string color)
        {
            float[] cmyk;
            return Process.TryGetValue(color, out cmyk) || Spots.TryGetValue(color, out cmyk) ? cmyk : null;
        }

        public Size Scaled(float scale)
        {
            return new Size(Math.Max(1, (int)Math.Ceiling(Width * scale)), Math.Max(1, (int)Math.Ceiling(Height * scale)));
        }

        /// <summary>
        /// The chosen colours (all when none is chosen) of the region (in pixels at scale) over
        /// white: each separation's ink (its dark share) times its CMYK, multiplied together.
        /// A spot colour without CMYK prints as black.
        /// </summary>
        public Bitmap Compose(float scale, Rectangle region)
        {
            int n = region.Width * region.Height;
            var ink = new float[4][];
            for (int i = 0; i < 4; i++)
                ink[i] = Enumerable.Repeat(1f, n).ToArray();
            foreach (string color in Selected.Length > 0 ? Selected.Where(Files.ContainsKey) : Files.Keys)
            {
                float[] cmyk = CMYK(color) ?? Process["Black"];
                byte[] grey = Grey(Files[color], scale, region);
                for (int p = 0; p < n; p++)
                {
                    float a = 1f - grey[p] / 255f;
                    for (int i = 0; i < 4; i++)
                        ink[i][p] *= 1f - a * cmyk[i];
                }
            }
            var bmp = new Bitmap(region.Width, region.Height, PixelFormat.Format24bppRgb);
            BitmapData data = bmp.LockBits(new Rectangle(0, 0, region.Width, region.Height), ImageLockMode.WriteOnly, PixelFormat.Format24bppRgb);
            var row = new byte[data.Stride];
            for (int y = 0; y < region.Height; y++)
            {
                for (int x = 0; x < region.Width; x++)
                {
                    int p = y * region.Width + x;
                    float k = ink[3][p];
                    row[x * 3] = (byte)(255 * ink[2][p] * k);
                    row[x * 3 + 1] = (byte)(255 * ink[1][p] * k);
                    row[x * 3 + 2] = (byte)(255 * ink[0][p] * k);
                }
                Marshal.Copy(row, 0, data.Scan0 + y * data.Stride, data.Stride);
            }
            bmp.UnlockBits(data);
            return bmp;
        }

        /// <summary>The separation's grey level (255 no ink) over the region, scaled.</summary>
        static byte[] Grey(string file, float scale, Rectangle region)
        {
            using (Image img = Image.FromFile(file))
            using (var bmp = new Bitmap(region.Width, region.Height, PixelFormat.Format24bppRgb))
            {
                using (Graphics g = Graphics.FromImage(bmp))
                {
                    g.Clear(Color.White);
                    g.InterpolationMode = scale < 1 ? InterpolationMode.HighQualityBilinear : InterpolationMode.NearestNeighbor;
                    g.DrawImage(img, new Rectangle(0, 0, region.Width, region.Height),
                        region.X / scale, region.Y / scale, region.Width / scale, region.Height / scale, GraphicsUnit.Pixel);
                }
                var grey = new byte[region.Width * region.Height];
                BitmapData data = bmp.LockBits(new Rectangle(0, 0, region.Width, region.Height), ImageLockMode.ReadOnly, PixelFormat.Format24bppRgb);
                var row = new byte[data.Stride];
                for (int y = 0; y < region.Height; y++)
                {
                    Marshal.Copy(data.Scan0 + y * data.Stride, row, 0, data.Stride);
                    for (int x = 0; x < region.Width; x++)
                        grey[y * region.Width + x] = (byte)((row[x * 3] + row[x * 3 + 1] + row[x * 3 + 2]) / 3);
                }
                bmp.UnlockBits(data);
                return grey;
            }
        }
    }
}
