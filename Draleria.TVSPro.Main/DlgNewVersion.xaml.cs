/*
 * A window that presents a new version, with details bound to its own Version, Info and Url
 * properties. Downloading first asks for a save path, then fetches Url into that file
 * asynchronously while a progress bar shows the bytes received. When the download finishes it
 * reports success or the error and closes the window. downloadedFile acts as the started flag that
 * disables the download command. Cancel stops a running download and closes the window.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Net;
using System.ComponentModel;
using Draleria.TVSPro.Main.Resources;

namespace Draleria.TVSPro.Main
{
    /// <summary>
    /// Interaction logic for DlgNewVersion.xaml
    /// </summary>
    public partial class DlgNewVersion : Window
    {
        public static readonly RoutedCommand DownloadUpdateCommand = new RoutedCommand("DownloadUpdate", typeof(DlgNewVersion));
        public static readonly RoutedCommand CancelCommand = new RoutedCommand("Cancel", typeof(DlgNewVersion));

        /// <summary>
        /// Set as soon as a path is chosen, which disables the download command; only a failure
        /// while starting resets it.
        /// </summary>
        string downloadedFile;
        /// <summary>
        /// Created per download and disposed in the completion handler.
        /// </summary>
        WebClient client;

        public DlgNewVersion(Version version, string info, string url)
        {
            InitializeComponent();
            this.Version = version;
            this.Info = info;
            this.Url = url;
            // The details grid binds to this window's properties.
            gridDetails.DataContext = this;
        }
        public Version Version { set; get; }
        public string Info { set; get; }
        public string Url { set; get; }

        public void DownloadUpdate_Executed(object sender, RoutedEventArgs e)
        {
            Download();
        }

        private void DownloadUpdate_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = string.IsNullOrEmpty(downloadedFile);
        }

        private void Download()
        {
            var dlg = new Microsoft.Win32.SaveFileDialog();
            dlg.Filter = I18n.Dateien;
            // The suggested name is the URL's last path segment, e.g. "a/b/setup.exe" gives
            // "setup.exe".
            dlg.FileName = getFileNameFromUrl();
            dlg.OverwritePrompt = true;
            if (dlg.ShowDialog() == true)
            {
                downloadedFile = dlg.FileName;
                try
                {
                    client = new WebClient();
                    pbDownload.Visibility = Visibility.Visible;
                    client.DownloadProgressChanged += new DownloadProgressChangedEventHandler(client_DownloadProgressChanged);
                    client.DownloadFileCompleted += new AsyncCompletedEventHandler(client_DownloadDataCompleted);
                    client.DownloadFileAsync(new Uri(Url), downloadedFile);
                }
                catch (Exception ex)
                {
                    // Download can be started again.
                    downloadedFile = null;
                    MessageBox.Show(string.Format(I18n.ErrorDownloadingUpdate, ex), 
                        I18n.ErrorDownloadingUpdateTitle, 
                        MessageBoxButton.OK, 
                        MessageBoxImage.Warning);
                }
            }
        }

        void client_DownloadDataCompleted(object sender, AsyncCompletedEventArgs e)
        {
            // A cancelled download returns without closing, because Cancel_Executed closes the
            // window itself.
            client.Dispose();
            // A download cancelled with the window needs no message.
            if (e.Cancelled)
                return;
            if (e.Error != null)
            {
                MessageBox.Show(string.Format(I18n.ErrorDownloadingUpdate, e.Error), I18n.ErrorDownloadingUpdateTitle, MessageBoxButton.OK, MessageBoxImage.Warning);
            }
            else
            {
                MessageBox.Show(string.Format(I18n.DownloadUpdateComplete, downloadedFile), I18n.DownloadUpdateCompleteTitle, MessageBoxButton.OK, MessageBoxImage.Information);
            }
            Close();
        }

        void client_DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            // Bytes are shown as megabytes of 1048576 bytes each, e.g. 5242880 received of
            // 10485760 reads "5.0 MB (10.0 MB)".
            pbDownload.Maximum = e.TotalBytesToReceive;
            pbDownload.Value = e.BytesReceived;
            pbDownload.ToolTip=string.Format(System.Globalization.CultureInfo.CurrentCulture,"{0:0.0} MB ({1:0.0} MB)", e.BytesReceived/1048576.0, e.TotalBytesToReceive / 1048576.0);
        }

        private string getFileNameFromUrl()
        {
            // Without a slash LastIndexOf gives -1, so the whole URL is returned.
            return Url.Substring(Url.LastIndexOf("/") + 1);
        }

        public void Cancel_Executed(object sender, RoutedEventArgs e)
        {
            // client is null when no download was started.
            if (client != null)
                client.CancelAsync();
            Close();
        }
    }
}
