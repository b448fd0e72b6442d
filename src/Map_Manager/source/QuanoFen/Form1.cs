/*
 * Runs a Windows Forms map manager that downloads a catalogue XML on a background thread, may
 * offer a self-update, and then lists maps and their versions in a tree. The chosen version's zip
 * is downloaded through that map's DownloadingUtility and unpacked into the mods folder, the user
 * profile or the game root. Startup runs Load, then StartupThread: DownloadXml, then
 * RunAsBetaTester, then CheckForUpdates, then either UpdateProgram or SortXml. SortXml fills Maps,
 * builds the tree and starts one image thread per map. Maps, the Messages dictionary and flags
 * such as eventHandlerPause, FilesBeingInstalled and XDisabled are shared between the UI thread
 * and worker threads, which reach controls only through the private Invoke wrapper. A
 * FileSystemWatcher on the mods folder keeps the launch menu and the updates view in step with
 * installed files.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Net;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using System.Windows;
using System.Xml;
using Microsoft.VisualBasic.Devices;

namespace QuanoFen
{
    public partial class Form1 : Form
    {
		/// <summary>
		/// Win32 imports used by DisableXButton to grey or restore the Close command in the
		/// window's system menu.
		/// </summary>
		[DllImport("user32.dll")]
		private static extern IntPtr GetSystemMenu(IntPtr hWnd, bool bRevert);

		[DllImport("user32.dll")]
		private static extern int EnableMenuItem(IntPtr hMenu, int wIDEnableItem, int wEnable);

		[DllImport("User32.Dll")]
		public static extern int GetMenuItemCount(IntPtr hMenu);


		/// <summary>
		/// Image threads started by DownloadMapImageInit, one per map, kept here so FormClosing can
		/// abort any that are still running.
		/// </summary>
		private List<Thread> ImageDownloaderThreads = new List<Thread>();
        /// <summary>
        /// Downloads the new program executable during self-update. UpdateProgram sets its
        /// FinishCode and FailureCode, and FormClosing stops it.
        /// </summary>
        private DownloadingUtility UpdateDownloader = new DownloadingUtility();
        /// <summary>
        /// Dialogs keyed by name, all registered in Form1_Load. Every lookup elsewhere uses one of
        /// those keys, and a key missing from the dictionary would throw KeyNotFoundException.
        /// </summary>
        private Dictionary<string, Message> Messages = new Dictionary<string, Message>();
        /// <summary>
        /// Catalogue filled once by SortXml. Image threads index it by list position and tree node
        /// Tags point at its MapVersions objects, so it is never rebuilt after startup.
        /// </summary>
        private List<MapInfo> Maps = new List<MapInfo>();

        /// <summary>
        /// Source of the catalogue XML, which holds the map entries, the program versions and the
        /// beta tester list. It is also quoted in the StartupConnection message.
        /// </summary>
        private const string XML_DOWNLOAD = "https://files.example/shared/static/mapdata.xml";
        /// <summary>
        /// Win32 system-menu command id for Close and the flag that greys a menu item, both passed
        /// to EnableMenuItem.
        /// </summary>
        private const int SC_CLOSE = 0xF060;
        private const int MF_GRAYED = 0x00000001;

        /// <summary>
        /// Runs DownloadXml. FormClosing aborts it if it is still running.
        /// </summary>
        private Thread StartupThread = null;
        /// <summary>
        /// Per-user mods folder. Map names from the catalogue are appended to it to form default
        /// install paths and the path of each installed patch file that gets hashed.
        /// </summary>
        private string ModsFolder = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + @"\Activision\CoDWaW\mods\";
        /// <summary>
        /// Working folder for downloaded zips, extracted packages and the update executable. It is
        /// deleted at each start in Form1_Load.
        /// </summary>
        public string TempSavePath = Path.GetTempPath() + @"PELVETO Map Manager\";

        /// <summary>
        /// False shows only pending updates and true shows every version. ChangeMapListViewButton
        /// toggles it, and it is forced true when the mods folder is absent.
        /// </summary>
        private bool MapViewShowAll = false;
        /// <summary>
        /// While true, Downloader_Connect leaves the progress controls alone. AfterSelect sets it,
        /// and clears it only when the selected map has an active download.
        /// </summary>
        private bool eventHandlerPause = false;
        /// <summary>
        /// Compared as a float with the newest server entry in CheckForUpdates and with older
        /// entries in UpdateProgram.
        /// </summary>
        private float ProgramVersion = 1.22f;
        /// <summary>
        /// Only configured and started by ModsFolderWatcherInit. If the user declines to create the
        /// folder, it is never started.
        /// </summary>
        private System.IO.FileSystemWatcher ModsFolderWatcher = new System.IO.FileSystemWatcher();
        private string UpdateLog = "";
        /// <summary>
        /// True for the duration of InstallFiles, including its failure path. FormClosing refuses
        /// to close while it is set.
        /// </summary>
        private bool FilesBeingInstalled = false;
        /// <summary>
        /// Set by RunAsBetaTester. Unless it is true, beta maps are left out of both tree views.
        /// </summary>
        private bool IsBetaTester = false;
        /// <summary>
        /// Set by DisableXButton. While it is true, FormClosing cancels every close request and
        /// Paint re-greys the Close command.
        /// </summary>
        private bool XDisabled = false;

        /// <summary>
        /// A clone is edited so the process-wide culture stays unchanged. With the currency decimal
        /// separator set to '.', the float parses below, which use NumberStyles.Any and so include
        /// currency style, accept '.' as the decimal point even where the culture's number
        /// separator differs.
        /// </summary>
        System.Globalization.CultureInfo CurrentCultureInfo = (System.Globalization.CultureInfo)System.Globalization.CultureInfo.CurrentCulture.Clone();

        /// <summary>
        /// Builds the controls and the menu only. Catalogue work starts later, from Form1_Load.
        /// </summary>
        public Form1()
        {
            InitializeComponent();

            CurrentCultureInfo.NumberFormat.CurrencyDecimalSeparator = ".";

            // Stays on screen until DownloadXml replaces it with its own progress text.
            ProgressBarInfo.Text = "Downloading Map Data...";
            // Must run before Form1_Load, because its UpdateMapLaunchMenu call indexes into the
            // menu built here.
            CreateMenu();

            // Formatting a float
            float fl = 1.222f;
            // Converts with the current culture, so where the decimal separator is not '.',
            // IndexOf finds nothing and the text is printed unchanged.
            string original = Convert.ToString(fl);
            int DotIndex = original.IndexOf('.');
            if (DotIndex != -1)
            {
                if ((original.Length - (DotIndex + 1)) > 1)
                {
                    // Inserts a second dot after the first decimal digit. For "1.222", DotIndex is
                    // 1 and there are three decimals, so a dot goes in at index 3 and the output
                    // is 1.2.22.
                    original = original.Insert(DotIndex + 2, @".");
                }
            }
            Console.WriteLine(original);
        }
		/// <summary>
		/// Re-applies the greyed Close command on every repaint while XDisabled is set.
		/// </summary>
		private void Form1_Paint(object sender, PaintEventArgs e)
		{
			if(XDisabled){
				DisableXButton(true);
			}
		}

		// Event Handlers
		private void ShowThirdPartyMaps_CheckedChanged(object sender, EventArgs e)
        {
            // Rebuilds whichever view is current, then calls AfterSelect with nulls to refresh the
            // detail panel for the node the rebuild selected.
            if(MapViewShowAll){
                MapListShowAll();
            }else{
                MapListShowUpdates();
            }
            MapListView_AfterSelect(null, null);
        }
        /// <summary>
        /// Opens the selected map's topic link with the shell. DownloadSelectedMapButton_Click also
        /// calls it with null arguments for link-only maps.
        /// </summary>
        private void PELVETOWebsiteLink_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            try
            {
                if (MapListView.SelectedNode != null)
                {
                    // If the group node is selected, its Tag is null, so the cast yields null and
                    // the dereference throws into the catch, which shows LinkClickError.
                    string LinkAdr = ((MapVersions)MapListView.SelectedNode.Tag).Parent.TopicLink;
                    // An empty link is turned into an exception so it reaches the same
                    // LinkClickError message as a failed Process.Start.
                    if (String.IsNullOrWhiteSpace(LinkAdr))
                    {
                        throw new Exception();
                    }

                    Process.Start(LinkAdr);
                }
            }
            catch (Exception)
            {
                Messages["LinkClickError"].ShowMessage();
            }
        }
        /// <summary>
        /// Refreshes the detail panel and download buttons for the selected node. It is also called
        /// with null arguments after tree rebuilds, so it must not use its parameters.
        /// </summary>
        private void MapListView_AfterSelect(object sender, TreeViewEventArgs e)
        {
            // Covers both no selection and the group node, whose Tag holds no MapVersions.
            if (!MapIsSelected())
            {
                // Pausing keeps Downloader_Connect from overwriting the cleared progress display
                // with reports from a running download.
                eventHandlerPause = true;

                ProgressBar.Value = 0;
                DownloadSelectedMapButton.Enabled = false;
                CancelSelectedDownloadButton.Enabled = false;
                ProgressBarInfo.Text = "Nothing selected.";
                PELVETOWebsiteLink.Text = "";
                PELVETOWebsiteLink.Enabled = false;
                MapPicture.Image = null;
                ((TextBlockScrollingWPF)MapDescriptionHost.Child).description.Text = "";
                return;
            }
            
            MapVersions SelectedNodeVersion = (MapVersions)MapListView.SelectedNode.Tag;
            ((TextBlockScrollingWPF)MapDescriptionHost.Child).description.Text = SelectedNodeVersion.Description;

            // Loaded images are stretched to fill the box. Before loading finishes, whatever
            // MapImage currently holds is shown centered at its own size.
            if (SelectedNodeVersion.Parent.DoneLoadingImage)
            {
                MapPicture.Image = SelectedNodeVersion.Parent.MapImage;
                MapPicture.SizeMode = PictureBoxSizeMode.StretchImage;
            }
            else
            {
                MapPicture.Image = SelectedNodeVersion.Parent.MapImage;
                MapPicture.SizeMode = PictureBoxSizeMode.CenterImage;
            }

            PELVETOWebsiteLink.Text = "Link To " + SelectedNodeVersion.Parent.MapDisplayName + "'s Topic";
            PELVETOWebsiteLink.Enabled = true;

            // Only the selected map's downloader should feed the progress bar. Every downloader's
            // events are switched off first, and the selected one is switched back on below if it
            // is busy.
            for (int i = 0; i < Maps.Count; i++)
            {
                Maps[i].Downloader.EnableEventHandlers = false;
            }
            eventHandlerPause = true;
            // A downloader that is active or still waiting on its response counts as busy.
            // Download is then blocked, cancel is offered, and its current progress is shown at
            // once.
            if (SelectedNodeVersion.Parent.Downloader.DownloadIsActive || SelectedNodeVersion.Parent.Downloader.DownloadGettingResponse)
            {
                DownloadSelectedMapButton.Enabled = false;
                CancelSelectedDownloadButton.Enabled = true;
                ProgressBar.Value = SelectedNodeVersion.Parent.Downloader.Progress;
                SelectedNodeVersion.Parent.Downloader.EnableEventHandlers = true;
                eventHandlerPause = false;
                ProgressBarInfo.Text = SelectedNodeVersion.Parent.Downloader.Progress + "% Done at " + SelectedNodeVersion.Parent.Downloader.Kbps + "kb/s";
            }
            else
            {
                DownloadSelectedMapButton.Enabled = true;
                CancelSelectedDownloadButton.Enabled = false;
                ProgressBarInfo.Text = "No active downloads for this map.";
                ProgressBar.Value = 0;
            }
        }
        /// <summary>
        /// Flips between the two views, rebuilds the tree and refreshes the detail panel.
        /// </summary>
        private void ChangeMapListViewButton_Click(object sender, EventArgs e)
        {
            MapViewShowAll = !MapViewShowAll;
            if(MapViewShowAll){
                MapListShowAll();
            }else{
                MapListShowUpdates();
            }
            MapListView_AfterSelect(null, null);
        }
        private void Form1_Load(object sender, EventArgs e)
        {
            // This text becomes the detail text of the About message registered below.
            UpdateLog = "Log of program updates and info about coming releases:\n\n";

            UpdateLog += "Version 1.1:\n";
            UpdateLog += "  * Display Name doesn't have to be install name.\n";
            UpdateLog += "  * App has an icon now. :)\n";
            UpdateLog += "  * Self-Update bugs fixed.\n";
            UpdateLog += "  * Program startup crashes for some people has been fixed.\n\n";

            UpdateLog += "Version 1.2:\n";
            UpdateLog += "  * Non-PELVETO maps in the manager!\n";
            UpdateLog += "  * A few bug fixes and small features.\n";
            UpdateLog += "  * Can only download 2 maps at once (any more and it causes problems).\n";
            UpdateLog += "  * Added a few things to installer.\n";
            UpdateLog += "  * Beta testers will be able to download beta maps without using another\n     program.\n\n";

            UpdateLog += "Version 1.2.1:\n";
            UpdateLog += "  * Changed 'Non-PELVETO Maps' to 'Featured Non-PELVETO Maps' for clarity.\n";
            UpdateLog += "  * Updated the menu.\n";
            UpdateLog += "  * Can now close the program and use the menu before it loads\n     the maps.\n";
            UpdateLog += "  * Made inital loading faster and other bug fixes.\n\n";

            UpdateLog += "Version 1.2.2:\n";
            UpdateLog += "  * Removed 'Featured Non-PELVETO Maps' checkbox. List is now always shown.\n";
            UpdateLog += "  * Launch maps feature now can launch directly into a game.\n";
            UpdateLog += "  * Bug fixes.\n\n";

            UpdateLog += "Maybe in Version 1.3:\n";
            UpdateLog += "  * Star rating.\n";

            MapPictureBG.Image = Properties.Resources.black;
            // Message keys are registered here before ModsFolderWatcherInit and the startup thread
            // run, because both can show messages.
            Messages.Add("StartupConnection", new Message("Could not connect to " + XML_DOWNLOAD + ".", "Connection Error", MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK, "Your internet connection is currently unavailable, or " + XML_DOWNLOAD +
                                                                                                                                                                                    " is currently unavailable.\n\nHelp:\n1) Make sure you have an internet connection.\n2) Make sure " + XML_DOWNLOAD + " is available."));
            Messages.Add("CodExeNotFound", new Message("Could not find your CoDWaW.exe. This should probably be in C:\\Program Files\\Activision\\Call of Duty - World at War\\.", "CoDWaW.exe Not Found", MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK, "Help:\nMake sure your CoDWaW.exe file is correctly placed in your Cod Root folder, and it is currently accessible."));
            Messages.Add("ModsFolderNotFoundStartup", new Message("Could not find your mods folder. Create one? If not, automatic updating of the mods folder is turned off until the program restarts.", "Mods Folder Not Found", MessageBoxButton.YesNo, MessageBoxImage.Exclamation, MessageBoxResult.Yes, "Help:\nMake sure you have a mods folder in YourUserFolder\\Local\\Activision\\CoDWaW\\."));
            Messages.Add("ModsFolderNotFound", new Message("Could not find your mods folder. Create one?", "Mods Folder Not Found", MessageBoxButton.YesNo, MessageBoxImage.Exclamation, MessageBoxResult.Yes, "Help:\nMake sure you have a mods folder in YourUserFolder\\Local\\Activision\\CoDWaW\\."));
            Messages.Add("MapAlreadyDownloading", new Message("This map is already being updated. Please wait until all downloads for this map is completed.", "Update In Progress", MessageBoxButton.OK, MessageBoxImage.Asterisk, MessageBoxResult.OK, ""));
            Messages.Add("CloseWarningDownloads", new Message("Download(s) are in progress. Are you sure you want to exit? (Partially downloaded files will be deleted!)", "Are you sure you want to exit?", MessageBoxButton.YesNo, MessageBoxImage.Exclamation, MessageBoxResult.No, ""));
            Messages.Add("InstallPathNotFound", new Message("The program's install path was not found. This is required to download and install files. Would you like to choose an install path?", "Install Path Not Found", MessageBoxButton.YesNo, MessageBoxImage.Exclamation, MessageBoxResult.Yes, ""));
            Messages.Add("LinkClickError", new Message("Could not link to this map's topic.", "Topic Link Error", MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK, ""));
            Messages.Add("UpdateDownloadingError", new Message("An error occoured when updating the program.", "Updating Error", MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK, ""));
            Messages.Add("UpdateDownloadingFinsihed", new Message("The update has finished downloading. Press OK to continue.", "Update Finished Downloading", MessageBoxButton.OK, MessageBoxImage.Asterisk, MessageBoxResult.OK, ""));
            Messages.Add("About", new Message("Made by [PELVETO]Robin.\n\nThe PELVETO Map Manager allows you to quickly download and install new updates of PELVETO maps.\n\nZip Extraction:\nSharpZipLib\nHelp from the people at Code Project and SharpZipLib's forums.", "About PELVETO Map Manager", MessageBoxButton.OK, MessageBoxImage.None, MessageBoxResult.OK, UpdateLog));
            Messages.Add("InstallMapFail", new Message("Installing the downloaded map failed. The downloaded zip will be kept in the user temp folder untill the program closes.", "Map Install Error", MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK, "Help:\nBecause the point at which the install failed is unknown, nothing will be erased from what was completed of the install. However, the zip file downloaded is kept in your user temp folder. You may use it to see what files should be installed, and delete ones that successfully installed if you'd like."));
            Messages.Add("CanNotClose", new Message("Maps are being installed right now, so the program can not close. However, you may force-close via Task Manager.", "Can Not Close", MessageBoxButton.OK, MessageBoxImage.Exclamation, MessageBoxResult.OK, "Once the map(s) are finished being installed, you may close regularly."));
            Messages.Add("VersionCheckError", new Message("A problem occoured when checking for self updates. This program will assume there are no updates.", "Self-Update Error", MessageBoxButton.OK, MessageBoxImage.Exclamation, MessageBoxResult.OK, ""));
            Messages.Add("TooManyDownloads", new Message("Only 2 downloads may be active at once.", "Too Many Active Downloads", MessageBoxButton.OK, MessageBoxImage.Asterisk, MessageBoxResult.OK, ""));
            Messages.Add("NotBetaTester", new Message("You do not appear to be a beta tester. If you would like to sign up to be a beta tester, click 'Apply to be a Beta Tester...' in the menu and you may get approved.", "Not a Beta Tester", MessageBoxButton.OK, MessageBoxImage.Exclamation, MessageBoxResult.OK, ""));
            Messages.Add("FailedToLaunch", new Message("Uh-oh - Something went wrong. Our server data is most likely being updated. Try again later.", "The PELVETO Map Manager Is Unavailable", MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK, ""));

            ToolTip.SetToolTip(MapListView, "Select a map or update to download and install.");
            ToolTip.SetToolTip(CancelSelectedDownloadButton, "Cancels the download associated with the selected map or update.");
            ToolTip.SetToolTip(DownloadSelectedMapButton, "Downloads and installs the map or update selected.\nOnly one download for a map can be running at once.");
            ToolTip.SetToolTip(ChangeMapListViewButton, "Switches the map view between showing every map and update\navailable and maps or updates that you dont have.");

			try
			{
				// Clears leftovers from a previous run. Any failure is ignored and startup
				// continues.
				RemoveDirectory(TempSavePath);
			}
			catch (Exception)
			{
			}

			// The launch menu and folder watcher depend only on local folders, so they are set up
			// before the catalogue arrives.
			UpdateMapLaunchMenu();
            ModsFolderWatcherInit();

            // Controls stay disabled until SortXml has built the tree. If startup fails they stay
            // disabled for good.
            HandleControls(false);

            Cursor.Current = Cursors.AppStarting;
            // The catalogue download, beta check and update check run off the UI thread and reach
            // controls through Invoke.
            StartupThread = new Thread(() => DownloadXml());
			StartupThread.Start();
        }
        /// <summary>
        /// Starts the game with fs_game pointing at the mod folder named by the parent menu item,
        /// which is this item's Tag. It uses the registry exe path first, then the root folder plus
        /// the executable name, and runs in the game root.
        /// </summary>
        private void LaunchMapMenuClick(object sender, EventArgs e)
        {
            string CoDExe = GetCodExe();
            if (File.Exists(CoDExe) == false)
            {
                CoDExe = GetRootFolder() + "CoDWaW.exe";
            }
            if (File.Exists(CoDExe))
            {
                // For a mod folder named mymod, the arguments become "+set fs_game mods/mymod".
                Process.Start(new ProcessStartInfo(CoDExe, "+set fs_game mods/" + ((MenuItem)((MenuItem)sender).Tag).Text) { WorkingDirectory = GetRootFolder() });
            }
            else
            {
                Messages["CodExeNotFound"].ShowMessage();
            }
        }
        /// <summary>
        /// Same as LaunchMapMenuClick but also passes +map with the folder name, for example "+set
        /// fs_game mods/mymod +map mymod". The map therefore has to share the mod folder's name.
        /// </summary>
        private void LaunchMapIntoSoloMenuClick(object sender, EventArgs e)
        {
            string CoDExe = GetCodExe();
            if (File.Exists(CoDExe) == false)
            {
                CoDExe = GetRootFolder() + "CoDWaW.exe";
            }
            if (File.Exists(CoDExe))
            {
                Process.Start(new ProcessStartInfo(CoDExe, "+set fs_game mods/" + ((MenuItem)((MenuItem)sender).Tag).Text + " +map " + ((MenuItem)((MenuItem)sender).Tag).Text) { WorkingDirectory = GetRootFolder() });
            }
            else
            {
                Messages["CodExeNotFound"].ShowMessage();
            }
        }
        /// <summary>
        /// Watcher events arrive on a worker thread, so the refresh is marshalled through Invoke.
        /// The show-all tree does not depend on installed files, so only the updates view is
        /// rebuilt. InstallFiles also calls this directly with nulls.
        /// </summary>
        private void ModsFolderWatcher_Changed(object sender, EventArgs e)
        {
            Invoke(new Action(() =>
            {
                UpdateMapLaunchMenu();
                if (!MapViewShowAll)
                {
                    MapListShowUpdates();
                }
            }));
        }
        /// <summary>
        /// Starts a download of the selected version unless the active-download limit is reached,
        /// the map is link-only, or its downloader is already active.
        /// </summary>
        private void DownloadSelectedMapButton_Click(object sender, EventArgs e)
        {
            if (!MapIsSelected()) return;

            // The limit is checked first, so a blocked download never opens the folder dialog.
            if (Globals.ActiveDownloadCount >= Globals.ActiveDownloadLimit)
            {
                Messages["TooManyDownloads"].ShowMessage();
                return;
            }

            MapVersions SelectedNodeVersion = (MapVersions)MapListView.SelectedNode.Tag;

            // For ThirdPartyStatus 2 the button opens the topic link instead of downloading
            // anything.
            if(SelectedNodeVersion.Parent.ThirdPartyStatus == 2){
                PELVETOWebsiteLink_LinkClicked(null, null);
                return;
            }

            if (SelectedNodeVersion.Parent.Downloader.DownloadIsActive)
            {
                Messages["MapAlreadyDownloading"].ShowMessage();
                return;
            }

            // The default target is the mods folder plus the map's name, for example mods\mymod\.
            // Only the updates view uses it. The show-all view asks for a folder, whose path lacks
            // a trailing backslash until InstallFiles adds one.
            string InstallPath = ModsFolder + SelectedNodeVersion.Parent.MapName + @"\";

            if (MapViewShowAll)
            {
                FolderBrowserDialog ModChooser = new FolderBrowserDialog();
                ModChooser.Description = "You must specify where to install files if downloading from this list. Mods Folder: " + ModsFolder;
                ModChooser.SelectedPath = ModsFolder;
                if (ModChooser.ShowDialog() != DialogResult.Cancel)
                {
                    InstallPath = ModChooser.SelectedPath;
                }
                else
                {
                    return;
                }
            }

            SelectedNodeVersion.Parent.Downloader.FileLink = SelectedNodeVersion.DownloadLink;
            // The zip is saved under TempSavePath with the link's file name. InstallFiles rebuilds
            // the same path from DownloadLink, so both must stay in step.
            SelectedNodeVersion.Parent.Downloader.SavePathAndName = TempSavePath + Path.GetFileName(SelectedNodeVersion.DownloadLink);

            SelectedNodeVersion.Parent.Downloader.Connect += new DownloadingUtility.DUHandler(Downloader_Connect);
            // The lambda captures this version and this install path, so the install later targets
            // the selection made now even if the user selects another node meanwhile.
            SelectedNodeVersion.Parent.Downloader.FinishCode = () => InstallFiles(SelectedNodeVersion, InstallPath);

            // Events are enabled and the pause cleared before starting so the first progress
            // reports reach the controls.
            SelectedNodeVersion.Parent.Downloader.EnableEventHandlers = true;
            eventHandlerPause = false;
            SelectedNodeVersion.Parent.Downloader.StartDownload();
            DownloadSelectedMapButton.Enabled = false;
            CancelSelectedDownloadButton.Enabled = true;

        }
        private void CancelSelectedDownloadButton_Click(object sender, EventArgs e)
        {
            if (!MapIsSelected()) return;

            MapVersions SelectedNodeVersion = (MapVersions)MapListView.SelectedNode.Tag;
            // Downloader_Connect treats a force-stopped downloader like a finished one and resets
            // the buttons and progress bar.
            SelectedNodeVersion.Parent.Downloader.StopDownload(true);
        }
        /// <summary>
        /// Progress callback for map downloads, raised off the UI thread. The pause flag is tested
        /// before marshalling and again inside, because AfterSelect can set it while this call
        /// waits for the UI thread.
        /// </summary>
        private void Downloader_Connect(DownloadingUtility sender)
        {
            if (eventHandlerPause)
            {
                return;
            }

            Invoke(new Action(() =>
            {
                // Finished, failed and force-stopped downloads all return the controls to the idle
                // state.
                if (sender.DownloadHasFinished || sender.DownloadFailed || sender.DownloadIsForceStopped)
                {
                    if (!eventHandlerPause) DownloadSelectedMapButton.Enabled = true;
                    if (!eventHandlerPause) CancelSelectedDownloadButton.Enabled = false;
                    if (!eventHandlerPause) ProgressBarInfo.Text = "No active downloads for this map.";
                    if (!eventHandlerPause) ProgressBar.Value = 0;
                }
                else
                {
                    // For example, Progress 42 and Kbps 310 display "42% Done at 310kb/s".
                    if (!eventHandlerPause) ProgressBarInfo.Text = sender.Progress + "% Done at " + sender.Kbps + "kb/s";
                    if (!eventHandlerPause) ProgressBar.Value = sender.Progress;
                }
            }));
        }
        private void Form1_FormClosing(object sender, FormClosingEventArgs e)
        {
			// Once a self-update has finished downloading, XDisabled is set and every close
			// attempt is refused.
			if (XDisabled)
			{
				e.Cancel = true;
				return;
			}
			// One confirmation covers all active downloads. Yes on the first one found ends the
			// loop, and any other answer cancels the close.
			foreach(MapInfo mapInfo in Maps){
				if (mapInfo.Downloader.DownloadIsActive)
				{
                    if (Messages["CloseWarningDownloads"].ShowMessage() == MessageBoxResult.Yes)
					{
						break;
					}
					else{
						e.Cancel = true;
						return;
					}
				}
			}
				
            // Checked after the download prompt, so a running install still blocks closing even
            // when the user agreed to drop downloads.
            if (FilesBeingInstalled)
            {
                Messages["CanNotClose"].ShowMessage();
                e.Cancel = true;
                return;
            }

            // The startup thread, the update downloader, the image threads and every map
            // downloader are all stopped before the process exits.
            if (StartupThread != null && StartupThread.ThreadState == System.Threading.ThreadState.Running)
            {
                StartupThread.Abort();
            }
			UpdateDownloader.StopDownload(true);
			foreach(Thread thread in ImageDownloaderThreads){
				if(thread.ThreadState == System.Threading.ThreadState.Running){
					thread.Abort();
				}
			}
			foreach(MapInfo mapInfo in Maps){
				mapInfo.Downloader.StopDownload(true);
			}

            // Environment.Exit ends the process outright, along with any threads still running.
            Environment.Exit(0);
        }
        /// <summary>
        /// Progress callback for the self-update download. It has no pause check and clears the
        /// label and bar when the download finishes or fails.
        /// </summary>
        private void UpdateDownloader_Connect(DownloadingUtility sender)
        {
            Invoke(new Action(() =>
            {
                if (sender.DownloadHasFinished || sender.DownloadFailed)
                {
                    ProgressBar.Value = 0;
                    ProgressBarInfo.Text = "";
                }
                else
                {
                    ProgressBarInfo.Text = sender.Progress + "% Done at " + sender.Kbps + "kb/s";
                    ProgressBar.Value = sender.Progress;
                }
            }));
        }
        private void exitToolStripMenuItem_Click(object sender, EventArgs e)
        {
            Close();
        }
        private void aboutToolStripMenuItem_Click(object sender, EventArgs e)
        {
            Messages["About"].ShowMessage();
        }

        // End Event Handlers
        
        
        private void ModsFolderWatcherInit()
        {
            // If the folder is missing and the user declines to create it, the watcher is never
            // configured, so mods folder changes go unnoticed until restart.
            if (!Directory.Exists(ModsFolder))
            {
                if (Messages["ModsFolderNotFoundStartup"].ShowMessage() == MessageBoxResult.Yes)
                {
                    Directory.CreateDirectory(ModsFolder);
                }
                else
                {
                    return;
                }
            }

            ModsFolderWatcher.Path = ModsFolder;
            // All four kinds of change share one handler, which rebuilds the launch menu and the
            // updates view.
            ModsFolderWatcher.Changed += new FileSystemEventHandler(ModsFolderWatcher_Changed);
            ModsFolderWatcher.Created += new FileSystemEventHandler(ModsFolderWatcher_Changed);
            ModsFolderWatcher.Deleted += new FileSystemEventHandler(ModsFolderWatcher_Changed);
            ModsFolderWatcher.Renamed += new RenamedEventHandler(ModsFolderWatcher_Changed);
            ModsFolderWatcher.EnableRaisingEvents = true;
        }
        /// <summary>
        /// Enables or disables the main controls together. Passing change_cancel_dl as false leaves
        /// the cancel button as it is, which SortXml relies on so AfterSelect can set it per node.
        /// </summary>
        private void HandleControls(bool on, bool change_cancel_dl = true)
        {
            MapListView.Enabled = on;
            ChangeMapListViewButton.Enabled = on;
            MapDescriptionHost.Enabled = on;
            PELVETOWebsiteLink.Enabled = on;
            ProgressBar.Enabled = on;
            if (change_cancel_dl)
            {
                CancelSelectedDownloadButton.Enabled = on;
            }
            DownloadSelectedMapButton.Enabled = on;
        }
        /// <summary>
        /// Returns the open WebResponse, or null when no network is reported or the request fails
        /// within the 15-second timeout. The caller reads the catalogue from this response's
        /// stream.
        /// </summary>
        private object CheckConnectionTo(string website)
        {
            Computer myComputer = new Computer();

            if (!myComputer.Network.IsAvailable)
                return null;

            WebRequest WReq = WebRequest.Create(new Uri(website));
            WReq.Timeout = 15000;
            // A null proxy makes the request bypass any configured proxy.
            WReq.Proxy = null;
            WebResponse WResp = null;
            try
            {
                WResp = WReq.GetResponse();
                
            }
            catch (Exception ex)
            {
                return null;
            }
            return WResp;
        }
        /// <summary>
        /// Hides Control.Invoke. It runs the action synchronously on the UI thread and swallows any
        /// exception, whether from marshalling or from the action itself. When called on the UI
        /// thread it runs the action directly, so SortXml can use it while already inside an
        /// Invoke.
        /// </summary>
        private new void Invoke(Action invoke)
        {
            try
            {
                MethodInvoker method = () =>
                {
                    invoke();
                };
                base.Invoke(method);
            }
            catch (Exception ex)
            {
            }
        }
        /// <summary>
        /// Rebuilds the Launch Maps submenu from the mods folder's subfolders. Each entry gets
        /// Launch and Launch Into Solo items whose Tag is the entry itself, so the click handlers
        /// read the folder name from its Text.
        /// </summary>
        private void UpdateMapLaunchMenu()
        {
            // Index 1 and then 0 relies on CreateMenu adding Manager before Tools and Launch Maps
            // first under Tools.
            MenuItem mi_Mapping = Menu.MenuItems[1].MenuItems[0]; // Launch Maps
            mi_Mapping.MenuItems.Clear();
            if (Directory.Exists(ModsFolder))
            {
                string[] mapFolders = Directory.GetDirectories(ModsFolder);
                // An empty folder and a missing folder both show a single placeholder item with no
                // click handler.
                if (mapFolders.Length == 0)
                {
                    mi_Mapping.MenuItems.Add("No maps to launch!");
                    return;
                }
                foreach (string mapFolder in mapFolders)
                {
                    MenuItem miMap = new MenuItem(Path.GetFileName(mapFolder));
                    MenuItem miLaunchMap = new MenuItem("Launch", LaunchMapMenuClick);
                    MenuItem miLaunchMapSolo = new MenuItem("Launch Into Solo", LaunchMapIntoSoloMenuClick);
                    miLaunchMap.Tag = miMap;
                    miLaunchMapSolo.Tag = miMap;
                    miMap.MenuItems.Add(miLaunchMap);
                    miMap.MenuItems.Add(miLaunchMapSolo);
                    mi_Mapping.MenuItems.Add(miMap);
                }
            }
            else
            {
                mi_Mapping.MenuItems.Add("No maps to launch!");
            }
        }

        // Links To Registry Values
        private string GetRootFolder()
        {
            // Reads the game's install folder from the machine registry. A missing key gives null,
            // and Convert.ToString(null) gives an empty string, so the result is either empty or a
            // path ending in a backslash.
            Microsoft.Win32.RegistryKey codreg = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Activision\Call of Duty WAW");
            string path = Convert.ToString(codreg?.GetValue("InstallPath"));
            if (String.IsNullOrWhiteSpace(path))
            {
                path = "";
            }
            return GetActualDirectoryPath(path);
        }
        /// <summary>
        /// Returns the executable path stored under the same key, or empty when it is absent. The
        /// launch handlers then fall back to GetRootFolder plus the executable name.
        /// </summary>
        private string GetCodExe()
        {
            Microsoft.Win32.RegistryKey codreg = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Activision\Call of Duty WAW");
            string path = Convert.ToString(codreg?.GetValue("EXEStringS"));
            if (String.IsNullOrWhiteSpace(path))
            {
                path = "";
            }
            return path;
        }

        /// <summary>
        /// Appends a trailing backslash unless one is already there or the path is empty. C:\Game
        /// becomes C:\Game\, while C:\Game\ and an empty string come back unchanged.
        /// </summary>
        private string GetActualDirectoryPath(string path)
        {
            if (path != "" && path[path.Length - 1] != '\\')
            {
                path += @"\";
            }
            return path;
        }
        /// <summary>
        /// Deletes every file in the tree first and then the folders. A missing folder is left
        /// alone.
        /// </summary>
        public static void RemoveDirectory(string Path)
        {
            if (Directory.Exists(Path))
            {
                var files = Directory.GetFiles(Path, "*", SearchOption.AllDirectories);
                foreach (var file in files)
                {
                    File.Delete(file);
                }
                Directory.Delete(Path, true);
            }
        }
        /// <summary>
        /// Greys the window's Close command when passed true, or restores the default system menu
        /// when passed false. Either way the choice is recorded in XDisabled, which FormClosing and
        /// Paint read.
        /// </summary>
        private void DisableXButton(bool Disabled = true)
        {
            XDisabled = Disabled;
            if (Disabled)
            {
                IntPtr hMenu = IntPtr.Zero;
                // The handle is read on the UI thread. Invoke waits for the closure, so hMenu is
                // set before the check below, unless the wrapper swallowed a failure and left it
                // at zero.
                Invoke(new Action(() =>
                {
                    hMenu = GetSystemMenu(this.Handle,false);
                }));
				
                if (hMenu != IntPtr.Zero)
                {
					// MF_GRAYED carries no by-position flag, so SC_CLOSE is treated as a command
					// id.
					EnableMenuItem(hMenu, SC_CLOSE, MF_GRAYED);
					GetMenuItemCount(hMenu);
					
                }
            }
            else
            {
                // GetSystemMenu with bRevert true resets the system menu to its default, which
                // brings back the Close command.
                Invoke(() => GetSystemMenu(this.Handle, true));
				EnableMenuItem(IntPtr.Zero, 0xF120, 0x400);
            }
        }
        /// <summary>
        /// True only for a node that carries a MapVersions Tag. The group node is recognised by its
        /// caption, which must match the text both list builders give it.
        /// </summary>
        private bool MapIsSelected()
        {
            if (MapListView.SelectedNode == null) return false;
            if (MapListView.SelectedNode.Text == "Featured Non-PELVETO Maps") return false;
            return true;
        }

        // Startup Functions
        private void DownloadXml()
        {
            // A null result means there is no network or no response. The error is shown and the
            // controls stay disabled.
            object Download = CheckConnectionTo(XML_DOWNLOAD);
            Thread.Sleep(1000);
            if (Download == null)
            {
                Invoke(new Action(() => ProgressBarInfo.Text = "Error: Could not reach the server."));
                Messages["StartupConnection"].ShowMessage(this);
                return;
            }

            Invoke(new Action(() => ProgressBarInfo.Text = "Reading..."));
            XmlDocument XmlDoc = new XmlDocument();
            // The response object is cast back to HttpWebResponse, so the catalogue source must be
            // reachable over HTTP(S).
            XmlDoc.Load(((HttpWebResponse)Download).GetResponseStream());

            try
            {
                // Beta status is resolved before the tree is built, because both views filter beta
                // maps on IsBetaTester.
                RunAsBetaTester(XmlDoc);

                if (CheckForUpdates(XmlDoc))
                {
                    Invoke(new Action(() => ProgressBarInfo.Text = "Update!"));
                    Cursor.Current = Cursors.Arrow;
                    // Both continuations run on the UI thread through the Invoke wrapper, so
                    // exceptions inside them are swallowed there and never reach the catch below.
                    Invoke(new Action(() => UpdateProgram(XmlDoc)));
                }
                else
                {
                    Invoke(new Action(() => SortXml(XmlDoc)));
                    Cursor.Current = Cursors.Arrow;
                }
            }
            catch (Exception)
            {
                // Reached when the beta or update checks throw, including network errors raised by
                // GetPublicIP. The controls stay disabled.
                Invoke(new Action(() => ProgressBarInfo.Text = "Error: Could not read the server data."));
                Cursor.Current = Cursors.Arrow;
                HandleControls(false, true);
                Messages["FailedToLaunch"].ShowMessage(this);
                return;
            }
        }
        private void SortXml(XmlDocument Xml)
        {
            Invoke(new Action(() => ProgressBarInfo.Text = "Parsing..."));
            // Each child of the first MapsMods element describes one map, with Update elements as
            // its versions.
            XmlNodeList Nodes = Xml.GetElementsByTagName("MapsMods")[0].ChildNodes;

            int CurrentMap = 0;
            foreach (XmlElement Node in Nodes)
            {
                MapInfo Info = new MapInfo();
                // Index counts every map element, including ones dropped below, so it matches the
                // element's position in the XML.
                Info.Index = CurrentMap;

                bool ReadError = false;
                try
                {
                    // Name, PatchName, TopicLink and Image are required. If any one is missing,
                    // its InnerXml access throws and the whole map is dropped.
                    Info.MapName = Node.Attributes["Name"].InnerXml;
                    Info.PatchFFName = Node.Attributes["PatchName"].InnerXml;
                    Info.TopicLink = Node.Attributes["TopicLink"].InnerXml;
                    Info.MapImageLink = Node.Attributes["Image"].InnerXml;

                    // ThirdPartyStatus defaults to 0, which means the map is listed at top level.
                    // DisplayName falls back to Name. IsBeta is read as an integer, so "1" gives
                    // true and "0" gives false.
                    if (Node.HasAttribute("ThirdParty"))
                    {
                        Info.ThirdPartyStatus = Convert.ToInt32(Node.Attributes["ThirdParty"].InnerXml);
                    }
                    else
                    {
                        Info.ThirdPartyStatus = 0;
                    }

                    if (Node.HasAttribute("DisplayName"))
                    {
                        Info.MapDisplayName = Node.Attributes["DisplayName"].InnerXml;
                    }
                    else
                    {
                        Info.MapDisplayName = Info.MapName;
                    }

                    if (Node.HasAttribute("IsBeta"))
                    {
                        Info.IsBetaRelease = Convert.ToBoolean(Convert.ToInt32(Node.Attributes["IsBeta"].InnerXml));
                    }
                    else
                    {
                        Info.IsBetaRelease = false;
                    }
                }
                catch (Exception)
                {
                    ReadError = true;
                }

                if (!ReadError)
                {
                    int CurrentVersion = 0;
                    foreach (XmlElement Update in Node.GetElementsByTagName("Update"))
                    {
                        MapVersions Version = new MapVersions();

                        try
                        {
                            Version.Description = Update.Attributes["Description"].InnerXml;
                            Version.DownloadLink = Update.Attributes["Link"].InnerXml;
                            Version.MD5 = Update.Attributes["MD5"].InnerXml;
                            float verParse;
                            // A Version that fails to parse leaves verParse at 0 rather than
                            // dropping the entry.
                            float.TryParse(Update.Attributes["Version"].InnerXml, System.Globalization.NumberStyles.Any, CurrentCultureInfo, out verParse);
                            Version.Version = verParse;
                            Version.VersionIndex = CurrentVersion;
                        }
                        catch (Exception)
                        {
                            ReadError = true;
                        }

                        if (!ReadError)
                        {
                            Version.Parent = Info;
                            // Versions keep XML order. MapListShowUpdates treats the entry after
                            // the installed one as the next update, and MapListShowAll uses the
                            // first entry as the map node's data.
                            Info.Versions.Add(Version);
                            CurrentVersion++;
                        }
                    }

                    Maps.Add(Info);
                }

                CurrentMap++;
            }

			// Without a mods folder the updates view has no installed files to compare, so the
			// full list is shown instead.
			if (!Directory.Exists(ModsFolder)){
				MapViewShowAll = true;
			}

			if(MapViewShowAll)
            {
                MapListShowAll();
            }
            else
            {
                MapListShowUpdates();
            }
            // The cancel button is left alone here, because AfterSelect sets it for the selected
            // node.
            HandleControls(true, false);

            // Images load only after the tree exists. Each thread updates the picture when its map
            // is the selected one.
            for (int i = 0; i < Maps.Count; i++)
            {
                DownloadMapImageInit(i);
            }
			
			// Restores the window's default system menu, which also clears XDisabled.
			DisableXButton(false);

            Invoke(new Action(() => ProgressBarInfo.Text = "Nothing selected."));
            MapListView_AfterSelect(null, null);
        }
        private bool CheckForUpdates(XmlDocument Xml)
        {
            try
            {
                // The last ProgramVersions child is taken as the newest release.
                XmlNodeList Nodes = Xml.GetElementsByTagName("ProgramVersions")[0].ChildNodes;
                if (Nodes.Count <= 0)
                {
                    return false;
                }

                float ServerVersion;
                bool parsed = float.TryParse(Nodes[Nodes.Count - 1].Attributes["Number"].InnerXml, System.Globalization.NumberStyles.Any, CurrentCultureInfo, out ServerVersion);
                if (!parsed)
                {
                    Messages["VersionCheckError"].ShowMessage();
                    return false;
                }
                else if (ProgramVersion >= ServerVersion)
                {
                    return false;
                }
                else
                {
                    return true;
                }
            }
            catch (Exception)
            {
                Messages["VersionCheckError"].ShowMessage();
                return false;
            }
        }
        private void UpdateProgram(XmlDocument Xml)
        {
            XmlNodeList Nodes = Xml.GetElementsByTagName("ProgramVersions")[0].ChildNodes;
            bool Mandatory = false;

            // The update is mandatory if the newest entry is flagged, or if any older entry newer
            // than this program is flagged. Running 1.22 with entries 1.25 (Mandatory 1) and 1.3
            // (Mandatory 0) is mandatory, because 1.22 < 1.25.
            if (Nodes[Nodes.Count - 1].Attributes["Mandatory"].InnerXml == "1")
            {
                Mandatory = true;
            }
            else
            {
                for (int i = 0; i < Nodes.Count - 1; i++)
                {
                    if (ProgramVersion < float.Parse(Nodes[i].Attributes["Number"].InnerXml, System.Globalization.NumberStyles.Any, CurrentCultureInfo) && Nodes[i].Attributes["Mandatory"].InnerXml == "1")
                    {
                        Mandatory = true;
                        break;
                    }
                }
            }

            float TheUpdateVersion = float.Parse(Nodes[Nodes.Count - 1].Attributes["Number"].InnerXml, System.Globalization.NumberStyles.Any, CurrentCultureInfo); // Lets get to an actual float where the update version can be parsed.
            string TheUpdateVersionString = Convert.ToString(TheUpdateVersion);

            // Formatting String
            try
            {
                // Adds a dot after the first decimal digit when there are two or more decimals. So
                // 1.22 is shown as 1.2.2, while 1.3 has one decimal and stays 1.3.
                int DotIndex = TheUpdateVersionString.IndexOf('.');
                if (DotIndex != -1)
                {
                    if ((TheUpdateVersionString.Length - (DotIndex + 1)) > 1)
                    {
                        TheUpdateVersionString = TheUpdateVersionString.Insert(DotIndex + 2, @".");
                    }
                }
            }
            catch (Exception)
            {
                // Could not format, oh well.
            }

            string Message = "An update is available for this program (Version: " + TheUpdateVersionString + "). Would you like to install it now?\n\nDescription:\n";

            if (Mandatory)
            {
                Message = "A mandatory update is available for this program (Version: " + TheUpdateVersionString + "). Do you want to continue?\n\nDescription:\n";
            }

            Message += Nodes[Nodes.Count - 1].Attributes["Description"].InnerXml;

            // Runs on the UI thread, since DownloadXml invokes UpdateProgram there.
            MessageBoxResult UserChoice = System.Windows.MessageBox.Show(Message, "New Update Available!", MessageBoxButton.YesNo, MessageBoxImage.Asterisk);

            // Declining a mandatory update ends the program. Declining an optional one continues
            // to the map list through SortXml.
            if (UserChoice == MessageBoxResult.No)
            {
                if (Mandatory)
                {
                    Environment.Exit(0);
                }
                else
                {
                    SortXml(Xml);
                    return;
                }
            }

            UpdateDownloader.FileLink = Nodes[Nodes.Count - 1].Attributes["DownloadLink"].InnerXml;
            // Saved under a fixed name, because UpdateDownloadCompleted's shell command moves and
            // renames exactly this file.
            UpdateDownloader.SavePathAndName = TempSavePath + "Program Update.exe";

            // A failed download shows an error and ends the program. A finished one hands over to
            // UpdateDownloadCompleted.
            UpdateDownloader.FailureCode = () => UpdateDownloadFailed();
            UpdateDownloader.FinishCode = () => UpdateDownloadCompleted();

            UpdateDownloader.Connect += new DownloadingUtility.DUHandler(UpdateDownloader_Connect);
            UpdateDownloader.EnableEventHandlers = true;
            UpdateDownloader.StartDownload();
        }
        private void UpdateDownloadFailed()
        {
            Messages["UpdateDownloadingError"].ShowMessage();
            Environment.Exit(0);
        }
        private void UpdateDownloadCompleted()
        {
            Messages["UpdateDownloadingFinsihed"].ShowMessage();
            // Greys Close and sets XDisabled, so FormClosing refuses any close until the process
            // exits below.
            DisableXButton(true);

            string CurrentDir = System.Windows.Forms.Application.ExecutablePath;
            string NewDir = GetActualDirectoryPath(Path.GetDirectoryName(CurrentDir)) + "Program Update.exe";
            // This is the running executable's own file name, which the moved update is renamed
            // to.
            string NewRename = Path.ChangeExtension(Path.GetFileName(CurrentDir), ".exe");

            string TheCommand = "";
            // The ping only delays the chain, so this process has exited before Del removes its
            // executable. The chain then moves the update next to it, renames it to the old name
            // and starts it. Each step is joined with &, so it runs whether or not the previous
            // one succeeded.
            TheCommand += "/C ping 1.1.1.1 -n 1 -w 1500 > NUL & ";
            if (File.Exists(CurrentDir))
            {
                TheCommand += "Del \"" + CurrentDir + "\" & ";
            }
            TheCommand += "move \"" + TempSavePath + "Program Update.exe" + "\" \"" + Path.GetDirectoryName(CurrentDir) + "\" & ";
            TheCommand += "rename \"" + NewDir + "\" \"" + NewRename + "\" & ";
            TheCommand += "\"" + CurrentDir + "\"";

            Process.Start(new ProcessStartInfo("cmd.exe", TheCommand)
            {
                UseShellExecute = false,
                CreateNoWindow = true, // Makes it invisible :)
                RedirectStandardOutput = true
            });
			Environment.Exit(0);
        }
        /// <summary>
        /// Starts one thread per map and keeps it in ImageDownloaderThreads so FormClosing can
        /// abort it.
        /// </summary>
        private void DownloadMapImageInit(int MapIndex)
        {
            ImageDownloaderThreads.Add(new Thread(() => DownloadMapImage(MapIndex)));
            ImageDownloaderThreads[ImageDownloaderThreads.Count - 1].Start();
        }
        /// <summary>
        /// Fetches a map's preview image with a 15-second timeout. Any failure substitutes the
        /// built-in not-found image, so DoneLoadingImage is always set afterwards.
        /// </summary>
        private void DownloadMapImage(int MapIndex)
        {
            string Link = Maps[MapIndex].MapImageLink;

            try
            {
                WebRequest Request = WebRequest.Create(Link);
                Request.Proxy = null;
                Request.Timeout = 15000;
                WebResponse Response = Request.GetResponse();

                Stream inStream = Response.GetResponseStream();
                Image img = Image.FromStream(inStream);

                Maps[MapIndex].MapImage = img;
                inStream.Dispose(); // Dont want your resources to be used, now doyou? :P  (HAH!)
                Response.Close();
            }
            catch (Exception)
            {
                Maps[MapIndex].MapImage = Properties.Resources.image_not_found;
            }
            // Runs on the UI thread. The picture changes only if the selected node's map Index
            // equals MapIndex, so a selection change made during loading is respected.
            Invoke(new Action(() =>
            {
                Maps[MapIndex].DoneLoadingImage = true;
                if (!MapIsSelected()) return;

                MapVersions SelectedNodeVersion = (MapVersions)MapListView.SelectedNode.Tag;

                if (SelectedNodeVersion.Parent.Index == MapIndex)
                {
                    MapPicture.Image = SelectedNodeVersion.Parent.MapImage;
                    MapPicture.SizeMode = PictureBoxSizeMode.StretchImage;
                }
            }));
        }
        private void MapListShowUpdates() // Repopulates the map list with ones only needed to update.
        {
            // If the mods folder is missing, it is either created or the view switches to
            // show-all, since installed files cannot be checked.
            if (!Directory.Exists(ModsFolder))
            {
                if (Messages["ModsFolderNotFound"].ShowMessage() == MessageBoxResult.Yes)
                {
                    Directory.CreateDirectory(ModsFolder);
                }
                else
                {
                    MapViewShowAll = true;
                    MapListShowAll(); // Show all map updates instead
                    return;
                }
            }

            bool ExpandThirdParty = false;
            // Whether the group node is expanded is looked up by its Name, so that state survives
            // the rebuild.
            TreeNode[] QueryNode = MapListView.Nodes.Find("ThirdParty", false);
            if (QueryNode.Length > 0)
            {
                if (QueryNode[0].IsExpanded)
                {
                    ExpandThirdParty = true;
                }
            }

            ChangeMapListViewButton.Text = "Show all map versions";
            MapListView.Nodes.Clear();
            // Map Description, Picture Display Removal
            ((TextBlockScrollingWPF)MapDescriptionHost.Child).description.Text = "";
            MapPicture.Image = null;

            List<MapVersions> NewVersions = new List<MapVersions>();
            foreach (MapInfo Map in Maps)
            {
                if (Map.IsBetaRelease && !IsBetaTester)
                {
                    continue;
                }

                // Hashes each map's installed patch file, and the loop keeps the last version
                // whose MD5 matches. With versions hashed A, B, C and an installed hash of B,
                // FilePlace is 1 and C is offered. With no match, FilePlace is -1 and the first
                // version is offered.
                string GottenMD5 = MD5Complete.GetMD5File(ModsFolder + Map.MapName + @"\" + Map.PatchFFName);
                int FilePlace = -1;

                for (int i = 0; i < Map.Versions.Count; i++)
                {
                    if (Map.Versions[i].MD5 == GottenMD5)
                    {
						FilePlace = i;
                    }
                }
                // Skips maps that are already on their newest version. It also skips maps with no
                // versions, because -1 then equals Count - 1.
                if (FilePlace == Map.Versions.Count - 1)
                {
                    continue;
                }

                NewVersions.Add(Map.Versions[FilePlace + 1]);
            }
            TreeNode ThirdParty = new TreeNode("Featured Non-PELVETO Maps");

            foreach (MapVersions Version in NewVersions)
            {
                TreeNode TheTreeNode = new TreeNode();
                // Whole numbers get ".0" appended, so 2 shows as v2.0 and 1.5 shows as v1.5.
                if (Version.Version % 1 == 0)
                {
                    TheTreeNode.Text = Version.Parent.MapDisplayName + " v" + Version.Version + ".0";
                }
                else
                {
                    TheTreeNode.Text = Version.Parent.MapDisplayName + " v" + Version.Version;
                }
                if (Version.Parent.IsBetaRelease)
                {
                    TheTreeNode.Text += " [Beta]";
                }
                TheTreeNode.Tag = Version;
                // Status 0 goes at top level, and any other status goes under the featured group
                // node.
                if (Version.Parent.ThirdPartyStatus == 0)
                {
                    MapListView.Nodes.Add(TheTreeNode);
                }
                else
                {
                    ThirdParty.Nodes.Add(TheTreeNode);
                }
            }

            // The group is added only when it has children, and it is given a Name so the next
            // rebuild can find it.
            if (ThirdParty.Nodes.Count != 0)
            {
                ThirdParty.Name = "ThirdParty";
                MapListView.Nodes.Add(ThirdParty);
                if (ExpandThirdParty == true)
                {
                    ThirdParty.Expand();
                }
            }

            // Selecting the first node raises AfterSelect. With an empty tree, AfterSelect is
            // called directly so the panel shows nothing selected.
            if (MapListView.Nodes.Count > 0)
            {
                MapListView.SelectedNode = MapListView.Nodes[0];
                MapListView.Focus();
            }
            else
            {
                MapListView_AfterSelect(null, null);
            }
        }
        private void MapListShowAll() // Repopulates the map list with all ones. Not only ones that need to be updated.
        {
            bool ExpandThirdParty = false;
            TreeNode[] QueryNode = MapListView.Nodes.Find("ThirdParty", false);
            if (QueryNode.Length > 0)
            {
                if (QueryNode[0].IsExpanded)
                {
                    ExpandThirdParty = true;
                }
            }

            ChangeMapListViewButton.Text = "Show new map versions";
            MapListView.Nodes.Clear();
            // Map Description, Picture Display Removal
            ((TextBlockScrollingWPF)MapDescriptionHost.Child).description.Text = "";
            MapPicture.Image = null;

            TreeNode ThirdParty = new TreeNode("Featured Non-PELVETO Maps");

            foreach (MapInfo Map in Maps)
            {
                // Maps without versions are skipped, because the map node's Tag reads Versions[0].
                if ((Map.IsBetaRelease && !IsBetaTester) || Map.Versions.Count == 0)
                {
                    continue;
                }

                TreeNode MapNode = new TreeNode(Map.MapDisplayName);
                if (Map.IsBetaRelease)
                {
                    MapNode.Text += " [Beta]";
                }
                // Child nodes start at index 1, because the map node itself stands for the first
                // version.
                for (int i = 1; i < Map.Versions.Count; i++)
                {
                    TreeNode TheTreeNode = new TreeNode("Version " + Map.Versions[i].Version);
                    if (Map.IsBetaRelease)
                    {
                        TheTreeNode.Text += " [Beta]";
                    }
                    TheTreeNode.Tag = Map.Versions[i];
                    MapNode.Nodes.Add(TheTreeNode);
                }

                MapNode.Tag = Map.Versions[0]; // This is so when you select map node, it shows version 1.'s data.
                if (Map.ThirdPartyStatus == 0)
                {
                    MapListView.Nodes.Add(MapNode);
                }
                else
                {
                    ThirdParty.Nodes.Add(MapNode);
                }
            }

            if (ThirdParty.Nodes.Count != 0)
            {
                ThirdParty.Name = "ThirdParty";
                MapListView.Nodes.Add(ThirdParty);
                if (ExpandThirdParty == true)
                {
                    ThirdParty.Expand();
                }
            }

            if (MapListView.Nodes.Count > 0)
            {
                MapListView.SelectedNode = MapListView.Nodes[0];
                MapListView.Focus();
            }
        }
        /// <summary>
        /// Marks the user as a beta tester when the public IP equals an IP attribute under
        /// BetaTesters, and shows the matched Name in the title. A null IP or a missing BetaTesters
        /// element leaves IsBetaTester false, but request errors from GetPublicIP propagate to
        /// DownloadXml.
        /// </summary>
        private void RunAsBetaTester(XmlDocument XMLFile)
        {
            string IP = GetPublicIP();
            if (IP == null)
            {
                return;
            }

            XmlNodeList Testers;

            try
            {
                Testers = XMLFile.GetElementsByTagName("BetaTesters")[0].ChildNodes;
            }
            catch (Exception)
            {
                return;
            }

            string Name = null;
            foreach(XmlElement Tester in Testers){
                if(IP == Tester.Attributes["IP"].InnerXml){
                    Name = Tester.Attributes["Name"].InnerXml;
                    break;
                }
            }

            if(Name == null){
                return;
            }
            else{
                // The title is set through Invoke, since this runs on StartupThread.
                Invoke(new Action(() => this.Text = "PELVETO Map Manager [Beta Tester Identified As: " + Name + "]"));
                IsBetaTester = true;
            }
        }
        /// <summary>
        /// Queries an IP-echo page and cuts the address out of its HTML.
        /// </summary>
        private string GetPublicIP()
        {
            string UserIP;

            WebRequest WReq = WebRequest.Create("http://checkip.dyndns.org/");
            WReq.Proxy = null;
            WReq.Timeout = 15000;
            WebResponse WResp = WReq.GetResponse();

            // A response URI that differs from the request's means the request was redirected, so
            // null is returned instead of parsing another page.
            if (WResp.ResponseUri != new Uri("http://checkip.dyndns.org/")) // Most likely some internet stations has login pages that redirect you.
            {
                return null;
            }

            System.IO.StreamReader Sr = new System.IO.StreamReader(WResp.GetResponseStream());

            UserIP = Sr.ReadToEnd();

            Sr.Close();
            WResp.Close();
            // 9 is the length of "Address: ". The text between it and "</body>" is returned, so a
            // body of "...Address: X</body>" yields X.
            int first = UserIP.IndexOf("Address: ") + 9;
            int last = UserIP.LastIndexOf("</body>");
            UserIP = UserIP.Substring(first, last - first);

            return UserIP;
        }

        private void CreateMenu() // Loads Menu.
        {
            // UpdateMapLaunchMenu depends on this item order, reaching Launch Maps as
            // MenuItems[1].MenuItems[0].
            Menu = new System.Windows.Forms.MainMenu();
            MenuItem manager = new MenuItem("Manager");
            MenuItem tools = new MenuItem("Tools");
            MenuItem about = new MenuItem("About", aboutToolStripMenuItem_Click);
            MenuItem exit = new MenuItem("Exit", exitToolStripMenuItem_Click);
            manager.MenuItems.Add(about);
            manager.MenuItems.Add(exit);
            MenuItem launchMaps = new MenuItem("Launch Maps");
            tools.MenuItems.Add(launchMaps);
            Menu.MenuItems.Add(manager);
            Menu.MenuItems.Add(tools);
        }
        private void InstallFiles(MapVersions MapVersion, string ModInstallPath)
        {
            // Blocks closing until the end of this method, including when the install fails.
            FilesBeingInstalled = true;

            try
            {
                // The zip is unpacked into a temp folder named after the link's file name, so a
                // link ending in pack.zip extracts to TempSavePath\pack\.
                string UnzippedFolderPath = TempSavePath + Path.GetFileNameWithoutExtension(MapVersion.DownloadLink) + @"\";
                string ZipFilePath = TempSavePath + Path.GetFileName(MapVersion.DownloadLink);
                if(SharpZipLib.ZipHelperUI.ExtractToFolder(ZipFilePath, UnzippedFolderPath, true) == false){
                    throw new Exception();
                }

                // Top-level folder names choose the destination: Mod goes to the install path,
                // User to the user profile and Root to the game folder. Any other folder is
                // ignored.
                string[] ModTypes = Directory.GetDirectories(UnzippedFolderPath, "*", SearchOption.TopDirectoryOnly); // Mod, User, Root

                foreach (string Folder in ModTypes)
                {
                    string InstallPath = "";
                    string FolderToCheck = "";
                    FileInfo[] Files = null;
                    bool NotAvailable = false;
                    switch (Path.GetFileName(Folder))
                    {
                        case "Mod":
                            InstallPath = GetActualDirectoryPath(ModInstallPath);
                            FolderToCheck = UnzippedFolderPath + @"Mod\";
                            break;
                        case "User":
                            InstallPath = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile) + @"\";
                            FolderToCheck = UnzippedFolderPath + @"User\";
                            break;
                        case "Root":
                            InstallPath = GetRootFolder();
                            // An unknown game folder aborts the whole install through the catch,
                            // leaving the zip and the extracted files in temp.
                            if (InstallPath == "")
                            {
                                throw new Exception();
                            }
                            FolderToCheck = UnzippedFolderPath + @"Root\";
                            break;
                        default:
                            NotAvailable = true;
                            break;
                    }
                    if (!NotAvailable)
                    {
                        Files = new DirectoryInfo(FolderToCheck).GetFiles("*", SearchOption.AllDirectories);
                    }
                    if (!NotAvailable && Files != null)
                    {
                        if (Files != null && Files.Length != 0)
                        {
                            foreach (FileInfo file in Files)
                            {
                                string FileFullName = GetActualDirectoryPath(file.DirectoryName) + file.Name;
                                // The relative path is found by cutting FolderToCheck off the
                                // front, so ...\pack\Mod\maps\a.ff becomes maps\a.ff under
                                // InstallPath.
                                string InstallFullName = InstallPath + FileFullName.Substring(FolderToCheck.Length);
                                string InstallDirectory = Path.GetDirectoryName(InstallFullName);

                                // A zero-length file in the package acts as a delete marker for an
                                // existing target. When no target exists, it is installed like any
                                // other file.
                                if (file.Length == 0 && Directory.Exists(InstallDirectory) && File.Exists(InstallFullName))
                                {
                                    File.Delete(InstallFullName);
                                }
                                else
                                {
                                    // An existing .zip or .iwd target is merged with the packaged
                                    // one through ExtractToZip instead of being replaced.
                                    if ((Path.GetExtension(FileFullName) == ".zip" || Path.GetExtension(FileFullName) == ".iwd") && File.Exists(InstallFullName)) // Merge Zip and .iwd Files
                                    {
                                        if (SharpZipLib.ZipHelperUI.ExtractToZip(FileFullName, InstallFullName, true, true, UnzippedFolderPath, true) == false)
                                        {
                                            throw new Exception();
                                        }
                                        continue;
                                    }

                                    // Any other file replaces the existing target, because
                                    // File.Move throws when the destination already exists.
                                    if (Directory.Exists(InstallDirectory) && File.Exists(InstallFullName)) // /Mod is acting odd. Make sure there isnt another file there.
                                    {
                                        File.Delete(InstallFullName);
                                    }
                                    Directory.CreateDirectory(InstallDirectory);
                                    File.Move(FileFullName, InstallFullName);
                                }
                            }
                        }
                    }
                }
                // Temp files are removed only on success. After a failure the zip stays in temp,
                // as the InstallMapFail message tells the user.
                RemoveDirectory(UnzippedFolderPath);
                File.Delete(ZipFilePath);
            }
            catch (Exception)
            {
                Messages["InstallMapFail"].ShowMessage();
            }

            // Refreshes the launch menu and the updates view directly, then releases the close
            // lock.
            ModsFolderWatcher_Changed(null, null);
            FilesBeingInstalled = false;
        }
    }
}
