/*
 * Base for tests that need scratch files: each instance makes a unique folder under the system
 * temp path and deletes it, with everything in it, on Dispose. It also builds zips in memory and
 * reads them back as name-to-text maps.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using ICSharpCode.SharpZipLib.Zip;

namespace QuanoFen.Tests
{
    public abstract class TempFolderTest : IDisposable
    {
        /// <summary>
        /// Ends with a separator, so tests can add file names to it by plain concatenation.
        /// </summary>
        protected readonly string Root = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N")) + Path.DirectorySeparatorChar;

        protected TempFolderTest()
        {
            Directory.CreateDirectory(Root);
        }

        public void Dispose()
        {
            Directory.Delete(Root, true);
        }

        // Pairs of entry name and content, a string or the bytes of a nested zip.
        protected static byte[] MakeZip(params object[] NamesAndContents)
        {
            MemoryStream Stream = new MemoryStream();
            using (ZipOutputStream ZOS = new ZipOutputStream(Stream))
            {
                for (int i = 0; i < NamesAndContents.Length; i += 2)
                {
                    // A byte array is stored as it is, which lets a zip be nested inside a zip;
                    // any other value must be a string and is stored as UTF-8. An odd number of
                    // arguments throws when i + 1 runs past the end.
                    byte[] Bytes = NamesAndContents[i + 1] as byte[] ?? Encoding.UTF8.GetBytes((string)NamesAndContents[i + 1]);
                    ZOS.PutNextEntry(new ZipEntry((string)NamesAndContents[i]));
                    ZOS.Write(Bytes, 0, Bytes.Length);
                }
            }
            // Runs after the using block, because disposing the zip stream is what finishes the
            // archive; a MemoryStream still returns its bytes after it is closed.
            return Stream.ToArray();
        }

        protected static Dictionary<string, string> ReadZip(byte[] Zip)
        {
            Dictionary<string, string> Entries = new Dictionary<string, string>();
            using (ZipFile ZF = new ZipFile(new MemoryStream(Zip)))
            {
                foreach (ZipEntry ZE in ZF)
                {
                    using (StreamReader Reader = new StreamReader(ZF.GetInputStream(ZE)))
                    {
                        // Names are kept as stored, with forward slashes. A duplicate entry name
                        // would make Add throw.
                        Entries.Add(ZE.Name, Reader.ReadToEnd());
                    }
                }
            }
            return Entries;
        }
    }
}
