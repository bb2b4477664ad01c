/*
 * Downloads one archive from the first server URL and shows its progress, byte counts, a smoothed
 * speed and an estimated remaining time. When the transfer finishes, Completed waits until the
 * file can be opened exclusively and then starts ExtractZIPFileAsync. That method unpacks every
 * entry under _unzipPath, deletes the archive and closes the window with a DialogResult. Speed and
 * time come from state shared between DownloadProgress and the speed methods: a stopwatch, the
 * byte count at the previous accepted progress event, and a ten-slot ring buffer of samples. The
 * percentage is drawn with three digit images by SetPerNumber.
 */
namespace VelraNex {
    using VelraNex.Helper;
    using System;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.IO;
    using System.IO.Compression;
    using System.Linq;
    using System.Net;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media.Animation;
    using System.Windows.Shapes;
    
    
    /// <summary>
    /// DownloadGameFile.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class DownloadGameFile : Window {

        public string _unzipPath;
        private string _localPath;
        private string[] _serverUrl;
        private long _TotalBytesToReceive;
        private long _BytesReceived;
        private long DownLoadTime;
        private int PrevTime;
        private System.Diagnostics.Stopwatch _stopWatch;
        private System.Timers.Timer _ticker;
        /// <summary>
        /// Ring buffer of the last _dataPointSize speed samples, indexed by _numCounts modulo the
        /// size. Slots that have not been filled yet stay 0 and still count in the average.
        /// </summary>
        private double[] _dataPoints;
        private int _dataPointSize;
        private long _numCounts;
        private long _currentBytesReceived;
        private long _elapsedTick;
        private long _prevBytes;

        /// <summary>
        /// Full path of the downloaded archive. It is later waited on, extracted and deleted.
        /// </summary>
        private string _DownloadFullName;

        public DownloadGameFile(string unzipPath, string[] serverUrl, string localPath, System.Windows.Window owner) {
            this._stopWatch = new System.Diagnostics.Stopwatch();
            this._ticker = new System.Timers.Timer();
            this._dataPointSize = 10;
            this._DownloadFullName = "";
            this._unzipPath = unzipPath;
            this.Owner = owner;
            this._localPath = localPath;
            this._serverUrl = serverUrl;
            this.InitializeComponent();
        }
        
        private void Window_Loaded(object sender, System.Windows.RoutedEventArgs e) {
            this.Download();
        }
        
        public void Download() {
            try {
                // Only the first URL is used, and its last path segment becomes the local file
                // name.
                string fileName = this.GetFileName(this._serverUrl[0]);
                this.SetPerNumber(0);
                this.LaDownloadFile.Content = (fileName + " Download in Progress");
                this.ImgProgress.Value = 0;
                // Plain concatenation, so _localPath must already end with a directory separator.
                this._DownloadFullName = (this._localPath + fileName);
                this.DispByte();
                System.Threading.Thread.Sleep(10);
                // Speed state is reset here so the numbers from an earlier run do not carry into
                // this one.
                this._dataPoints = new double[this._dataPointSize];
                this._downloadSpeed = 0;
                this._numCounts = 0;
                this._currentBytesReceived = 0;
                this._elapsedTick = 0;
                this._prevBytes = 0;
                this.LaDownloadSpeedText.Visibility = System.Windows.Visibility.Visible;
                this.LaDownloadSpeed.Visibility = System.Windows.Visibility.Visible;
                this.LaDownloadTimeText.Visibility = System.Windows.Visibility.Visible;
                this.LaDownloadTime.Visibility = System.Windows.Visibility.Visible;
                this._stopWatch.Restart();
                this._ticker.Start();
                System.Net.WebClient webClient = new System.Net.WebClient();
                System.Uri url = new System.Uri(this._serverUrl[0]);
                webClient.DownloadFileCompleted += new System.ComponentModel.AsyncCompletedEventHandler(this.Completed);
                webClient.DownloadProgressChanged += new System.Net.DownloadProgressChangedEventHandler(this.DownloadProgress);
                webClient.DownloadFileAsync(url, this._DownloadFullName);
            }
            catch (System.Exception error) {
                this.DialogResult = false;
                VelraNex.Helper.SentryApi.SendException(error);
                this.Close();
            }
        }

        private double _downloadSpeed
        {
            get; set;
        }

