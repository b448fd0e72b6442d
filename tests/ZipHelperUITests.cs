/*
 * Runs the disk-level zip operations on real files in the test's temp folder. One test unpacks a
 * zip over a folder that already holds an older copy of a file. One merges an update archive into
 * an installed one through a temp folder. One checks that missing or broken input fails and leaves
 * the installed archive untouched.
 */
using System.Collections.Generic;
using System.IO;
using SharpZipLib;
using Xunit;

namespace QuanoFen.Tests
{
    public class ZipHelperUITests : TempFolderTest
    {
        [Fact]
        public void ExtractToFolderUnpacksTheMapZipKeepingItsFoldersAndOverwriting()
        {
            string ZipFilePath = Root + "map_v2.zip";
            string UnzippedFolderPath = Root + "map_v2" + @"\";
            File.WriteAllBytes(ZipFilePath, MakeZip("Mod/map_patch.ff", "patch", "User/config.cfg", "bind"));
            Directory.CreateDirectory(UnzippedFolderPath + @"Mod\");
            // A stale copy already exists, so the extract must overwrite it; with Overwrite false
            // the existing folder alone would make it fail.
            File.WriteAllText(UnzippedFolderPath + @"Mod\map_patch.ff", "stale");

            Assert.True(ZipHelperUI.ExtractToFolder(ZipFilePath, UnzippedFolderPath, true));

            Assert.Equal("patch", File.ReadAllText(UnzippedFolderPath + @"Mod\map_patch.ff"));
            // Both entry folders are recreated under the target folder.
            Assert.Equal("bind", File.ReadAllText(UnzippedFolderPath + @"User\config.cfg"));
        }

        [Fact]
        public void ExtractToZipMergesAnIwdIntoTheInstalledOne()
        {
            string InstallFullName = Root + "map.iwd";
            string UnzippedFolderPath = Root + "map_v2" + @"\";
            string FileFullName = Root + "update.iwd";
            File.WriteAllBytes(InstallFullName, MakeZip("images/a.iwi", "old", "images/b.iwi", "kept"));
            File.WriteAllBytes(FileFullName, MakeZip("images/a.iwi", "new"));

            // Overwrite and KeepEntries are both on, so the installed entries are loaded first;
            // the temp folder is map_v2, and the update file is deleted on success.
            Assert.True(ZipHelperUI.ExtractToZip(FileFullName, InstallFullName, true, true, UnzippedFolderPath, true));

            // a.iwi is replaced by the update while b.iwi, which the update lacks, is kept.
            Assert.Equal(new Dictionary<string, string> { { "images/a.iwi", "new" }, { "images/b.iwi", "kept" } }, ReadZip(File.ReadAllBytes(InstallFullName)));
            Assert.False(File.Exists(FileFullName));
            // Only the installed archive remains, so the temp zip and the update file have both
            // been deleted.
            Assert.Equal(new[] { InstallFullName }, Directory.GetFiles(Root, "*", SearchOption.AllDirectories));
        }

        [Fact]
        public void MissingOrBrokenZipsFailAndLeaveTheInstalledZipAlone()
        {
            string Broken = Root + "broken.zip";
            string InstallFullName = Root + "map.iwd";
            byte[] Installed = MakeZip("images/a.iwi", "old");
            File.WriteAllText(Broken, "not a zip");
            File.WriteAllBytes(InstallFullName, Installed);

            Assert.False(ZipHelperUI.ExtractToFolder(Root + "missing.zip", Root + @"out\", true));
            // A failed extract of a missing zip does not create that file.
            Assert.False(File.Exists(Root + "missing.zip"));
            Assert.False(ZipHelperUI.ExtractToFolder(Broken, Root + @"out\", true));
            // Merging the broken zip fails before anything is saved, so the installed bytes
            // checked next stay the same.
            Assert.False(ZipHelperUI.ExtractToZip(Broken, InstallFullName, true, true, Root + @"out\", true));
            Assert.Equal(Installed, File.ReadAllBytes(InstallFullName));
        }
    }
}
