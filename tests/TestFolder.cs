using System;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.IO.Compression;
using Xunit;

// Forms and the process-wide settings, environment and encodings are shared: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Gallery.Tests
{
    /// <summary>
    /// A new folder under the temp path, with the gallery cache that ThumbUtility.InitializeCache
    /// makes, deleted with everything in it on Dispose.
    /// </summary>
    public sealed class TestFolder : IDisposable
    {
        public readonly string Path;

        public TestFolder()
        {
            Path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "gallery-test-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path);
            Manina.Windows.Forms.ThumbUtility.InitializeCache(Path);
        }

        public string File(string name, string text = "text")
        {
            string path = System.IO.Path.Combine(Path, name);
            System.IO.File.WriteAllText(path, text);
            return path;
        }

        /// <summary>
        /// A zip of the given entries; an entry is a name and its bytes.
        /// </summary>
        public string Zip(string name, params Tuple<string, byte[]>[] entries)
        {
            string path = System.IO.Path.Combine(Path, name);
            using (var archive = new ZipArchive(System.IO.File.Create(path), ZipArchiveMode.Create))
            {
                foreach (var entry in entries)
                {
                    using (Stream stream = archive.CreateEntry(entry.Item1).Open())
                    {
                        stream.Write(entry.Item2, 0, entry.Item2.Length);
                    }
                }
            }
            return path;
        }

        /// <summary>
        /// A two-second test video made by ffmpeg.
        /// </summary>
        public string Video(string name)
        {
            string path = System.IO.Path.Combine(Path, name);
            Run("ffmpeg", "-loglevel error -f lavfi -i testsrc=duration=2:size=320x240:rate=25 \"" + path + "\"");
            return path;
        }

        public static void Run(string fileName, string arguments)
        {
            using (Process process = Process.Start(new ProcessStartInfo(fileName, arguments) { UseShellExecute = false }))
            {
                process.WaitForExit();
                Assert.Equal(0, process.ExitCode);
            }
        }

        /// <summary>
        /// The bytes of a PNG of the given size in one colour.
        /// </summary>
        public static byte[] Image(int width, int height, Color color)
        {
            using (var bitmap = new Bitmap(width, height))
            using (var stream = new MemoryStream())
            {
                using (Graphics g = Graphics.FromImage(bitmap))
                {
                    g.Clear(color);
                }
                bitmap.Save(stream, ImageFormat.Png);
                return stream.ToArray();
            }
        }

        public void Dispose()
        {
            Directory.Delete(Path, true);
        }
    }
}
