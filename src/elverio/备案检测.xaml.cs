/*
 * Imports a list of domains from a text file into a DataTable shown in a list view, then a
 * background thread sends each domain to a SOAP ICP lookup, fills in the filing columns and sorts
 * the domain into a personal, enterprise or unfiled list. Two flags link the worker to the UI:
 * 运行状态 is the stop request that the loop checks after every row, and 运行锁 stays set until the
 * thread actually exits, which blocks navigation, re-import and a new start in the meantime. The
 * worker's table and list changes run on the UI thread through Dispatcher.Invoke, and Bind then
 * redraws the filed and unfiled counts. A per-day counter in an INI file caps each run, and the
 * member-only export buttons append the personal or enterprise list to a text file the user picks.
 */
using System;
using System.Collections;
using System.Data;
using System.IO;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using IPVOD.Hotel.Remoting;
using Microsoft.Win32;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using elverio.ServiceApi;

namespace elverio
{
    public partial class 备案检测 : Window
    {
        /// <summary>
        /// SOAP proxy for the lookup service, created in Window_Loaded; the worker thread started
        /// by 开始检测_Click uses it, so the window must have loaded first.
        /// </summary>
        apiSoapClient client;
        /// <summary>
        /// Holds the unregistered-user notice in RichTextBox; it is reused so Bind can clear and
        /// refill it rather than add another copy.
        /// </summary>
        Paragraph paragraph = new Paragraph();
        /// <summary>
        /// Holds the filed and unfiled count line in RichTextBox1, and every Bind call rebuilds it.
        /// </summary>
        Paragraph paragraph1 = new Paragraph();
        /// <summary>
        /// Backing table for listView1 through its DefaultView. Each import rebuilds its columns,
        /// so the column indexes 2 to 5 the worker writes to depend on the six-column layout from
        /// 批量导入域名_Click.
        /// </summary>
        DataTable DataTable = new DataTable("ds");
        /// <summary>
        /// Domains whose lookup status was not "1"; their count is the red number in Bind.
        /// </summary>
        ArrayList _未备案列表 = new ArrayList();
        /// <summary>
        /// Filed domains with any type code other than "1"; 导出企业备案_Click exports them.
        /// </summary>
        ArrayList _企业备案列表 = new ArrayList();
        /// <summary>
        /// Filed domains with type code "1"; 导出个人备案_Click exports them.
        /// </summary>
        ArrayList _个人备案列表 = new ArrayList();
        /// <summary>
        /// Stop request: set on start, cleared by the stop click, and polled by the worker after
        /// each row.
        /// </summary>
        bool 运行状态 = false;
        /// <summary>
        /// Set when a run starts and cleared only by the worker when it exits, so it stays true
        /// while a stopped run finishes its current lookup.
        /// </summary>
        bool 运行锁 = false;
        /// <summary>
        /// Daily usage store: Config.ini in the user's Favorites folder, keyed in section "Icp" by
        /// the short date string.
        /// </summary>
        IniFile Ini = new IniFile(Environment.GetFolderPath(Environment.SpecialFolder.Favorites) + "/Config.ini");
        public 备案检测()
        {
            InitializeComponent();
        }
      
        /// <summary>
        /// Lets the window be dragged by a left-button press anywhere on it.
        /// </summary>
        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.DragMove();
        }

        /// <summary>
        /// Environment.Exit ends the whole process, including a running worker and any hidden
        /// windows, not only this window.
        /// </summary>
        private void 关闭(object sender, RoutedEventArgs e)
        {
            System.Environment.Exit(0);
        }

        private void 最小化(object sender, RoutedEventArgs e)
        {
            this.WindowState = WindowState.Minimized;
        }

        /// <summary>
        /// Top navigation picks its target from the clicked button's Content text. Each case
        /// creates a fresh window, including a new instance of this type for "备案检测", and only hides
        /// this one, so its state stays in memory.
        /// </summary>
        private void _头部事件(object sender, RoutedEventArgs e)
        {
            // Leaving during a run is refused because the worker keeps writing to this window's
            // table.
            if (运行锁)
            {
                MessageBox.Show("请先停止业务");
                return;
            }
            Button _this = (sender as Button);
            Console.WriteLine(_this.Content);
            // Captions that match no case do nothing.
            switch (_this.Content as string)
            {
                case "首页":
                    MainWindow 首页 = new MainWindow();
                    首页.Show();
                    this.Hide();
                    break;
                case "备案检测":
                    备案检测 备案检测 = new 备案检测();
                    备案检测.Show();
                    this.Hide();
                    break;
                case "微信检测":
                    微信检测 微信检测 = new 微信检测();
                    微信检测.Show();
                    this.Hide();
                    break;
                case "QQ检测":
                    QQ检测 QQ检测 = new QQ检测();
                    QQ检测.Show();
                    this.Hide();
                    break;
                case "域名监控":
                    域名监控 域名监控 = new 域名监控();
                    域名监控.Show();
                    this.Hide();
                    break;
                case "认证域名检测":
                    认证检测 认证检测 = new 认证检测();
                    认证检测.Show();
                    this.Hide();
                    break;
            }
            
        }

