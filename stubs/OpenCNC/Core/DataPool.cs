// Stand-in for the maker's shared data pool (Calleno.OpenCNC.DataPool.ImagePool): pictures loaded once by name and kept in
// one ImageList, so list views can show them by index. A name is a file path, or a path relative to a resource root given to
// ResMap (the root added last wins).
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace Calleno.OpenCNC
{
    public static class DataPool
    {
        public static class ImagePool
        {
            /// <summary>The pictures added so far; the key of each is its name.</summary>
            public static readonly ImageList ImageList = new ImageList { ColorDepth = ColorDepth.Depth32Bit, ImageSize = new Size(32, 32) };

            public static void AddImageItem(string szName)
            {
                if (string.IsNullOrEmpty(szName) || ImageList.Images.ContainsKey(szName)) return;
                string file = Find(szName);
                if (file == null) return;
                try { using (Image img = Image.FromFile(file)) ImageList.Images.Add(szName, new Bitmap(img)); }
                catch (Exception e) when (e is OutOfMemoryException || e is IOException || e is ArgumentException) { }
            }

            /// <summary>The index of a picture, -1 when it was not added or could not be read.</summary>
            public static int ImageIndex(string szName)
            {
                return string.IsNullOrEmpty(szName) ? -1 : ImageList.Images.IndexOfKey(szName);
            }

            static string Find(string szName)
            {
                string[] roots = ResMap.Roots;
                for (int i = roots.Length - 1; i >= 0; i--)
                {
                    string f = ResMap.OsPath(roots[i] + "\\" + szName.TrimStart('\\'));
                    if (File.Exists(f)) return f;
                }
                string p = ResMap.OsPath(szName);
                return File.Exists(p) ? p : null;
            }
        }
    }
}
