/*
 * Downloads one file from FileLink to SavePathAndName on a background thread. It exposes flags, a
 * percentage and a rate that callers can poll or receive through the Connect event. StartDownload
 * creates a half-second timer and a thread that runs DoDownload. DoDownload sets
 * DownloadGettingResponse while it waits for the server, then sets DownloadIsActive and increments
 * Globals.ActiveDownloadCount once the response arrives. Completion, read failures and
 * StopDownload each stop the timer, clear the active flag and lower the shared count under their
 * own conditions. FileLink and SavePathAndName must be set before StartDownload.
 */
using System;
using System.Windows;
using System.Timers;
using System.Threading;
using System.Net;
using System.Windows.Forms;
using System.IO;
using Timer = System.Windows.Forms.Timer;
using MessageBox = System.Windows.MessageBox;

namespace QuanoFen
{
    public class DownloadingUtility
    {
        private Timer KbpsTicker = new Timer();

        /// <summary>
        /// Bytes requested per Read call in the copy loop.
        /// </summary>
        private int BufferSize = 10000;
        private bool PDownloadIsActive = false;
        private bool PDownloadIsForceStopped = false;
        public bool DownloadIsActive { get { return this.PDownloadIsActive; } }
        public bool DownloadIsForceStopped { get { return this.PDownloadIsForceStopped; } }
        private bool PDownloadHasFinished = false;
        public bool DownloadHasFinished { get { return this.PDownloadHasFinished; } }
        private bool PDownloadFailed = false;
        public bool DownloadFailed { get { return this.PDownloadFailed; } }
        /// <summary>
        /// While true, the copy loop in DoDownload neither reads nor writes. StopDownload sets it
        /// before aborting the thread.
        /// </summary>
        public bool DownloadIsPaused { get; set; }
        /// <summary>
        /// Connect is raised only while this is true and it has subscribers.
        /// </summary>
        public bool EnableEventHandlers { get; set; }
        /// <summary>
        /// True from the start of DoDownload until the response arrives or fails. StartDownload and
        /// StopDownload treat this state as busy.
        /// </summary>
        public bool DownloadGettingResponse { get; private set; }

        private int PKbps = 0;
        public int Kbps { get { return this.PKbps; } }
        private int PProgress = 0;
        public int Progress { get { return this.PProgress; } }

        public string FileLink { get; set; }
        public string SavePathAndName { get; set; }

        public Action FinishCode { get; set; }
        public Action FailureCode { get; set; }

        public object[] Tag { get; set; }

        private Thread DownloaderThread;

        /// <summary>
        /// Returns at once while a download is awaiting its response or copying.
        /// </summary>
        public void StartDownload()
        {
            if (PDownloadIsActive || DownloadGettingResponse)
            {
                return;
            }

            // A new timer is made on each start and ticks every 500 ms, which KbpsTick relies on.
            // It is a Windows Forms timer created on the calling thread, so its Tick runs through
            // that thread's message loop.
            KbpsTicker = new Timer();
            KbpsTicker.Interval = 500;
            KbpsTicker.Tick += new System.EventHandler(KbpsTick);

            // DoDownload runs on this new thread, so the Connect events, FinishCode and
            // FailureCode that it raises run there rather than on the caller's thread.
            DownloaderThread = new Thread(new ThreadStart(() =>
            {
                DoDownload();
            }));
            DownloaderThread.Start();
            KbpsTicker.Start();
        }

