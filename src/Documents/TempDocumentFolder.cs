using System;
using System.IO;

namespace Weldato.Dentrix.Core.Documents
{
    /// Where a document waits as a file while Dentrix imports it.
    internal sealed class TempDocumentFolder
    {
        public TempDocumentFolder(string directory)
        {
            Directory = directory;
        }

        public string Directory { get; }

        /// Writes the bytes to a new .pdf file of its own and returns its path.
        internal string Write(byte[] bytes)
        {
            System.IO.Directory.CreateDirectory(Directory);
            string path = Path.Combine(Directory, Guid.NewGuid().ToString("N") + ".pdf");
            using (var file = new FileStream(path, FileMode.CreateNew, FileAccess.Write))
            {
                file.Write(bytes, 0, bytes.Length);
            }

            return path;
        }
    }
}
