/*
 * Holds a ZIP archive as a byte array and edits it in memory with SharpZipLib. Each constructor
 * fills that array from a file (creating an empty archive on disk first if none exists), from
 * given bytes, or as a new empty archive. Reads (Extract, ExtractSingle, ViewZip) parse the array
 * and descend into nested .zip and .iwd entries. Writes (Insert, Merge, EditEntry) copy the array
 * into a growable stream, let SharpZipLib rewrite it and replace the array with the result.
 * Nothing reaches disk until SaveZip is called or an ExtractTo folder is given, and public methods
 * report failure by returning null or false.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ICSharpCode.SharpZipLib.Zip;

namespace SharpZipLib
{
    public class ZipHelper
    {
        /// <summary>
        /// Helper to make working with SharpZipLib easier. Supports extracting, merging, adding, and deleting zip archives all in memory.
        /// </summary>

        public ZipHelper(string ZipFile) // ZipFile is path and name of zip file!
        {
            // A missing file is first created as an empty archive by NewZipUI, then read back. If
            // that creation failed, ReadAllBytes throws out of the constructor.
            if (!File.Exists(ZipFile))
            {
                NewZipUI(ZipFile);
            }
            Zip = File.ReadAllBytes(ZipFile);
        }

        /// <summary>
        /// Uses the given array as is. Later edits assign a new array to the field rather than
        /// writing into the caller's array.
        /// </summary>
        public ZipHelper(byte[] ZipFile) // Zip is zip file in bytes!
        {
            Zip = ZipFile;
        }

        public ZipHelper() // makes new zip in memory!
        {
            Zip = NewZipMemory();
        }

        public object[] Tag { get; set; }

        #region Fields

        private byte[] Zip;

        #endregion Fields

        #region Methods

        #region Public

        /// <summary>
        /// Reads every entry in order with ZipInputStream and splits each name into FileName and
        /// RelativePath. For example, maps/x.ff gives x.ff and maps with a backslash added.
        /// Directory entries get an empty FileName and no bytes. Returns null for an archive with
        /// no entries or on any error, and writes to ExtractTo only after the whole archive has
        /// been read.
        /// </summary>
        public List<MemoryFile> Extract(string ExtractTo = null)
        {
            try
            {
                List<MemoryFile> Files = new List<MemoryFile>();
                MemoryStream mStream = new MemoryStream(Zip);
                ZipInputStream ZIS = new ZipInputStream(mStream);
                ZipEntry ZE;
                bool Found = false;
                while ((ZE = ZIS.GetNextEntry()) != null) //extract everything
                {
                    Found = true;
                    MemoryFile MF = new MemoryFile();

                    MF.FileName = Path.GetFileName(ZE.Name);
                    MF.RelativePath = Path.GetDirectoryName(ZE.Name);
                    if (!string.IsNullOrWhiteSpace(MF.RelativePath))
                    {
                        MF.RelativePath += "\\";
                    }
                    MF.IsFile = ZE.IsFile;
                    if (MF.FileName != string.Empty)
                    {
                        MemoryStream mStrm = new MemoryStream();
                        int size;
                        byte[] buffer = new byte[4096];
                        do
                        {
                            size = ZIS.Read(buffer, 0, buffer.Length);
                            mStrm.Write(buffer, 0, size);
                        } while (size > 0);
                        mStrm.Close();

                        MF.Bytes = mStrm.ToArray();
                    }
                    // .zip and .iwd entries are also parsed as archives, with their contents kept
                    // in Files. A nested archive that cannot be read yields an empty array instead
                    // of failing the outer extract. The extension check is case-sensitive.
                    if (Path.GetExtension(MF.FileName) == ".zip" || Path.GetExtension(MF.FileName) == ".iwd")
                    {
                        MF.IsZip = true;
                        ZipHelper ZH = new ZipHelper(MF.Bytes);
                        MF.Files = (ZH.Extract(null) ?? new List<MemoryFile>()).ToArray();
                    }
                    Files.Add(MF);
                }
                ZIS.Close();
                mStream.Close();
                if (!Found)
                {
                    return null;
                }
                if (ExtractTo != null)
                {
                    Directory.CreateDirectory(ExtractTo);
                    // Strips one trailing backslash so that joined paths contain exactly one
                    // separator.
                    if (ExtractTo[ExtractTo.Length - 1] == '\\')
                    {
                        ExtractTo = ExtractTo.Remove(ExtractTo.Length - 1);
                    }
                    foreach (var item in Files)
                    {
                        // Skips entries whose joined path resolves outside ExtractTo, such as
                        // names containing ..\.
                        if (!IsInsideFolder(ExtractTo, ExtractTo + "\\" + item.RelativePath + item.FileName))
                        {
                            continue;
                        }
                        Directory.CreateDirectory(ExtractTo + "\\" + item.RelativePath);
                        if (item.IsFile)
                        {
                            File.WriteAllBytes(ExtractTo + "\\" + item.RelativePath + item.FileName, item.Bytes);
                        }
                    }
                }
                return Files;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Finds the entry by exact name through ZipFile rather than scanning every entry. A name
        /// with no match leaves ZE null, the next line throws, and the method returns null.
        /// Otherwise it works like one pass of Extract, including nested archives and the ExtractTo
        /// check.
        /// </summary>
        public MemoryFile ExtractSingle(string EntryNameToExtract, string ExtractTo = null)
        {
            try
            {
                MemoryStream mStream = new MemoryStream(Zip);
                ZipInputStream ZIS = new ZipInputStream(mStream);
                ZipFile ZF = new ZipFile(mStream);
                ZipEntry ZE = ZF.GetEntry(EntryNameToExtract);
                MemoryFile MF = new MemoryFile();
                MF.FileName = Path.GetFileName(ZE.Name);
                MF.RelativePath = Path.GetDirectoryName(ZE.Name);
                if (!string.IsNullOrWhiteSpace(MF.RelativePath))
                {
                    MF.RelativePath += "\\";
                }
                MF.IsFile = ZE.IsFile;
                if (MF.FileName != string.Empty)
                {
                    MemoryStream mStrm = new MemoryStream();
                    Stream entryStream = ZF.GetInputStream(ZE);
                    int size;
                    byte[] buffer = new byte[4096];
                    do
                    {
                        size = entryStream.Read(buffer, 0, buffer.Length);
                        mStrm.Write(buffer, 0, size);
                    } while (size > 0);
                    mStrm.Close();

                    MF.Bytes = mStrm.ToArray();
                }
                if (Path.GetExtension(MF.FileName) == ".zip" || Path.GetExtension(MF.FileName) == ".iwd")
                {
                    MF.IsZip = true;
                    ZipHelper ZH = new ZipHelper(MF.Bytes);
                    MF.Files = (ZH.Extract(null) ?? new List<MemoryFile>()).ToArray();
                }
                ZIS.Close();
                mStream.Close();
                if (ExtractTo != null)
                {
                    Directory.CreateDirectory(ExtractTo);
                    if (ExtractTo[ExtractTo.Length - 1] == '\\')
                    {
                        ExtractTo = ExtractTo.Remove(ExtractTo.Length - 1);
                    }
                    if (IsInsideFolder(ExtractTo, ExtractTo + "\\" + MF.RelativePath + MF.FileName))
                    {
                        Directory.CreateDirectory(ExtractTo + "\\" + MF.RelativePath);
                        if (MF.IsFile)
                        {
                            File.WriteAllBytes(ExtractTo + "\\" + MF.RelativePath + MF.FileName, MF.Bytes);
                        }
                    }
                }
                return MF;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// EntryName defaults to the file's own name at the archive root.
        /// </summary>
        public bool Insert(string FileToAdd, string EntryName = null)
        {
            try
            {
                if (EntryName == null)
                {
                    EntryName = Path.GetFileName(FileToAdd);
                }
                DoInsert(File.ReadAllBytes(FileToAdd), EntryName);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public bool Insert(byte[] FileToAdd, string EntryName)
        {
            try
            {
                DoInsert(FileToAdd, EntryName);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Adds every file entry of another archive into this one, as DoMerge does.
        /// </summary>
        public bool Merge(byte[] FileToMerge)
        {
            try
            {
                DoMerge(FileToMerge);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public bool Merge(string FileToMerge)
        {
            try
            {
                DoMerge(File.ReadAllBytes(FileToMerge));
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Only EditEntryOptions.Delete changes anything; any other option commits an unchanged
        /// update. The array is copied into an empty MemoryStream because a stream built directly
        /// over an array cannot be resized while SharpZipLib rewrites it.
        /// </summary>
        public bool EditEntry(string EntryToEdit, EditEntryOptions Options)
        {
            try
            {
                MemoryStream MemStr = new MemoryStream();
                MemStr.Write(Zip, 0, Zip.Length);

                ZipFile ZF = new ZipFile(MemStr);
                ZF.BeginUpdate();
                if (Options == EditEntryOptions.Delete)
                {
                    ZF.Delete(EntryToEdit);
                }
                ZF.CommitUpdate();
                // With IsStreamOwner cleared, Close leaves MemStr open, and its bytes then become
                // the new archive.
                ZF.IsStreamOwner = false;
                ZF.Close();
                Zip = MemStr.ToArray();
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Returns the internal array itself, not a copy.
        /// </summary>
        public byte[] GetZip()
        {
            return Zip;
        }

        public bool SaveZip(string ZipNameAndPath)
        {
            try
            {
                if (Path.GetDirectoryName(ZipNameAndPath) != "")
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(ZipNameAndPath));
                }
                File.WriteAllBytes(ZipNameAndPath, Zip);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Saves to the path held in Tag[0]. A null Tag or an empty array throws inside the try and
        /// gives false.
        /// </summary>
        public bool SaveZip()
        {
            try
            {
                if (Tag[0] == null)
                {
                    return false;
                }
                var path = Convert.ToString(Tag[0]);
                if (Path.GetDirectoryName(path) != "")
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(path));
                }
                File.WriteAllBytes(path, Zip);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Replaces the contents with a new empty archive.
        /// </summary>
        public bool ClearZip()
        {
            try
            {
                Zip = NewZipMemory();
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Builds a folder tree of the file entries from Extract, splitting RelativePath on
        /// backslashes and dropping empty segments. Nested archives appear as single files, and
        /// their Files are not added to the tree. If Extract returns null, ToArray throws and the
        /// result is null.
        /// </summary>
        public DirectoryViewer ViewZip()
        {
            try
            {
                var ExtractedFiles = Extract(null).ToArray();
                var retr = new DirectoryViewer();
                foreach (var item in ExtractedFiles)
                {
                    if (item.IsFile)
                    {
                        retr = PopulateZipFileViewer(item.RelativePath.Split(new[] { '\\' }, StringSplitOptions.RemoveEmptyEntries), item, retr);
                    }
                }
                return retr;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Finds or creates one DirectoryViewer per path segment, recursing with the first segment
        /// removed, and stores the file at the last level. A second file with the same name at that
        /// level replaces the first. For segments maps and a, it descends into maps, then into a.
        /// Returns the same ToPopulate it was given, filled in place.
        /// </summary>
        private DirectoryViewer PopulateZipFileViewer(string[] PathSegments, MemoryFile File, DirectoryViewer ToPopulate)
        {
            //if this is the end of the path segments
            if (PathSegments.Length == 0)
            {
                if (ToPopulate.Files.ContainsKey(File.FileName))
                {
                    ToPopulate.Files[File.FileName] = File;
                }
                else
                {
                    ToPopulate.Files.Add(File.FileName, File);
                }

                //if the directory has our folder, run this function
                //with that folder's directory viewer and the folder name removed from the string array
            }
            else if (ToPopulate.SubDirectories.ContainsKey(PathSegments[0]))
            {
                List<string> tempSegments = new List<string>(PathSegments);
                tempSegments.RemoveAt(0);
                PopulateZipFileViewer(tempSegments.ToArray(), File, ToPopulate.SubDirectories[PathSegments[0]]);

                //if the directory doesnt have our folder
                //create a new directory viewer, add it to this one, then run this function
                //with the new directory viewer and the folder name removed from the string array
            }
            else
            {
                ToPopulate.SubDirectories.Add(PathSegments[0], new DirectoryViewer());
                List<string> tempSegments = new List<string>(PathSegments);
                tempSegments.RemoveAt(0);
                PopulateZipFileViewer(tempSegments.ToArray(), File, ToPopulate.SubDirectories[PathSegments[0]]);
            }

            return ToPopulate;
        }

        #endregion Public

        #region Private

        /// <summary>
        /// Compares full paths after any .. is resolved, with the root ending in a separator, so
        /// C:\out2\f does not count as inside C:\out. Letter case is ignored.
        /// </summary>
        private static bool IsInsideFolder(string Folder, string TargetPath)
        {
            string Root = Path.GetFullPath(Folder + "\\");
            return Path.GetFullPath(TargetPath).StartsWith(Root, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Extracts the other archive and inserts each file entry under its relative path.
        /// Directory entries are skipped, and nested archives go in as their raw bytes. Each insert
        /// rewrites the whole array. An archive with no entries makes Extract return null, so
        /// ToArray throws and Merge returns false.
        /// </summary>
        private void DoMerge(byte[] FileToMerge)
        {
            ZipHelper TempHelp = new ZipHelper(FileToMerge);
            var Entries = TempHelp.Extract(null).ToArray();
            foreach (var item in Entries)
            {
                if (item.IsFile)
                {
                    string EntryName = item.RelativePath + item.FileName;
                    DoInsert(item.Bytes, EntryName);
                }
            }
        }

        /// <summary>
        /// Copies the current array into TempZip by hand so that SharpZipLib can grow the stream
        /// while adding the entry. The new data is supplied through CustomIStaticDataSource. With
        /// IsStreamOwner cleared, Close leaves TempZip open, so its bytes become the new array.
        /// </summary>
        private void DoInsert(byte[] FileToAdd, string EntryName)
        {
            MemoryStream IncomingZip = new MemoryStream(Zip);
            MemoryStream TempZip = new MemoryStream();
            MemoryStream MemFile = new MemoryStream(FileToAdd);

            int size;
            byte[] buffer = new byte[4096];
            do
            {
                size = IncomingZip.Read(buffer, 0, buffer.Length);
                TempZip.Write(buffer, 0, size);
            } while (size > 0);

            ZipFile ZF = new ZipFile(TempZip);
            ZF.BeginUpdate();
            ZF.Add(new CustomIStaticDataSource(MemFile), EntryName);
            ZF.CommitUpdate();
            ZF.IsStreamOwner = false;
            ZF.Close();
            MemFile.Close();

            Zip = TempZip.ToArray();

            TempZip.Close();
            IncomingZip.Close();
        }

        /// <summary>
        /// Writes an empty archive file, first creating its folder when the path includes one. The
        /// bytes are the ZIP end record signature padded with zeros to 22 bytes, the same bytes
        /// NewZipMemory returns.
        /// </summary>
        private bool NewZipUI(string ZipNameAndPath)
        {
            try
            {
                if (Path.GetDirectoryName(ZipNameAndPath) != "")
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(ZipNameAndPath));
                }

                byte[] NewZip = System.Text.Encoding.ASCII.GetBytes(("PK" + (char)5 + (char)6).PadRight(22, '\0'));

                FileStream s = File.Create(ZipNameAndPath);
                s.Write(NewZip, 0, NewZip.Length);
                s.Flush();
                s.Close();

                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        private byte[] NewZipMemory()
        {
            try
            {
                byte[] NewZip = System.Text.Encoding.ASCII.GetBytes(("PK" + (char)5 + (char)6).PadRight(22, '\0'));

                return NewZip;
            }
            catch (Exception)
            {
                return null;
            }
        }

        #endregion Private

        #endregion Methods
    }

    /// <summary>
    /// One folder in ViewZip's tree, holding child folders and files, each keyed by name.
    /// </summary>
    public class DirectoryViewer
    {
        public Dictionary<string, DirectoryViewer> SubDirectories = new Dictionary<string, DirectoryViewer>();
        public Dictionary<string, MemoryFile> Files = new Dictionary<string, MemoryFile>();
    }

    /// <summary>
    /// One archive entry held in memory. IsZip marks .zip or .iwd entries whose parsed contents are
    /// in Files.
    /// </summary>
    public class MemoryFile
    {
        public bool IsZip = false;
        public byte[] Bytes = new byte[] { };
        public string FileName = "";
        public string RelativePath = "";
        public bool IsFile = true;
        public MemoryFile[] Files = new MemoryFile[] { };
    }

    /// <summary>
    /// Wraps a stream so ZipFile.Add can read the new entry's data from it.
    /// </summary>
    public class CustomIStaticDataSource : IStaticDataSource
    {
        private Stream _stream;
        public CustomIStaticDataSource(Stream inputStream)
        {
            _stream = inputStream;
            _stream.Position = 0; // Reset Position!!! IMPORTANT!!!
        }
        public Stream GetSource()
        {
            return _stream;
        }
    }
}