        /// <summary>
        /// Returns true at once when nothing is running. Otherwise it pauses the copy loop, aborts
        /// the thread with short waits on either side, resets all state and raises Connect. It then
        /// deletes the partial file by default. Returns false only when all six deletion attempts
        /// fail with IOException, and in that case it returns before touching the shared count.
        /// </summary>
        public bool StopDownload(bool DeleteDownload = true)
        {
            if (!PDownloadIsActive && !DownloadGettingResponse)
            {
                return true;
            }
            // Only a download that reached the copying stage incremented
            // Globals.ActiveDownloadCount. One stopped while still awaiting its response was never
            // counted, so it is not decremented below.
            bool WasCounted = PDownloadIsActive;
            KbpsTicker.Stop();

            // Pausing first stops the loop from writing more data before the abort takes effect.
            DownloadIsPaused = true;
            Thread.Sleep(100);
            DownloaderThread.Abort();
            Thread.Sleep(200);
            PDownloadIsActive = false;
            PDownloadIsForceStopped = true;
            PDownloadHasFinished = false;
            DownloadIsPaused = false;
            DownloadGettingResponse = false;
            PProgress = 0;
            PKbps = 0;
            if (Connect != null && EnableEventHandlers)
            {
                Connect(this);
            }

            if (DeleteDownload)
            {
                int x = 0;
                // Up to six tries 50 ms apart, for when the file is still held open. x reaches 6
                // only if every try threw IOException; other exception types are not caught here.
                for (x = 0; x < 6; x++)
                {
                    try
                    {
                        File.Delete(SavePathAndName);
                    }
                    catch (IOException)
                    {
                        Thread.Sleep(50);
                        continue;
                    }
                    break;
                }
                if (x == 6)
                {
                    return false;
                }
            }

            if (WasCounted && Globals.ActiveDownloadCount > 0)
            {
                Globals.ActiveDownloadCount--;
            }

            return true;
        }

        /// <summary>
        /// Turns the bytes read since the previous tick into a per-second figure based on the 500
        /// ms interval. For example, 51200 bytes gives 51200/1024 = 50, times 2 = 100. Integer
        /// division truncates first, so 1500 bytes gives 1 * 2 = 2. Does nothing until some bytes
        /// have been counted.
        /// </summary>
        void KbpsTick(object sender, EventArgs e)
        {
            if (PTotalBytesRead <= 0)
            {
                return;
            }

            long KBytes = PTotalBytesRead - PrevTotalBytesRead;
            PKbps = Convert.ToInt32((KBytes / 1024) * 2);

            PrevTotalBytesRead = PTotalBytesRead;
        }

        private long PTotalBytesRead = 0;
        private long PrevTotalBytesRead = 0;

