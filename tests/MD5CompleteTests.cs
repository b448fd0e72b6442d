/*
 * Checks the MD5 helpers against fixed expected digests, each test working in its own temporary
 * folder from TempFolderTest. A file's digest depends on both its bytes and its file name. A
 * folder's digest covers the files in its subfolders. Missing paths, and a file that another
 * stream holds locked, give null instead of throwing.
 */
using System.IO;
using System.Text;
using Xunit;

namespace QuanoFen.Tests
{
    public class MD5CompleteTests : TempFolderTest
    {
        private const string PatchMD5 = "41976fa23f8de7de81e78e7880cc6bca"; // MD5 of "patch data" merged with "nazi_zombie_x_patch.ff"

        [Fact]
        public void GetMD5FileMergesTheBytesMD5WithTheFileName()
        {
            string PatchPath = Root + "nazi_zombie_x_patch.ff";
            File.WriteAllText(PatchPath, "patch data");

            // The file and its name are both fixed here, so the digest must match the constant
            // exactly.
            Assert.Equal(PatchMD5, MD5Complete.GetMD5File(PatchPath));
        }

        [Fact]
        public void GetMD5FileDiffersByNameIgnoresATrailingSlashAndIsNullForAMissingFile()
        {
            string PatchPath = Root + "nazi_zombie_x_patch.ff";
            string RenamedPath = Root + "nazi_zombie_y_patch.ff";
            File.WriteAllText(PatchPath, "patch data");
            File.WriteAllText(RenamedPath, "patch data");

            // Same bytes under another name must give another digest, so the name really is part
            // of the hash.
            Assert.NotEqual(PatchMD5, MD5Complete.GetMD5File(RenamedPath));
            // A trailing backslash is dropped before the name is read, so the path still resolves
            // to the same file and digest.
            Assert.Equal(PatchMD5, MD5Complete.GetMD5File(PatchPath + @"\"));
            Assert.Null(MD5Complete.GetMD5File(Root + "missing.ff"));
        }

        [Fact]
        public void GetMD5HashesStringsAndBytes()
        {
            Assert.Equal("900150983cd24fb0d6963f7d28e17f72", MD5Complete.GetMD5("abc"));
            // The string overload and the byte overload must agree when the string's ASCII bytes
            // are passed.
            Assert.Equal("900150983cd24fb0d6963f7d28e17f72", MD5Complete.GetMD5(Encoding.ASCII.GetBytes("abc")));
        }

        [Fact]
        public void GetMd5DirectoryMergesEveryFileMD5WithTheFolderNameAndIsNullForAMissingFolder()
        {
            string Folder = Root + "maps";
            // The only file sits one level down in sub, so the expected digest shows that nested
            // folders are walked.
            string SubFolder = Path.Combine(Folder + @"\", "sub");
            Directory.CreateDirectory(SubFolder);
            File.WriteAllText(Path.Combine(SubFolder, "nazi_zombie_x_patch.ff"), "patch data");

            Assert.Equal("e9a2e75f784ff63c9d2f6954a69e213c", MD5Complete.GetMd5Directory(Folder));
            Assert.Null(MD5Complete.GetMd5Directory(Root + "missing"));
        }

        [Fact]
        public void GetMd5DirectoryIsNullWhileAFileInItCanNotBeRead()
        {
            string Folder = Root + "maps";
            string PatchPath = Path.Combine(Folder + @"\", "nazi_zombie_x_patch.ff");
            Directory.CreateDirectory(Folder + @"\");
            File.WriteAllText(PatchPath, "patch data");

            Assert.NotNull(MD5Complete.GetMd5Directory(Folder));
            // FileShare.None makes every other open of the file fail until this stream is
            // disposed, so the folder digest must come back null inside this block.
            using (new FileStream(PatchPath, FileMode.Open, FileAccess.Read, FileShare.None))
            {
                Assert.Null(MD5Complete.GetMd5Directory(Folder));
            }
        }
    }
}