        /// <summary>
        /// Converts bytes received since the last sample, divided by the stopwatch ticks added over
        /// that time, into a sample. It stores the sample in the ring buffer and shows the buffer
        /// average times 10. The byte and tick counters and the stopwatch are reset only when a
        /// sample was taken.
        /// </summary>
        private void DownLoadSpeed_Elpased(object src, System.Timers.ElapsedEventArgs e) {
            this.DownLoadTime = this.DownLoadTime + this._stopWatch.ElapsedTicks;
            this._elapsedTick = this._elapsedTick + this._stopWatch.ElapsedTicks;
            System.Console.WriteLine(("Ticker : " + Convert.ToString(this._elapsedTick)));
            if (this._currentBytesReceived > 0) {
                double speed = (Convert.ToDouble(this._currentBytesReceived) / Convert.ToDouble(this._elapsedTick));
                this._dataPoints[this._numCounts++ % this._dataPointSize] = speed;
                this._downloadSpeed = (this._dataPoints.Average() * 10);
                System.Console.WriteLine(("Download Speed : " + Convert.ToString(this._currentBytesReceived)));
                this._currentBytesReceived = 0;
                this._elapsedTick = 0;
                this._stopWatch.Restart();

                // The value is split into whole and hundredths parts for display. For example,
                // 3.456 shows as "3.45MB".
                int _int = (int)this._downloadSpeed;
                int _float = (int)((this._downloadSpeed - _int) * 100);
                if(_int < 0)
                {
                    _int = 0;
                    _float = 0;
                }
                this.LaDownloadSpeed.Content = string.Format("{0}.{1:D2}MB", _int, _float);
            }
        }

        /// <summary>
        /// Treats the bytes since the previous accepted progress event as one sample, since
        /// DownloadProgress throttles to about once per second. It then averages the buffer and
        /// converts to MB. One sample of 10,485,760 bytes in an empty buffer averages 1,048,576 and
        /// shows "1.00MB" until the other slots fill.
        /// </summary>
        private void DownLoadSpeed_Elpased()
        {
            
            if (this._currentBytesReceived > 0)
            {
                double speed = Convert.ToDouble(this._currentBytesReceived);
                this._dataPoints[this._numCounts++ % this._dataPointSize] = speed;
                this._downloadSpeed = (this._dataPoints.Average());
                double _downloadSpeed_MB = (this._downloadSpeed / 1024 / 1024);
                int _int = (int)_downloadSpeed_MB;
                int _float = (int)((_downloadSpeed_MB - _int) * 100);
                if (this._downloadSpeed < 0)
                {
                    _int = 0;
                    _float = 0;
                }
                this.LaDownloadSpeed.Content = string.Format("{0}.{1:D2}MB", _int, _float);
            }
            
        }

        public void UpdateRemainTime()
        {
            // Remaining time is elapsed × total / received − elapsed, in whole seconds with
            // integer division. For example, 20 s with 25 of 100 bytes gives 20×100/25 − 20 = 60,
            // shown as "00:01:00".
            TimeSpan ts = TimeSpan.FromSeconds(((int)_stopWatch.Elapsed.TotalSeconds * _TotalBytesToReceive / _BytesReceived - (int)_stopWatch.Elapsed.TotalSeconds));
            this.LaDownloadTime.Content = string.Format("{0:D2}", ts.Hours) + ":" + string.Format("{0:D2}", ts.Minutes) + ":" + string.Format("{0:D2}", ts.Seconds);

            DownLoadSpeed_Elpased();
        }
        
        public string GetFileName(string url) {
            string filename = "";
            try {
                Uri uri = new Uri(url);
                filename = uri.Segments.Last();
            }
            catch (System.Exception error) {
                System.Console.WriteLine(error.ToString());
                VelraNex.Helper.SentryApi.SendException(error);
            }
            return filename;
        }
        
        public void DispByte() {
            this.LaDownloadLeft.Content = string.Format("{0:#,##0}", this._BytesReceived);
            this.LaDownloadTotal.Content = string.Format("{0:#,##0}", this._TotalBytesToReceive);
        }
        
        public void DispFIleCount(int totalFileCount, int unzipFileCount) {
            this.LaDownloadLeft.Content = string.Format("{0:#,##0}", unzipFileCount);
            this.LaDownloadTotal.Content = string.Format("{0:#,##0}", totalFileCount);
        }
        
        /// <summary>
        /// The progress bar updates on every event, but everything after the early return runs at
        /// most once per whole second of stopwatch time.
        /// </summary>
        private void DownloadProgress(object sender, System.Net.DownloadProgressChangedEventArgs e) {
            this.ImgProgress.Value = e.ProgressPercentage;
            if ((PrevTime == (int)this._stopWatch.Elapsed.TotalSeconds)) {
                return;
            }
            PrevTime = (int)this._stopWatch.Elapsed.TotalSeconds;
            this._BytesReceived = e.BytesReceived;
            this._TotalBytesToReceive = e.TotalBytesToReceive;
            this.DispByte();
            this.SetPerNumber(e.ProgressPercentage);
            // Bytes that arrived since the previous accepted event. The value is clamped to 0 so a
            // reset count never gives a negative sample.
            this._currentBytesReceived = (e.BytesReceived - this._prevBytes);
            this._prevBytes = e.BytesReceived;
            if ((this._currentBytesReceived < 0)) {
                this._currentBytesReceived = 0;
            }
            this.UpdateRemainTime();
        }
        