        /// <summary>
        /// Resets every flag and counter, then requests the file with no proxy and a 15-second
        /// timeout.
        /// </summary>
        void DoDownload()
        {
            WebRequest request = null;
            WebResponse response = null;
            PDownloadFailed = false;
            PDownloadIsActive = false;
            PDownloadIsForceStopped = false;
            PDownloadHasFinished = false;
            DownloadIsPaused = false;
            DownloadGettingResponse = true;

            PrevTotalBytesRead = 0;
            PTotalBytesRead = 0;
            PProgress = 0;
            PKbps = 0;

            try
            {
                request = WebRequest.Create(FileLink);
                request.Proxy = null;
                request.Timeout = 15000;
                response = request.GetResponse();
            }
            catch (ThreadAbortException)
            {
                // Rethrown so that an abort from StopDownload during the request is not reported
                // by the general handler below as an access failure.
                throw;
            }
            catch (Exception)
            {
                // No increment has happened yet on this path, so the shared count is left alone.
                MessageBox.Show("Could not accsess the file requested. Please try again later.", "Downloading Error", MessageBoxButton.OK, MessageBoxImage.Error);
                PDownloadFailed = true;
                DownloadGettingResponse = false;
                KbpsTicker.Stop();
                if (Connect != null && EnableEventHandlers)
                {
                    Connect(this);
                }
                if (FailureCode != null)
                {
                    FailureCode();
                }
                return;
            }
            DownloadGettingResponse = false;
            // From here on the download counts as active. The increment below is paired with
            // decrements in the read-failure branches, at the end of this method and in
            // StopDownload.
            PDownloadIsActive = true;

            // Creates the target folder if it is missing, so File.Create below can succeed.
            if (!Directory.Exists(Path.GetDirectoryName(SavePathAndName)))
            {
                Directory.CreateDirectory(Path.GetDirectoryName(SavePathAndName));
            }

            Globals.ActiveDownloadCount++;

            using (Stream inputStream = response.GetResponseStream())
            {
                using (FileStream fileStream = File.Create(SavePathAndName))
                {
                    byte[] buffer = new byte[BufferSize];

                    // Holds off the first read if the download is already paused.
                    while (DownloadIsPaused)
                    {
                        Thread.Sleep(1);
                    }
                    int size = 0;
                    try
                    {
                        size = inputStream.Read(buffer, 0, BufferSize);
                    }
                    catch (IOException)
                    {
                        MessageBox.Show("Something interrupted the download.", "Downloading Error", MessageBoxButton.OK, MessageBoxImage.Error);
                        PDownloadFailed = true;
                        PDownloadIsActive = false;
                        KbpsTicker.Stop();
                        fileStream.Close();
                        File.Delete(SavePathAndName);
                        if (Globals.ActiveDownloadCount > 0)
                        {
                            Globals.ActiveDownloadCount--;
                        }
                        if (Connect != null && EnableEventHandlers)
                        {
                            Connect(this);
                        }
                        if (FailureCode != null)
                        {
                            FailureCode();
                        }
                        return;
                    }
                    // The loop ends when Read returns 0 at the end of the stream. While paused, it
                    // keeps cycling without reading or writing.
                    while (size > 0)
                    {
                        if (!DownloadIsPaused)
                        {
                            fileStream.Write(buffer, 0, size);
                            try
                            {
                                // Each chunk is written before the next read, so the last full
                                // buffer is on disk before size becomes 0.
                                size = inputStream.Read(buffer, 0, BufferSize);
                            }
                            catch (WebException)
                            {
                                // A read timeout surfaces as WebException. The cleanup matches the
                                // IOException branch: close and delete the partial file, lower the
                                // count, notify, then run FailureCode.
                                MessageBox.Show("This download has timed out. Please try again later.", "Downloading Error", MessageBoxButton.OK, MessageBoxImage.Error);
                                PDownloadFailed = true;
                                PDownloadIsActive = false;
                                KbpsTicker.Stop();
                                fileStream.Close();
                                File.Delete(SavePathAndName);
                                if (Globals.ActiveDownloadCount > 0)
                                {
                                    Globals.ActiveDownloadCount--;
                                }
                                if (Connect != null && EnableEventHandlers)
                                {
                                    Connect(this);
                                }
                                if (FailureCode != null)
                                {
                                    FailureCode();
                                }
                                return;
                            }
                            catch (IOException)
                            {
                                MessageBox.Show("Something interrupted the download.", "Downloading Error", MessageBoxButton.OK, MessageBoxImage.Error);
                                PDownloadFailed = true;
                                PDownloadIsActive = false;
                                KbpsTicker.Stop();
                                fileStream.Close();
                                File.Delete(SavePathAndName);
                                if (Globals.ActiveDownloadCount > 0)
                                {
                                    Globals.ActiveDownloadCount--;
                                }
                                if (Connect != null && EnableEventHandlers)
                                {
                                    Connect(this);
                                }
                                if (FailureCode != null)
                                {
                                    FailureCode();
                                }
                                return;
                            }

                            PTotalBytesRead += size;
                            // Percentage of the running total against the response's
                            // ContentLength. For example, 5000 of 20000 bytes gives 500000/20000 =
                            // 25.
                            PProgress = Convert.ToInt32((PTotalBytesRead * 100) / response.ContentLength);
                            if (Connect != null && EnableEventHandlers)
                            {
                                Connect(this);
                            }
                        }
                    }
                }
            }

            // Order on completion: Progress is 100 and DownloadHasFinished is true when Connect
            // fires. FinishCode runs while DownloadIsActive is still true and before the shared
            // count drops.
            KbpsTicker.Stop();

            PDownloadHasFinished = true;
            PProgress = 100;
            PKbps = 0;
            if (Connect != null && EnableEventHandlers)
            {
                Connect(this);
            }
            PTotalBytesRead = 0;

            if (FinishCode != null)
            {
                FinishCode();
            }

            PDownloadIsActive = false;

            if (Globals.ActiveDownloadCount > 0)
            {
                Globals.ActiveDownloadCount--;
            }
        }

        /// <summary>
        /// Signature of Connect, which passes this instance on progress, completion, failure and
        /// stop.
        /// </summary>
        public delegate void DUHandler(DownloadingUtility sender);
        public event DUHandler Connect;
    }
}
