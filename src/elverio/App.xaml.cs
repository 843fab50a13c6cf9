/*
 * Picks the first window at startup by asking the web service for its latest version and comparing
 * it with this assembly's version. If the call or the parsing fails, the catch goes straight to
 * the main window.
 */
using System;
using System.Reflection;
using System.Windows;
using elverio.ServiceApi;
using Newtonsoft.Json.Linq;

namespace elverio
{
    /// <summary>
    /// App.xaml 的交互逻辑
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// 启动时问服务有没有新版本 有就先打开更新程序 下次再说后进入首页
        /// 服务连不上或回答不对时直接进入首页
        /// </summary>
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            apiSoapClient client = new apiSoapClient();
            try
            {
                JObject 版本 = JObject.Parse(client.GetVersion());
                client.Close();
                if (new Version((string)版本["版本"]) > Assembly.GetExecutingAssembly().GetName().Version)
                {
                    // When 强制 is true the updater gets Hidden, otherwise Visible. It also receives
                    // the release notes and the download address.
                    更新程序 更新程序 = new 更新程序((string)版本["说明"], (bool)版本["强制"] ? Visibility.Hidden : Visibility.Visible, (string)版本["地址"]);
                    更新程序.NextShowEvent += () => new MainWindow().Show();
                    更新程序.Show();
                }
                else
                {
                    new MainWindow().Show();
                }
            }
            catch (Exception)
            {
                client.Abort();
                new MainWindow().Show();
            }
        }
    }
}