        /// <summary>
        /// Index of the row the worker is on. As a field rather than a loop local it keeps its
        /// value, so a later start carries on from it instead of row 0, and it is also the usage
        /// figure written to the INI file.
        /// </summary>
        int i = 0;
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            client = new apiSoapClient();
            // Logged-in users see their name, expiry date and the logout button in place of
            // register and login.
            if (Global.IsLogin)
            {
                用户名.Visibility = Visibility.Visible;
                到期时间.Visibility = Visibility.Visible;
                注册.Visibility = Visibility.Hidden;
                登陆.Visibility = Visibility.Hidden;
                退出.Visibility = Visibility.Visible;
                用户名.Content = "用户名:" + Global.用户名;
                到期时间.Content = "到期时间:" + Global.到期时间;
            }
            Bind();
        }
        /// <summary>
        /// Redraws both status texts from the three lists; it runs after each worker row and from
        /// the login window's update event. Example: 3 enterprise and 2 personal entries with 4
        /// unfiled show "已备案（5)      未备案（4)", with the 4 in red.
        /// </summary>
        public void Bind()
        {
            if (!Global.IsLogin)
            {
                paragraph.Inlines.Clear();
                Run run = new Run("您是未注册用户 每天只能查询100条");
                run.Foreground = Brushes.White;
                paragraph.Inlines.Add(run);
                // The Contains check stops the reused paragraph from being added twice on repeated
                // calls.
                if (!RichTextBox.Document.Blocks.Contains(paragraph))
                    RichTextBox.Document.Blocks.Add(paragraph);
            }
            paragraph1.Inlines.Clear();
            Run run1 = new Run("已备案（");
            run1.Foreground = Brushes.Blue;
            paragraph1.Inlines.Add(run1);
            Run run2 = new Run((_企业备案列表.Count + _个人备案列表.Count).ToString());
            run2.Foreground = Brushes.Blue;
            paragraph1.Inlines.Add(run2);
            Run run3 = new Run(")");
            run3.Foreground = Brushes.Blue;
            paragraph1.Inlines.Add(run3);
            Run run4 = new Run("      未备案（");
            run4.Foreground = Brushes.Blue;
            paragraph1.Inlines.Add(run4);
            Run run5 = new Run(_未备案列表.Count.ToString());
            run5.Foreground = Brushes.Red;
            paragraph1.Inlines.Add(run5);
            Run run6 = new Run(")");
            run6.Foreground = Brushes.Blue;
            paragraph1.Inlines.Add(run6);
            if (!RichTextBox1.Document.Blocks.Contains(paragraph1))
                RichTextBox1.Document.Blocks.Add(paragraph1);
        }
        /// <summary>
        /// Clears previous results and the table, rebuilds six columns, and loads one row per line
        /// of the chosen text file.
        /// </summary>
        private void 批量导入域名_Click(object sender, RoutedEventArgs e)
        {
            // Blocked during a run because the worker indexes DataTable.Rows by position.
            if (运行锁)
            {
                MessageBox.Show("请先停止业务");
                return;
            }
            _未备案列表.Clear();
            _企业备案列表.Clear();
            _个人备案列表.Clear();
            DataTable.Columns.Clear();
            DataTable.Rows.Clear();
            DataTable.Clear();
            DataColumn col = new DataColumn("备注");
            DataColumn col1 = new DataColumn("域名列表");            
            DataColumn col2 = new DataColumn("主办单位名称");
            DataColumn col3 = new DataColumn("主办单位性质");
            DataColumn col4 = new DataColumn("是否黑名单");
            DataColumn col5 = new DataColumn("网站备案");
            DataTable.Columns.Add(col);
            DataTable.Columns.Add(col1);
            DataTable.Columns.Add(col2);
            DataTable.Columns.Add(col3);
            DataTable.Columns.Add(col4);
            DataTable.Columns.Add(col5);
            OpenFileDialog openFileDialog = new OpenFileDialog();
            openFileDialog.DefaultExt = ".txt";
            openFileDialog.Filter = "txt file|*.txt";
            if (openFileDialog.ShowDialog() == true)
            {
                string fileName = openFileDialog.FileName.ToString();
                StreamReader sr = new StreamReader(fileName);
                string text = "";
                while (text != null)
                {
                    text = sr.ReadLine();
                    if (text != null)
                    {
                        // A line "shop----example.com" becomes remark "shop" and domain
                        // "example.com", and any text after a second "----" is dropped. A line
                        // without the separator keeps its whole text as the domain, with remark
                        // "未备注".
                        if (text.Contains("----"))
                        {
                            var 内容 = text.Split(new string[] { "----" }, StringSplitOptions.None);
                            DataRow row = DataTable.NewRow();
                            row[0] = 内容[0].ToString();
                            row[1] = 内容[1].ToString();
                            row[2] = "";
                            row[3] = "";
                            row[4] = "";
                            row[5] = "";
                            DataTable.Rows.Add(row);
                        }
                        else
                        {
                            DataRow row = DataTable.NewRow();
                            row[0] = "未备注";
                            row[1] = text;
                            row[2] = "";
                            row[3] = "";
                            row[4] = "";
                            row[5] = "";
                            DataTable.Rows.Add(row);
                        }

                        // Caps the import at Global.数量 rows; the check runs after each add, so
                        // exactly that many rows are kept when the file is longer. A value below 1
                        // is never matched, so the whole file is read.
                        if (DataTable.Rows.Count == Global.数量)
                        {
                            break;
                        }
                    };
                };
                sr.Close();


            }
            // DefaultView is bound even when the dialog is cancelled, so the list then shows the
            // emptied table.
            listView1.ItemsSource = DataTable.DefaultView;
        }

        /// <summary>
        /// One button both starts and stops, depending on its caption. Stopping only clears 运行状态
        /// and returns, so the worker ends after its current row.
        /// </summary>
        private void 开始检测_Click(object sender, RoutedEventArgs e)
        {
            if (DataTable.Rows.Count == 0)
            {
                MessageBox.Show("骚年！先导入数据吧");
            }
            else
            {
                if (开始检测.Content.ToString() == "开始检测")
                {
                    // A previous run still finishing its lookup holds the lock, so a second worker
                    // cannot start on the same table.
                    if (运行锁)
                    {
                        MessageBox.Show("请稍后 上一个任务还正在停止");
                        return;
                    }
                    else
                    {
                        运行锁 = true;
                    }
                    运行状态 = true;
                    开始检测.Content = "停止检测";
                }
                else
                {
                    运行状态 = false;
                    开始检测.Content = "开始检测";
                    return;
                }
                // Worker: checks the daily quota, then walks the rows from i, querying each domain
                // and updating the window through the Dispatcher.
                Thread thread = new Thread(() =>
                 {
                     // Stores the current row index as today's usage, then reads it back. Example:
                     // if i is 120 and Global.次数 is 100, then 120 > 100 and the run stops before
                     // any lookup.
                     Ini.IniWriteValue("Icp", DateTime.Now.ToString("d"), i.ToString());
                     var xy = int.Parse(Ini.IniReadValue("Icp", DateTime.Now.ToString("d")));
                     if (xy > Global.次数)
                     {
                         运行锁 = false;
                         // 在UI线程中更新结果
                         Dispatcher.Invoke(new Action(() => 开始检测.Content = "开始检测"));
                         MessageBox.Show("您今天次数已经用完，待明天程序重新重置，或者升级成为会员");
                         return;
                     }
                     for (; i < DataTable.Rows.Count; i++)
                     {
                         var shuj = DataTable.Rows[i]["域名列表"].ToString();
                         Console.WriteLine(shuj);
                         // Blocking SOAP call with the user's key; the reply is JSON text or one
                         // of the two strings checked next.
                         var json1 = client.ICP(Global.Key, shuj);
                         // The literal string "null" is taken as a server error; the run ends and
                         // the lock is released so a new start is possible.
                         if (json1 == "null")
                         {
                             运行锁 = false;
                             // 在UI线程中更新结果
                             Dispatcher.Invoke(new Action(() => 开始检测.Content = "开始检测"));
                             MessageBox.Show("服务器出错");
                             return;
                         }
                         if (json1 == "操作超时")
                         {
                             MessageBox.Show("操作超时");
                             运行锁 = false;
                             // 在UI线程中更新结果
                             Dispatcher.Invoke(new Action(() => 开始检测.Content = "开始检测"));
                             return;
                         }
                         // Reply fields read below: code.status and, when status is "1", code.info
                         // with lx, icpmc and icp.
                         JObject json = JsonConvert.DeserializeObject(json1) as JObject;
                         var status = json["code"]["status"].ToString();
                         // 列表视图绑定着表格 导出读着列表 都在UI线程中改
                         Dispatcher.Invoke(new Action(() =>
                         {
                             // Status "1" means a filing record came back; any other value marks
                             // the row 未备案.
                             if (status == "1")
                             {
                                 var lx = json["code"]["info"]["lx"].ToString();
                                 // Type code "1" goes to the personal list; every other code,
                                 // including unknown ones, goes to the enterprise list.
                                 if (lx == "1")
                                 {
                                     _个人备案列表.Add(shuj);
                                 }
                                 else
                                 {
                                     _企业备案列表.Add(shuj);
                                 }
                            
                                 DataTable.Rows[i][2] = json["code"]["info"]["icpmc"].ToString();
                                 // Maps type digits to labels by string replacement; for example,
                                 // lx "2" becomes "企业" and "5" becomes "社会团体".
                                 DataTable.Rows[i][3] = json["code"]["info"]["lx"].ToString().Replace("1", "个人").Replace("2", "企业").Replace("3", "事业单位").Replace("4", "政府机关").Replace("5", "社会团体").Replace("6", "其他");
                                 DataTable.Rows[i][4] = "";
                                 DataTable.Rows[i][5] = json["code"]["info"]["icp"].ToString();
                             }
                             else
                             {
                                 DataTable.Rows[i][5] = "未备案";
                                 _未备案列表.Add(shuj);
                             }
                         }));
                        
                         // 在UI线程中更新结果
                         Action action = Bind;
                         // Counts refresh after every row, so progress shows during the run.
                         Dispatcher.Invoke(action);
                         // A stop request takes effect only here, after the current row's result
                         // has been stored. The caption is not reset because the stop click
                         // already did that.
                         if (运行状态 == false)
                         {
                             运行锁 = false;
                             return;
                         }

                     }
                     // Normal completion clears both flags, so navigation, import and a new start
                     // become possible again.
                     运行状态 = false;
                     运行锁 = false;
                     // 在UI线程中更新结果
                     Dispatcher.Invoke(new Action(() => 开始检测.Content = "开始检测"));
                 });
                // A background thread does not keep the process alive once the foreground threads
                // end.
                thread.IsBackground = true;
                thread.Start();
            }

        }

        /// <summary>
        /// Member-only: appends each enterprise-filed domain to the chosen file, one per line.
        /// </summary>
        private void 导出企业备案_Click(object sender, RoutedEventArgs e)
        {
            if (Global.导出)
            {
                SaveFileDialog saveFileDialog = new SaveFileDialog();
                saveFileDialog.Filter = "txt files   (*.txt)|*.txt";
                saveFileDialog.FilterIndex = 2;
                saveFileDialog.RestoreDirectory = true;
                if (saveFileDialog.ShowDialog() == true)
                {
                    string 路径 = saveFileDialog.FileName;
                    Console.Write(路径);
                    // Write reopens the file for each entry in append mode, so an existing file
                    // keeps its old content and the new lines go at the end.
                    foreach (var a in _企业备案列表)
                    {
                        Write(a.ToString(), 路径);
                    }
                }
            }
            else
            {
                MessageBox.Show("此功能是会员专属，如需请升级会员");
            }
        }

        private void 导出个人备案_Click(object sender, RoutedEventArgs e)
        {
            if (Global.导出)
            {
                SaveFileDialog saveFileDialog = new SaveFileDialog();
                saveFileDialog.Filter = "txt files   (*.txt)|*.txt";
                saveFileDialog.FilterIndex = 2;
                saveFileDialog.RestoreDirectory = true;
                if (saveFileDialog.ShowDialog() == true)
                {
                    string 路径 = saveFileDialog.FileName;
                    Console.Write(路径);
                    foreach (var a in _个人备案列表)
                    {
                        Write(a.ToString(), 路径);
                    }
                }
            }
            else
            {
                MessageBox.Show("此功能是会员专属，如需请升级会员");
            }
        }

        /// <summary>
        /// Always shows the member-only message; no export happens here.
        /// </summary>
        private void 导出从未备案_Click(object sender, RoutedEventArgs e)
        {
            MessageBox.Show("此功能是会员专属，如需请升级会员");
        }
        /// <summary>
        /// Appends Body plus CRLF to strPath using Encoding.Default. A write error is swallowed,
        /// and the finally block always closes the writer.
        /// </summary>
        public static void Write(string Body, string strPath)
        {
            StreamWriter streamWriter = new StreamWriter(strPath, true, System.Text.Encoding.Default);
            try
            {

                streamWriter.Write(Body + "\r\n");
            }
            catch
            {
            }
            finally
            {
                streamWriter.Close();
            }
        }

        /// <summary>
        /// Left navigation switches on the button's Name, not its caption. The "批量导入域名" case loads
        /// a three-column table with "是否被拦截" instead of the filing columns, applies no Global.数量
        /// cap and leaves the three lists as they are.
        /// </summary>
        private void 左侧导航事件(object sender, RoutedEventArgs e)
        {
            Button _this = (sender as Button);
            switch (_this.Name)
            {
                case "批量导入域名":
                    DataTable.Columns.Clear();
                    DataTable.Rows.Clear();
                    DataTable.Clear();
                    DataColumn col = new DataColumn("备注");
                    DataColumn col1 = new DataColumn("域名列表");
                    DataColumn col2 = new DataColumn("是否被拦截");
                    DataTable.Columns.Add(col);
                    DataTable.Columns.Add(col1);
                    DataTable.Columns.Add(col2);
                    OpenFileDialog openFileDialog = new OpenFileDialog();
                    openFileDialog.DefaultExt = ".txt";
                    openFileDialog.Filter = "txt file|*.txt";
                    if (openFileDialog.ShowDialog() == true)
                    {
                        string fileName = openFileDialog.FileName.ToString();
                        StreamReader sr = new StreamReader(fileName);
                        string text = "";
                        while (text != null)
                        {
                            text = sr.ReadLine();
                            if (text != null)
                            {
                                if (text.Contains("----"))
                                {
                                    var 内容 = text.Split(new string[] { "----" }, StringSplitOptions.None);
                                    DataRow row = DataTable.NewRow();
                                    row[0] = 内容[0].ToString();
                                    row[1] = 内容[1].ToString();
                                    row[2] = "";
                                    DataTable.Rows.Add(row);
                                }
                                else
                                {
                                    DataRow row = DataTable.NewRow();
                                    row[0] = "未备注";
                                    row[1] = text;
                                    row[2] = "";
                                    DataTable.Rows.Add(row);
                                }
                            };
                        };
                        sr.Close();


                    }
                    listView1.ItemsSource = DataTable.DefaultView;
                    break;
                // These names have no action in this handler.
                case "导入格式下载":
                    break;
                case "导出企业备案":
                    break;
                case "导出个人备案":
                    break;
                case "导出从未备案":
                    break;
                // The remaining names open a URL held in Global through the shell's default
                // handler.
                case "会员介绍":
                    System.Diagnostics.Process.Start(Global.会员介绍);
                    break;
                case "服务项目":
                    System.Diagnostics.Process.Start(Global.服务项目);
                    break;
                case "软件市场":
                    System.Diagnostics.Process.Start(Global.软件市场);
                    break;
                case "联系我们":
                    System.Diagnostics.Process.Start(Global.联系我们);
                    break;
                case "帮助资讯":
                    System.Diagnostics.Process.Start(Global.帮助资讯);
                    break;
                case "备案域名":
                    System.Diagnostics.Process.Start(Global.备案域名);
                    break;
                case "域名认证":
                    System.Diagnostics.Process.Start(Global.域名认证);
                    break;
                case "api接口":
                    System.Diagnostics.Process.Start(Global.api接口);
                    break;
                case "订制服务":
                    System.Diagnostics.Process.Start(Global.订制服务);
                    break;
            }
        }

        /// <summary>
        /// Opens the login window and hides this one. Bind is registered on the login window's
        /// ShowUpdate event, so the notice and counts are redrawn when that event fires.
        /// </summary>
        private void 登陆_Click(object sender, RoutedEventArgs e)
        {

            登陆窗口 登陆窗口 = new 登陆窗口();
            登陆窗口.ShowUpdate += new 登陆窗口.DisplayUpdate(Bind);
            登陆窗口.Show();
            this.Hide();
        }

        /// <summary>
        /// Opens the registration page in the default browser.
        /// </summary>
        private void 注册_Click(object sender, RoutedEventArgs e)
        {
            System.Diagnostics.Process.Start(@"https://www.domaincheck.example/liebiao/zc.php");
        }

        /// <summary>
        /// Logout exits the whole process, the same as 关闭.
        /// </summary>
        private void 退出_Click(object sender, RoutedEventArgs e)
        {
            System.Environment.Exit(0);
        }
    }
}