        /// <summary>
        /// On error it stops the ticker and closes with false. On success it fills the display to
        /// 100%, hides the speed and time labels, and blocks while the archive stays locked,
        /// polling once per second.
        /// </summary>
        private void Completed(object sender, System.ComponentModel.AsyncCompletedEventArgs e)
        {
            ((System.Net.WebClient)sender).Dispose();
            if (e.Error != null) {
                this._ticker.Stop();
                this.DialogResult = false;
                this.Close();
                return;
            }
            this._BytesReceived = this._TotalBytesToReceive;
            this.ImgProgress.Value = 100;
            this.SetPerNumber(100);
            this.LaDownloadSpeedText.Visibility = System.Windows.Visibility.Hidden;
            this.LaDownloadSpeed.Visibility = System.Windows.Visibility.Hidden;
            this.LaDownloadTimeText.Visibility = System.Windows.Visibility.Hidden;
            this.LaDownloadTime.Visibility = System.Windows.Visibility.Hidden;
            this._ticker.Stop();
            this._stopWatch.Stop();
            this._stopWatch.Reset();
            this.DispByte();
            System.Threading.Thread.Sleep(100);

            try
            {
                FileInfo file = new FileInfo(_DownloadFullName);
                while (IsFileLocked(file))
                {
                    System.Threading.Thread.Sleep(1000);
                }
            }
            catch (System.Exception error)
            {
                System.Console.WriteLine(error.ToString());
                VelraNex.Helper.SentryApi.SendException(error);
            }

            // Not awaited. The extraction method sets DialogResult and closes the window itself.
            ExtractZIPFileAsync(this._DownloadFullName, this._unzipPath);
        }

        
        /// <summary>
        /// Tries to open the file read-write with no sharing. Any IOException counts as locked, and
        /// the stream is closed at once if the open succeeds.
        /// </summary>
        protected virtual bool IsFileLocked(FileInfo file)
        {
            FileStream stream = null;

            try
            {
                stream = file.Open(FileMode.Open, FileAccess.ReadWrite, FileShare.None);
            }
            catch (IOException)
            {
                //the file is unavailable because it is:
                //still being written to
                //or being processed by another thread
                //or does not exist (has already been processed)
                return true;
            }
            finally
            {
                if (stream != null)
                    stream.Close();
            }


            return false;
        }

        /// <summary>
        /// First counts all entries so a total can be shown, then extracts them one at a time on
        /// the thread pool. Awaiting each extraction brings execution back to the UI thread, so the
        /// labels can be updated between entries. Any failure, including a rejected entry path,
        /// sets DialogResult to false. The window closes in either case.
        /// </summary>
        public async Task ExtractZIPFileAsync(string zipFilePath, string backupFolder)
        {
            int totalFileCount = 0;
            int unzipFileCount = 0;
            this.SetPerNumber(0);
            this.LaDownloadFile.Content = "Decompress in Progress";
            this.ImgProgress.Value = 0;
            try
            {

                using (ZipArchive archive = System.IO.Compression.ZipFile.OpenRead(zipFilePath))
                {
                    foreach (ZipArchiveEntry zipEntry in archive.Entries)
                    {
                        totalFileCount++;
                    }
                    this.DispFIleCount(totalFileCount, unzipFileCount);
                    foreach (ZipArchiveEntry zipEntry in archive.Entries)
                    {
                        // Path checking happens before anything is written, so an entry that
                        // resolves outside backupFolder aborts the whole extraction.
                        string entryPath = GetEntryPath(backupFolder, zipEntry.FullName);
                        string entryDirectory = System.IO.Path.GetDirectoryName(entryPath);
                        if (!System.IO.Directory.Exists(entryDirectory))
                        {
                            System.IO.Directory.CreateDirectory(entryDirectory);
                        }
                        // Entries with an empty Name are directories. They only have their folder
                        // created, and they count toward totalFileCount but never toward
                        // unzipFileCount.
                        if (zipEntry.Name != String.Empty)
                        {
                            this.LaDownloadFile.Content = zipEntry.Name + " Decompress in Progress";
                            await Task.Run(() => {
                                zipEntry.ExtractToFile(entryPath, true);
                            });

                            ++unzipFileCount;
                            // Integer percentage. For example, 3 of 8 entries gives 37.
                            int unzipPer = 100 * unzipFileCount / totalFileCount;
                            this.DispFIleCount(totalFileCount, unzipFileCount);
                            this.ImgProgress.Value = unzipPer;
                            this.SetPerNumber(unzipPer);
                        }
                    }
                    
                }
                // Success is recorded before the archive is deleted, so a failure to delete is
                // only logged and reported.
                this.DialogResult = true;

                try
                {
                    FileInfo file = new FileInfo(_DownloadFullName);
                    while (IsFileLocked(file))
                    {
                        System.Threading.Thread.Sleep(1000);
                    }
                    file.Delete();
                }
                catch (System.Exception error)
                {
                    System.Console.WriteLine(error.ToString());
                    VelraNex.Helper.SentryApi.SendException(error);
                }
            }
            catch (Exception ex)
            {
                this.DialogResult = false;
                VelraNex.Helper.SentryApi.SendException(ex);
            }
            this.Close();
        }
        
