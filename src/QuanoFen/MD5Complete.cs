/*
 * Produces MD5-based fingerprints, as lowercase hex strings, for single files and for folder
 * trees. Each public method returns null rather than throwing when a step fails. A file's
 * fingerprint hashes its bytes, then hashes that hex together with the file name. A folder's
 * fingerprint hashes the fingerprints of all files beneath it plus the folder's own name. Changing
 * the concatenation order or the text encodings changes every result.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Linq;
using System.Collections.Generic;

namespace QuanoFen
{
    public static class MD5Complete
    {
        /// <summary>
        /// For a file named a.ff, the result is MergeMD5s(hex MD5 of its bytes, "a.ff"), so
        /// identical content under another name gives a different value. A missing file or a read
        /// error gives null.
        /// </summary>
        public static string GetMD5File(string path)
        {
            path = PathToPathFile(path);

            if (!File.Exists(path))
            {
                return null;
            }

            try
            {
                return MergeMD5s(GetMD5(File.ReadAllBytes(path)), Path.GetFileName(path));
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Checks for the folder with a backslash appended, after PathToPathFile stripped any
        /// trailing one. If any file's fingerprint is null, the whole result is null. The folder
        /// name is added last, and the order in which Directory.GetFiles lists files feeds straight
        /// into the result.
        /// </summary>
        public static string GetMd5Directory(string path)
        {
            path = PathToPathFile(path);

            if (!Directory.Exists(path + "\\"))
            {
                return null;
            }

            try
            {
                var filePaths = Directory.GetFiles(path + "\\", "*", SearchOption.AllDirectories);
                List<string> FileMD5s = new List<string>();
                foreach (var item in filePaths)
                {
                    FileMD5s.Add(GetMD5File(item));
                }
                if (FileMD5s.Contains(null))
                {
                    return null;
                }

                FileMD5s.Add(Path.GetFileName(path));
                return MergeMD5s(FileMD5s.ToArray());
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Merges multiple MD5s into one MD5.
        /// </summary>
        /// <param name="md5s">The MD5s to merge.</param>
        /// <returns>A single MD5 resulting from the md5s.</returns>
        public static string MergeMD5s(params string[] md5s)
        {
            try
            {
                string Merged = "";
                foreach (var item in md5s)
                {
                    Merged += item;
                }

                // Hashes the joined text using Encoding.Default, the system code page, while
                // GetMD5(string) uses UTF-8, so the two can differ for the same non-ASCII text.
                // Null items join as empty text.
                byte[] data = MD5.Create().ComputeHash(Encoding.Default.GetBytes(Merged));

                StringBuilder sBuilder = new StringBuilder();

                for (int i = 0; i < data.Length; i++)
                {
                    sBuilder.Append(data[i].ToString("x2"));
                }

                return sBuilder.ToString();
            }
            catch (Exception)
            {
                return null;
            }
        }

        public static string GetMD5(string str)
        {
            try
            {
                byte[] data = MD5.Create().ComputeHash(Encoding.UTF8.GetBytes(str));
                return GetMD5Base(data);
            }
            catch (Exception)
            {
                return null;
            }
        }

        public static string GetMD5(byte[] bytes)
        {
            try
            {
                byte[] data = MD5.Create().ComputeHash(bytes);
                return GetMD5Base(data);
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Formats each byte as two lowercase hex digits, giving 32 characters for an MD5 hash.
        /// </summary>
        static string GetMD5Base(byte[] data)
        {
            try
            {
                StringBuilder sBuilder = new StringBuilder();

                for (int i = 0; i < data.Length; i++)
                {
                    sBuilder.Append(data[i].ToString("x2"));
                }

                return sBuilder.ToString();
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Drops one trailing backslash, so C:\maps\ becomes C:\maps. Needs a non-empty path,
        /// because the last character is indexed.
        /// </summary>
        static string PathToPathFile(string path)
        {
            if (path[path.Length - 1] == '\\')
            {
                return path.Remove(path.Length - 1);
            }
            else
            {
                return path;
            }
        }
    }
}
