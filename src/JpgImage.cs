using System;
using System.Drawing;
using System.IO;

namespace LogonChanger
{
    public class JpgImage : IDisposable
    {
        private readonly System.IO.MemoryStream _Stream = new System.IO.MemoryStream();
        private int quality;

        public int Quality
        {
            get => quality;
            set => quality = value;
        }
        public long Size
        {
            get
            {
                return _Stream.Length;
            }
        }

        public System.IO.MemoryStream Stream
        {
            get
            {
                return _Stream;
            }
        }


        public System.Drawing.Image Image
        {
            get
            {
                // A new Image on each call. GDI+ needs the stream to stay open for its lifetime,
                // so don't dispose this object while that Image is in use. Saving leaves the
                // position at the end, so decoding starts from the beginning.
                _Stream.Position = 0;
                return System.Drawing.Image.FromStream(_Stream);
            }
        }

        public void Dispose()
        {
            _Stream.Dispose();
        }

        public void WriteToFile(string path, bool createBackup) {
            // A missing parent directory is created first.
            var fi = new FileInfo(path);
            if (!fi.Directory.Exists) fi.Directory.Create();
            if (createBackup && fi.Exists) {
                // Any earlier backup is overwritten.
                fi.CopyTo(fi.FullName + ".bak", true);
            }
            // FileMode.Create truncates an existing file.
            using (var fileStream = new FileStream(path, FileMode.Create)) {
                // WriteTo copies the whole buffer whatever the current Position is.
                _Stream.WriteTo(fileStream);
                fileStream.Flush();
            }
        }
    }
}