        /// <summary>
        /// Resolves the entry against the full base path and throws unless the result stays inside
        /// it. Base "C:\Game" with entry "..\x.dll" resolves to "C:\x.dll", which fails the check.
        /// The trailing separator keeps a sibling such as "C:\GameOther" from passing the prefix
        /// test.
        /// </summary>
        private static string GetEntryPath(string baseFolder, string entryName) {
            string root = System.IO.Path.GetFullPath(string.IsNullOrEmpty(baseFolder) ? "." : baseFolder);
            if (!root.EndsWith(System.IO.Path.DirectorySeparatorChar.ToString())) {
                root += System.IO.Path.DirectorySeparatorChar;
            }
            string fullPath = System.IO.Path.GetFullPath(System.IO.Path.Combine(root, entryName));
            if (!fullPath.StartsWith(root, StringComparison.OrdinalIgnoreCase)) {
                throw new IOException("Archive entry is outside the target directory: " + entryName);
            }
            return fullPath;
        }
        
        /// <summary>
        /// Shows a value from 0 to 100 using up to three digit images plus a percent sign. The ones
        /// digit is always shown, the tens digit is hidden below 10, and the hundreds digit is
        /// hidden when it is 0.
        /// </summary>
        private void SetPerNumber(int number) {
            string numStr = Convert.ToString((number % 10));
            
            
            this.LaDispPerNum1.Source = new System.Windows.Media.Imaging.BitmapImage(new System.Uri("pack://application:,,,/resource/percent/" + (numStr + ".png")));
            numStr = Convert.ToString((((number / 10) 
                            % 10)));
            // For 100 the tens digit is also "0", but number is not below 10, so it is still
            // shown.
            if ((numStr.Equals("0") && (number < 10))) {
                this.LaDispPerNum2.Visibility = Visibility.Hidden;
            }
            else {
                this.LaDispPerNum2.Visibility = Visibility.Visible;
                this.LaDispPerNum2.Source = new System.Windows.Media.Imaging.BitmapImage(new System.Uri("pack://application:,,,/resource/percent/" + (numStr + ".png")));
            }
            numStr = Convert.ToString((((number / 100) 
                            % 10)));
            if (numStr.Equals("0")) {
                this.LaDispPerNum3.Visibility = Visibility.Hidden;
            }
            else {
                this.LaDispPerNum3.Visibility = Visibility.Visible;
                this.LaDispPerNum3.Source = new System.Windows.Media.Imaging.BitmapImage(new System.Uri("pack://application:,,,/resource/percent/" + (numStr + ".png")));
            }
            int perSize = 28;
            int mod = 0;
            int startX = 40;
            // mod is the number of leading digits hidden: 2 for one digit, 1 for two, 0 for three.
            // It shifts every image left by that many 28-unit slots.
            if ((number < 10)) {
                mod = 2;
            }
            else {
                if ((number < 100)) {
                    mod = 1;
                }
            }
            // The first visible digit therefore always sits at x = 40. Value 5 puts the ones digit
            // at 40 and the percent sign at 66. Value 100 puts the digits at 40, 68 and 96 and the
            // percent sign at 122.
            this.LaDispPerNum3.Margin = new Thickness((startX 
                            - (perSize * mod)),
                            this.LaDispPerNum3.Margin.Top,
                            this.LaDispPerNum3.Margin.Right,
                            this.LaDispPerNum3.Margin.Bottom);
            this.LaDispPerNum2.Margin = new Thickness((startX 
                            - (perSize * (mod - 1))),
                            this.LaDispPerNum2.Margin.Top,
                            this.LaDispPerNum2.Margin.Right,
                            this.LaDispPerNum2.Margin.Bottom);
            this.LaDispPerNum1.Margin = new Thickness((startX 
                            - (perSize * (mod - 2))),
                            this.LaDispPerNum1.Margin.Top,
                            this.LaDispPerNum1.Margin.Right,
                            this.LaDispPerNum1.Margin.Bottom);
            this.LaDispPercent.Margin = new Thickness((startX 
                            - ((perSize * (mod - 3)) 
                            + 2)),
                            this.LaDispPercent.Margin.Top,
                            this.LaDispPercent.Margin.Right,
                            this.LaDispPercent.Margin.Bottom);
        }
    }
}
