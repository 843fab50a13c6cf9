/*
 * Update prompt that shows the release note and lets the user either continue with the current
 * program or download the updater. The download runs asynchronously through WebClient into the
 * application folder and reports progress to the bar and label. On success it starts the
 * downloaded executable and closes this window.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Net;
using System.Diagnostics;
using System.ComponentModel;

namespace elverio
{
    public partial class 更新程序 : Window
    {
        WebClient client;
        #region 委托定义
        public delegate void NextShowDelegate();//把委托指到进入程序，下载完成调用吧   
        public event NextShowDelegate NextShowEvent; //动态添加事件  
        #endregion
         
        /// <summary>
        /// isMustUpdate sets the continue button's visibility directly, so passing Hidden or
        /// Collapsed leaves only the update path.
        /// </summary>
        public 更新程序(string releaseNote, Visibility isMustUpdate, string Url)
        {
            InitializeComponent();
            lblState.Content = "请选择操作方式...";
            this.richTextBox1.AppendText(releaseNote);
            btnNextShow.Visibility = isMustUpdate;
            btnNextShow.Click += (sender, e) =>
            {
                // With no subscriber the click does nothing and the window stays visible.
                if (NextShowEvent != null)
                {
                    this.Hide();
                    NextShowEvent();

                }
            };
            btnUpdate.Click += (sender, e) =>
            {
                lblState.Content = "正在下载更新文件：";
                btnUpdate.IsEnabled = false;
                // A random number is appended as a query string, as in url?1234567, so each
                // request URL is distinct.
                Random o = new Random();
                DownLoadFile(Url+"?"+o.Next().ToString());
            };
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            
        }

        public void DownLoadFile(string Url)
        {
            client = new WebClient();
            // Only errors raised while starting the download are caught here; failures during the
            // transfer arrive in DownloadFileCompleted through e.Error.
            try
            {
                client.DownloadFileCompleted += new AsyncCompletedEventHandler(DownloadFileCompleted);
                client.DownloadProgressChanged += new DownloadProgressChangedEventHandler(DownloadProgressChanged);
                client.DownloadFileAsync(new Uri(Url), AppDomain.CurrentDomain.BaseDirectory + "UpdateFileClient.exe");
            }
            catch (WebException ex)
            {
                MessageBox.Show(ex.Message, "系统提示");
            }
        }
        private void DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            // Byte counts are shown in MB with two decimals; for example, 5,242,880 bytes received
            // gives 5.00.
            string mybyte = string.Format("{0} MB / {1} MB", (e.BytesReceived / 1024d / 1024d).ToString("0.00"), (e.TotalBytesToReceive / 1024d / 1024d).ToString("0.00"));
            progressBar1.Minimum = 0;
            progressBar1.Maximum = (int)e.TotalBytesToReceive;
            progressBar1.Value = (int)e.BytesReceived;
            lblState.Content = "正在下载更新：" + e.ProgressPercentage + "%" + mybyte;
        }
        private void DownloadFileCompleted(object sender, AsyncCompletedEventArgs e)
        {
            // Set before the error check, so this text also appears when the download failed.
            lblState.Content = "下载完成 准备启动更新";
            if (e.Error != null)
            {
                MessageBox.Show(e.Error.Message, "系统提示");
            }
            else
            {
                Process p = new Process();
                p.StartInfo.FileName = AppDomain.CurrentDomain.BaseDirectory + "UpdateFileClient.exe";
                p.Start();
                this.Close();
            }
        }

    }
}
