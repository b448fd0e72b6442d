/*
 * Tests ZipHelper on zips built in memory. They cover extracting to memory and to disk, expanding
 * nested archives, inserting, merging, deleting and saving entries, and the folder tree view.
 * Entry names use forward slashes inside the zip, while extracted files carry backslash relative
 * paths.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using SharpZipLib;
using Xunit;

namespace QuanoFen.Tests
{
    public class ZipHelperTests : TempFolderTest
    {
        /// <summary>
        /// Holds a plain file and a nested .iwd archive under Mod, and one file at the root, in
        /// that order.
        /// </summary>
        private static readonly byte[] MapZip = MakeZip("Mod/map_patch.ff", "patch", "Mod/map.iwd", MakeZip("images/a.iwi", "image"), "readme.txt", "read");

        [Fact]
        public void ExtractReadsFilesWithTheirFoldersAndExpandsNestedArchives()
        {
            List<MemoryFile> Files = new ZipHelper(MapZip).Extract();

            // Each file's relative path ends in a backslash and the files come back in entry
            // order, so the joined paths read as Windows paths.
            Assert.Equal(new[] { "Mod\\map_patch.ff", "Mod\\map.iwd", "readme.txt" }, Files.Select(F => F.RelativePath + F.FileName));
            Assert.Equal("patch", Encoding.UTF8.GetString(Files[0].Bytes));
            Assert.False(Files[0].IsZip);
            // The .iwd entry is opened as an archive, so its own entries show up in Files.
            Assert.True(Files[1].IsZip);
            Assert.Equal("images\\a.iwi", Files[1].Files.Single().RelativePath + Files[1].Files.Single().FileName);
            Assert.Equal("image", Encoding.UTF8.GetString(Files[1].Files.Single().Bytes));
        }

        [Fact]
        public void ExtractToAFolderWritesEachFileUnderItsFolder()
        {
            string ExtractTo = Root + "out";

            // A non-null result means the files were written; the target folder is passed with a
            // trailing backslash.
            Assert.NotNull(new ZipHelper(MapZip).Extract(ExtractTo + @"\"));

            Assert.Equal("patch", File.ReadAllText(ExtractTo + @"\" + @"Mod\" + "map_patch.ff"));
            Assert.Equal("read", File.ReadAllText(ExtractTo + @"\" + "readme.txt"));
        }

        [Fact]
        public void ExtractSingleReadsOneEntry()
        {
            MemoryFile File = new ZipHelper(MapZip).ExtractSingle("Mod/map_patch.ff");

            // The entry is asked for with a forward slash but comes back with a backslash relative
            // path, as Extract gives.
            Assert.Equal("Mod\\", File.RelativePath);
            Assert.Equal("map_patch.ff", File.FileName);
            Assert.Equal("patch", Encoding.UTF8.GetString(File.Bytes));
        }

        [Fact]
        public void ExtractionsAreNullForAnEmptyOrBrokenZipAndAMissingEntry()
        {
            // An empty helper and bytes that are not a zip both extract to null instead of an
            // empty list.
            Assert.Null(new ZipHelper().Extract());
            Assert.Null(new ZipHelper(Encoding.ASCII.GetBytes("not a zip")).Extract());
            Assert.Null(new ZipHelper(MapZip).ExtractSingle("Mod/missing.ff"));
        }

        [Fact]
        public void ExtractionsKeepTheOuterFilesWhenAnInnerArchiveIsEmptyOrBroken()
        {
            // The .iwd holds an empty archive made by an empty helper, and broken.zip holds plain
            // text under a zip name.
            byte[] Zip = MakeZip("Mod/map_patch.ff", "patch", "Mod/empty.iwd", new ZipHelper().GetZip(), "Mod/broken.zip", "not a zip");
            ZipHelper ZH = new ZipHelper(Zip);

            List<MemoryFile> Files = ZH.Extract();

            Assert.Equal(new[] { "map_patch.ff", "empty.iwd", "broken.zip" }, Files.Select(F => F.FileName));
            // An inner archive with no entries gives an empty list, not null, and the outer files
            // are still returned.
            Assert.Empty(Files[1].Files);
            Assert.Empty(ZH.ExtractSingle("Mod/empty.iwd").Files);
            // The broken inner zip is not expanded, so its raw bytes are kept.
            Assert.Equal("not a zip", Encoding.UTF8.GetString(ZH.ExtractSingle("Mod/broken.zip").Bytes));
        }

        [Fact]
        public void InsertAddsEntriesAndMergeReplacesSameNamedOnesKeepingTheOthers()
        {
            string FileToAdd = Root + "map_patch.ff";
            File.WriteAllText(FileToAdd, "old");
            ZipHelper ZH = new ZipHelper();

            Assert.True(ZH.Insert(FileToAdd));
            // The backslash in the given entry path is stored as a forward slash, as the expected
            // map shows.
            Assert.True(ZH.Insert(Encoding.UTF8.GetBytes("kept"), "Mod\\mod.ff"));
            Assert.True(ZH.Merge(MakeZip("map_patch.ff", "new", "Mod/extra.ff", "extra")));

            // map_patch.ff now holds new, so Merge replaced the same-named entry, while the entry
            // added by Insert survived.
            Assert.Equal(new Dictionary<string, string> { { "map_patch.ff", "new" }, { "Mod/mod.ff", "kept" }, { "Mod/extra.ff", "extra" } }, ReadZip(ZH.GetZip()));
            // Missing files make Insert and Merge return false instead of throwing.
            Assert.False(ZH.Insert(Root + "missing.ff"));
            Assert.False(ZH.Merge(Root + "missing.zip"));
        }

        [Fact]
        public void EditEntryDeletesAnEntry()
        {
            ZipHelper ZH = new ZipHelper(MapZip);

            Assert.True(ZH.EditEntry("Mod/map.iwd", EditEntryOptions.Delete));

            Assert.Equal(new[] { "Mod/map_patch.ff", "readme.txt" }, ReadZip(ZH.GetZip()).Keys);
        }

        [Fact]
        public void SaveZipWritesToAPathOrToTag0()
        {
            ZipHelper ZH = new ZipHelper(MapZip);
            ZH.Tag = new object[] { Root + "tagged.zip" };

            Assert.True(ZH.SaveZip(Root + "saved.zip"));
            Assert.True(ZH.SaveZip());

            // With no edits, saving writes back exactly the bytes that were loaded.
            Assert.Equal(MapZip, File.ReadAllBytes(Root + "saved.zip"));
            Assert.Equal(MapZip, File.ReadAllBytes(Root + "tagged.zip"));
            ZH.Tag = new object[] { null };
            // With a null first Tag item there is nowhere to save, so the call fails.
            Assert.False(ZH.SaveZip());
        }

        [Fact]
        public void ClearZipEmptiesTheZip()
        {
            ZipHelper ZH = new ZipHelper(MapZip);

            Assert.True(ZH.ClearZip());

            // After clearing, Extract gives null, the same as for a helper with no zip.
            Assert.Null(ZH.Extract());
        }

        [Fact]
        public void ViewZipBuildsTheFolderTree()
        {
            DirectoryViewer View = new ZipHelper(MakeZip("Mod/a.ff", "a", "Mod/b.ff", "b", "readme.txt", "read")).ViewZip();

            // The root holds only readme.txt; files in folders sit in subdirectory nodes named
            // without a slash.
            Assert.Equal(new[] { "readme.txt" }, View.Files.Keys);
            Assert.Equal(new[] { "Mod" }, View.SubDirectories.Keys);
            Assert.Equal(new[] { "a.ff", "b.ff" }, View.SubDirectories["Mod"].Files.Keys);
            Assert.Empty(View.SubDirectories["Mod"].SubDirectories);
        }
    }
}
