using System;
using System.IO;

namespace SharpZipLib
{
    public static class ZipHelperUI
    {
        /// <summary>
        /// Works with zip files on disk through ZipHelper.
        /// </summary>

        #region Methods

        #region Public

        public static bool ExtractToFolder(string ZipFile, string ExtractTo, bool Overwrite) // keeps the zip's own folders!
        {
            try
            {
                if (!Overwrite && Directory.Exists(ExtractTo))
                {
                    return false;
                }
                ZipHelper ZH = new ZipHelper(File.ReadAllBytes(ZipFile));
                return ZH.Extract(ExtractTo) != null;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public static bool ExtractToZip(string ZipFile, string ExtractTo, bool Overwrite, bool KeepEntries, string TempFolder, bool DeleteZipFile) // ZipFile and ExtractTo are .zip or .iwd files!
        {
            try
            {
                if (!Overwrite && File.Exists(ExtractTo))
                {
                    return false;
                }
                ZipHelper ZH = KeepEntries ? new ZipHelper(File.ReadAllBytes(ExtractTo)) : new ZipHelper();
                if (!ZH.Merge(ZipFile))
                {
                    return false;
                }
                string TempZip = Path.Combine(TempFolder, Path.GetFileName(ExtractTo)); // built in the temp folder first, so a failed save leaves the old zip alone
                if (!ZH.SaveZip(TempZip))
                {
                    return false;
                }
                File.Copy(TempZip, ExtractTo, true);
                File.Delete(TempZip);
                if (DeleteZipFile)
                {
                    File.Delete(ZipFile);
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        #endregion Public

        #endregion Methods
    }
}
