/*
 * A read-only file stream that deletes its file once closed, so disposing it in a using block also
 * removes the temporary file.
 */
using System.IO;

namespace MellaLor.Utilities.ElvoLix.Files
{
    public class StreamTempFileReader : FileStream
    {
        public string FilePath { get; private set; }

        public StreamTempFileReader(string path)
            : base(path, FileMode.Open, FileAccess.Read)
        {
            FilePath = path;
        }

        public override void Close()
        {
            base.Close();
            File.Delete(FilePath);
        }
    }
}
