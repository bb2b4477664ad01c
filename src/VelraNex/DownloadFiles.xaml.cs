/*
 * Downloads a list of files one after another into a local folder and closes with a DialogResult
 * of true once all of them have arrived, or false on the first failure. Window_Loaded starts
 * Download for the file at _downloadCount. The Completed handler of each WebClient advances that
 * counter and calls Download again, so each transfer starts only after the previous one has
 * finished. If a target path is the running executable, that file is first renamed with an "_old"
 * suffix so the new copy can be written in its place.
 */
namespace VelraNex {
    using System;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.IO;
    using System.Net;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media.Animation;
    using System.Windows.Shapes;
    
    
    /// <summary>
    /// DownloadFiles.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class DownloadFiles : Window {
        
        /// <summary>
        /// Relative file names, which may contain '/' for subfolders. Each is appended both to the
        /// server URL and to _localPath.
        /// </summary>
        private string[] _arrDownloadFileInfo;
        private string _localPath;
        private string _serverUrl;
        /// <summary>
        /// Index of the file now being fetched. Only Completed advances it, after a successful
        /// transfer.
        /// </summary>
        private int _downloadCount;
        private string _version;

        public DownloadFiles(string[] arrDownloadFileInfo, string serverUrl, string localPath, int version) {
            this._arrDownloadFileInfo = arrDownloadFileInfo;
            // Kept as text because it is used only as a URL path segment.
            this._version = version.ToString();
            this._localPath = localPath;
            this._serverUrl = serverUrl;
            this._downloadCount = 0;
            this.InitializeComponent();
        }
        
        private void Window_Loaded(object sender, System.Windows.RoutedEventArgs e) {
            this.Download();
        }
        
        public void Download() {
            try {
                string downloadFileName = _arrDownloadFileInfo[_downloadCount];
                string downloadServerUrl = (_serverUrl + (('/' + _version) 
                            + ('/' + downloadFileName)));
                string downloadPath = (_localPath + ('\\' + downloadFileName));
                // _localPath always comes before the name, so this detects a '/' inside the file
                // name and creates the subfolder it points to before the file is written.
                if ((downloadPath.LastIndexOf("/") > 0)) {
                    System.IO.DirectoryInfo di = new System.IO.DirectoryInfo(downloadPath.Substring(0, downloadPath.LastIndexOf('/')));
                    if ((di.Exists == false)) {
                        di.Create();
                    }
                }
                // Windows lets a running executable be renamed but not overwritten, so the current
                // file is moved aside before the download targets this path.
                if ((downloadPath == System.Diagnostics.Process.GetCurrentProcess().MainModule.FileName)) {
                    this.ChangeNewLauncher(downloadPath);
                }
                string curdownloadFile = (Convert.ToString((this._downloadCount + 1)) + (" / " + Convert.ToString(this._arrDownloadFileInfo.Length)));
                this.label_check_string.Content = ("[" + (curdownloadFile + ("]" + downloadFileName)));
                System.Net.WebClient webClient = new System.Net.WebClient();
                System.Uri url = new System.Uri(downloadServerUrl);
                // A new WebClient is made for each file. Completed disposes it and starts the next
                // transfer.
                webClient.DownloadFileCompleted += new System.ComponentModel.AsyncCompletedEventHandler(this.Completed);
                downloadPath = downloadPath.Replace("/", "\\");
                System.Console.WriteLine(("Download URL : " + url));
                System.Console.WriteLine(("Download Path : " + downloadPath));
                webClient.DownloadProgressChanged += new DownloadProgressChangedEventHandler(DownloadProgress);
                // Returns at once. Transfer errors arrive later in Completed, not in the catch
                // below.
                webClient.DownloadFileAsync(url, downloadPath);

            }
            catch (System.Exception error) {
                System.Console.WriteLine(error.ToString());
                this.DialogResult = false;
                VelraNex.Helper.SentryApi.SendException(error);
                this.Close();
            }
        }
        
        /// <summary>
        /// Deletes any earlier "_old" copy first, because MoveTo fails when the destination already
        /// exists.
        /// </summary>
        private void ChangeNewLauncher(string file) {
            string old = (file + "_old");
            FileInfo fi_old = new System.IO.FileInfo(old);
            if (fi_old.Exists) {
                fi_old.Delete();
            }
            FileInfo fi = new System.IO.FileInfo(file);
            if (fi.Exists) {
                fi.MoveTo(old);
            }
        }
        
        private void DownloadProgress(object sender, System.Net.DownloadProgressChangedEventArgs e) {
            this.pbStatus.Value = e.ProgressPercentage;
        }
        
        /// <summary>
        /// Ends the dialog with false on any transfer error. Otherwise it advances the counter and
        /// either finishes with true after the last file or chains the next download.
        /// </summary>
        private void Completed(object sender, System.ComponentModel.AsyncCompletedEventArgs e) {
            ((System.Net.WebClient)sender).Dispose();
            if (e.Error != null) {
                this.DialogResult = false;
                this.Close();
                return;
            }
            this._downloadCount++;
            this.pbStatus.Value = 100;
            if ((this._downloadCount >= this._arrDownloadFileInfo.Length)) {
                this.DialogResult = true;
                this.Close();
                return;
            }
            this.Download();
        }
    }
}
