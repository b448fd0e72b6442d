/*
 * Records for a map listing. MapInfo holds names, links, flags, an image and a list of
 * MapVersions, and each version points back to its MapInfo through Parent. The image starts as a
 * loading animation resource, and DoneLoadingImage flags when it is replaced. Every MapInfo
 * creates its own DownloadingUtility.
 */
using System;
using System.Collections.Generic;

namespace QuanoFen
{
    public class MapInfo
    {
        public string MapName = "";
        public string MapDisplayName = "";
        public System.Drawing.Image MapImage = Properties.Resources.ajax_loader_centered;
        public string PatchFFName = "";
        public string MapImageLink = "";
        public string TopicLink = "";
        public bool IsBetaRelease = false;
        public int ThirdPartyStatus = 0;
        public bool DoneLoadingImage = false;
        public int Index = 0;
        public List<MapVersions> Versions = new List<MapVersions>();

        public DownloadingUtility Downloader = new DownloadingUtility();
    }

    public class MapVersions
    {
        public int VersionIndex = 0;
        public float Version = 1F;
        public bool Stock = false;
        public string Description = "";
        public string DownloadLink = "";
        public string MD5 = "";
        public MapInfo Parent;
    }
}
