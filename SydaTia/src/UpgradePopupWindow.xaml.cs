/*
 * Update prompt that either says the app is current or offers a newer version, then downloads and
 * runs its installer. The caller sets DownloadUrl and the display properties. UpdateNowBtn_Click
 * resolves a file name through GetFileName and downloads into the temp folder with a WebClient,
 * whose events drive the percent label and the completion handler. After a successful download the
 * installer is started through the shell and this process ends; after an error the update button
 * returns.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Shapes;
using System.Net;
using System.Windows.Threading;
using SydaTia.Properties;

namespace SydaTia
{
    /// <summary>
    /// UpgradePopupWindow.xaml 的交互逻辑
    /// </summary>
    public partial class UpgradePopupWindow : Window
    {
        public UpgradePopupWindow()
        {
            InitializeComponent();
        }
        private void CloseBtn_Click(object sender, RoutedEventArgs e)
        {            
            var owner = this.Owner;
            this.Close();

            if (owner != null)
            {
                owner.Activate();
            }

            if (webClient != null)
            {
                // Cancelling an unfinished download makes OnDownloadComplete run with Cancelled
                // set, which neither starts the installer nor changes the controls.
                webClient.CancelAsync();
            }
        }

        WebClient webClient = null;
        string tempInstallerPath = null;
        private bool HasNewVersion_ = false;

        private void UpdateNowBtn_Click(object sender, RoutedEventArgs e)
        {
            if (webClient != null)
            {
                webClient.CancelAsync();
                webClient = null;
            }
            webClient = new WebClient();

            string link = DownloadUrl;
            Uri url = new Uri(link);
            // GetFileName runs synchronously and may make its own HTTP request before the download
            // starts. For a URL whose path ends in /files/setup.exe, with no redirect or
            // content-disposition, the target becomes setup.exe in the temp folder.
            tempInstallerPath = System.IO.Path.Combine(System.IO.Path.GetTempPath(),
                    GetFileName(link));

            // WebClient raises these events through the synchronization context current when the
            // download started, so handlers can touch controls when the download begins from this
            // button.
            webClient.DownloadProgressChanged += OnDownloadProgressChanged;
            webClient.DownloadFileCompleted += OnDownloadComplete;

            webClient.DownloadFileAsync(url, tempInstallerPath);

            updateNowBtn.Visibility = System.Windows.Visibility.Hidden;
            autoUpdateDownloadingContainer.Visibility = System.Windows.Visibility.Visible;

        }

        /// <summary>
        /// Get Upgrade Package Url
        /// </summary>
        public string DownloadUrl { get; set; }


        /// <summary>
        /// Show Has Upgrading Package
        /// </summary>
        public bool HasNewVersion
        {
            get
            {
                return this.HasNewVersion_;
            }
            set
            {
                this.HasNewVersion_ = value;

                // Exactly one of the two panels is visible: the update content when a newer
                // version exists, otherwise the already-latest grid.
                if (this.HasNewVersion_)
                {
                    updateContent.Visibility = System.Windows.Visibility.Visible;
                    alreadyLatestGrid.Visibility = System.Windows.Visibility.Hidden;
                }
                else
                {
                    updateContent.Visibility = System.Windows.Visibility.Hidden;
                    alreadyLatestGrid.Visibility = System.Windows.Visibility.Visible;
                }
            }
        }

        /// <summary>
        /// Show New Version Number
        /// </summary>
        public string NewVersion
        {
            set
            {
                if (this.autoUpdateVersion != null)
                {
                    this.autoUpdateVersion.Text = value;
                }
            }
        }

        /// <summary>
        /// Show Current version Text
        /// </summary>
        public string CurrentVersion
        {
            set
            {
                if (this.CurrentVersionTextBlock != null)
                {
                    this.CurrentVersionTextBlock.Text = value;
                }
            }
        }

        /// <summary>
        /// New Version Upgrade Details
        /// </summary>
        public string UpdateDetails
        {
            set
            {
                if (this.updateDetailTextBox != null)
                {
                    // Each assignment replaces the whole document with a single paragraph holding
                    // the text.
                    System.Windows.Documents.Paragraph para = new System.Windows.Documents.Paragraph();
                    para.Inlines.Add( value );
                    this.updateDetailTextBox.Document.Blocks.Clear();
                    this.updateDetailTextBox.Document.Blocks.Add(para);
                }
            }
        }

        private void NoMorePrompCheckBox_Checked(object sender, RoutedEventArgs e)
        {
            Properties.Settings.Default.NoPromptInTwoWeeks = true;
            // Checking the box stores the flag with today's date in yyyy-MM-dd form and saves the
            // settings at once, so the choice survives a restart.
            Properties.Settings.Default.LastCheckUpdateTime = DateTime.Now.ToString("yyyy-MM-dd");
            Properties.Settings.Default.Save();
        }

        private void NoMorePrompCheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            // Unchecking clears only the flag and leaves the stored date as it was.
            Properties.Settings.Default.NoPromptInTwoWeeks = false;
            Properties.Settings.Default.Save();
        }      

        private void OnDownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            Report(e.ProgressPercentage);
        }

        private void OnDownloadComplete(object sender, AsyncCompletedEventArgs e)
        {
            if (!e.Cancelled && e.Error == null)
            {
                // The installer is opened through the shell. The loop then finds this process by
                // Id among processes sharing its name and kills it, with Environment.Exit after
                // that.
                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo { FileName = tempInstallerPath, UseShellExecute = true });
                System.Diagnostics.Process current = System.Diagnostics.Process.GetCurrentProcess();
                foreach (System.Diagnostics.Process process in System.Diagnostics.Process.GetProcessesByName(current.ProcessName))
                {
                    if (process.Id == current.Id)
                    {
                        process.Kill();
                    }
                }
                Environment.Exit(0);
            }
            else if (e.Error != null)
            {
                // After a download error the button comes back and the progress area hides, so the
                // user can try again. A cancelled download reaches neither branch.
                updateNowBtn.Visibility = System.Windows.Visibility.Visible;
                autoUpdateDownloadingContainer.Visibility = System.Windows.Visibility.Hidden;
            }
        }

        /// <summary>
        /// Finds the installer file name. It sends a request that does not follow redirects,
        /// recurses on the Location of a 301 or 302, otherwise reads content-disposition, and falls
        /// back to the last segment of the URL path.
        /// </summary>
        private static string GetFileName(string url, string httpWebRequestMethod = "HEAD")
        {
            try
            {
                string fileName = string.Empty;

                Uri uri = new Uri(url);
                if (uri.Scheme.Equals(Uri.UriSchemeHttp) || uri.Scheme.Equals(Uri.UriSchemeHttps))
                {
                    HttpWebRequest httpWebRequest = (HttpWebRequest)WebRequest.Create(uri);
                    // NoCacheNoStore makes each lookup reach the server instead of reusing a
                    // cached answer.
                    httpWebRequest.CachePolicy = new System.Net.Cache.HttpRequestCachePolicy(System.Net.Cache.HttpRequestCacheLevel.NoCacheNoStore);
                    httpWebRequest.Method = httpWebRequestMethod;
                    httpWebRequest.AllowAutoRedirect = false;
                    HttpWebResponse httpWebResponse = (HttpWebResponse)httpWebRequest.GetResponse();

                    // Found and Redirect are both 302, and Moved and MovedPermanently are both
                    // 301. The recursive call starts again with HEAD for the new address.
                    if (httpWebResponse.StatusCode.Equals(HttpStatusCode.Found) ||
                        httpWebResponse.StatusCode.Equals(HttpStatusCode.Moved) ||
                        httpWebResponse.StatusCode.Equals(HttpStatusCode.Redirect) ||
                        httpWebResponse.StatusCode.Equals(HttpStatusCode.MovedPermanently))
                    {
                        if (httpWebResponse.Headers["Location"] != null)
                        {
                            fileName = GetFileName(httpWebResponse.Headers["Location"]);
                            httpWebResponse.Close();
                            return fileName;
                        }
                    }

                    string contentDisposition = httpWebResponse.Headers["content-disposition"];
                    if (!string.IsNullOrEmpty(contentDisposition))
                    {
                        int filenameMarker = contentDisposition.IndexOf("filename=", StringComparison.CurrentCultureIgnoreCase);
                        if (filenameMarker >= 0)
                        {
                            // Everything after filename= is kept: attachment; filename="setup.exe"
                            // gives "setup.exe", which the quote check strips to setup.exe.
                            fileName = contentDisposition.Substring(filenameMarker + "filename=".Length);
                        }

                        if (fileName.StartsWith("\"") && fileName.EndsWith("\""))
                        {
                            fileName = fileName.Substring(1, fileName.Length - 2);
                        }

                        // A name containing characters that are invalid in file names, or . or ..,
                        // is discarded so the URL path is used instead.
                        if (fileName.IndexOfAny(System.IO.Path.GetInvalidFileNameChars()) >= 0 ||
                            fileName == "." || fileName == "..")
                        {
                            fileName = string.Empty;
                        }

                    }
                    httpWebResponse.Close();
                }

                if (string.IsNullOrEmpty(fileName))
                {
                    fileName = System.IO.Path.GetFileName(uri.LocalPath);
                }
                return fileName;
            }
            catch (WebException)
            {
                // GetResponse throws WebException for error statuses, so a server that rejects
                // HEAD gets one retry with GET. If GET fails too, the name comes from the URL
                // path.
                if (httpWebRequestMethod == "GET")
                {
                    return System.IO.Path.GetFileName(new Uri(url).LocalPath);
                }
                return GetFileName(url, "GET");
            }
        }

        public void Report(double value)
        {            
            // The value is truncated, so 57.9 shows 57%.
            autoUpdateDLPercent.Text = ((int)value).ToString() + "%";
        }
    }
}
