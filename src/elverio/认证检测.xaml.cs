/*
 * Loads a list of domains into a seven-column DataTable bound to listView1, either from a text
 * file or by scraping two expiring-domain listings, and then checks each row on a background
 * thread. For every domain the worker asks a TCP server for a green-label code, searches a results
 * page for a verification marker, and asks the SOAP service for the filing type. Each answer is
 * written into the row through the Dispatcher. 运行状态 asks the worker to stop, while 运行锁 stays set
 * until the worker exits and blocks navigation, import and a restart in the meantime. The field i
 * holds the next row to check and is shared across runs.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using SufeiUtil;

using elverio.ServiceApi;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;



namespace elverio
{
    /// <summary>
    /// 认证检测.xaml 的交互逻辑
    /// </summary>
    public partial class 认证检测 : Window
    {
        /// <summary>
        /// Cleared by the second click on 开始检测; the worker checks it before each row and exits when
        /// it is false.
        /// </summary>
        bool 运行状态 = false;
        /// <summary>
        /// Set when a run starts and cleared only when the worker returns or the connection fails,
        /// so it outlasts 运行状态 while a stop is pending.
        /// </summary>
        bool 运行锁 = false;
        /// <summary>
        /// Import and collection rebuild the columns. The worker addresses them by index: 0 remark,
        /// 1 domain, 2 green label, 3 search verification, 4 filing type, 5 deletion date, 6
        /// platform.
        /// </summary>
        private DataTable DataTable = new DataTable("ds"); 
        /// <summary>
        /// One SOAP client shared by every ICP query the worker makes.
        /// </summary>
        apiSoapClient client = new apiSoapClient();


        /// <summary>
        /// Daily usage counter kept in Config.ini in the current user's Favorites folder.
        /// </summary>
        IPVOD.Hotel.Remoting.IniFile Ini = new IPVOD.Hotel.Remoting.IniFile(Environment.GetFolderPath(Environment.SpecialFolder.Favorites) + @"/Config.ini");
   
        /// <summary>
        /// Index of the next row to check. It is not reset by import or by a new start, so a
        /// restart continues from the row where the previous run stopped.
        /// </summary>
        int i = 0;
        public 认证检测()
        {
            InitializeComponent();
        }
        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }
        /// <summary>
        /// Environment.Exit ends the whole process, including any windows this one opened and other
        /// windows hidden by navigation.
        /// </summary>
        private void 关闭(object sender, RoutedEventArgs e)
        {
 
            Environment.Exit(0);
        }
        private void 最小化(object sender, RoutedEventArgs e)
        {
            WindowState = System.Windows.WindowState.Minimized;
        }

        /// <summary>
        /// Adds the intro text. For a logged-in user it also shows the name, expiry and logout
        /// controls and hides register and login.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {

            Paragraph paragraph1 = new Paragraph(new Run("本功能是检测到期的域名是否是绿标大V和百度认证的域名，检测有可以选择去注册") { Foreground = Brushes.White });


            RichTextBox.Document.Blocks.Add(paragraph1);


            if (Global.IsLogin)
            {
                用户名.Visibility = System.Windows.Visibility.Visible;
                到期时间.Visibility = System.Windows.Visibility.Visible;
                退出.Visibility = System.Windows.Visibility.Visible;
                注册.Visibility = System.Windows.Visibility.Hidden;
                登陆.Visibility = System.Windows.Visibility.Hidden;

                用户名.Content = "用户名:" + Global.用户名;
                到期时间.Content = "到期时间:" + Global.到期时间;

            }
            Bind();
        }

        /// <summary>
        /// Header buttons are dispatched by their Content text. Each case opens the target window
        /// and hides this one, so this window stays alive. The 认证域名检测 case opens a fresh instance
        /// of this same class.
        /// </summary>
        private void _头部事件(object sender, RoutedEventArgs e)
        {
            // Leaving during a run is refused because the worker keeps writing into this window's
            // table.
            if (运行锁)
            {
                MessageBox.Show("请先停止业务");
                return;
            }
            var btn = sender as Button;
            Console.WriteLine(btn.Content);
            switch (btn.Content)
            {
                case "首页":
                    var window = new MainWindow();
                    window.Show();

                    Hide();
                    break;
                case "备案检测":
                    var 备案检测 = new 备案检测();
                    备案检测.Show();

                    Hide();
                    break;
                case "微信检测":
                    var 微信检测 = new 微信检测();
                    微信检测.Show();

                    Hide();
                    break;
                case "QQ检测":
                    var QQ检测 = new QQ检测();
                    QQ检测.Show();

                    Hide();
                    break;
                case "域名监控":
                    var 域名监控 = new 域名监控();
                    域名监控.Show();

                    Hide();
                    break;
                case "认证域名检测":
                    var 认证域名检测 = new 认证检测();
                    认证域名检测.Show();

                    Hide();
                    break;

            }

        }



        /// <summary>
        /// Left-side buttons are dispatched by control Name, whereas the header uses Content.
        /// </summary>
        private void 左侧导航事件(object sender, RoutedEventArgs e)
        {
            
            var btn = sender as Button;
            switch (btn.Name)
            {
                case "批量导入域名":
                    if (运行锁)
                    {
                        MessageBox.Show("请先停止业务");
                        return;
                    }
                    if (!Global.IsLogin)
                    {
                        MessageBox.Show("本功能使用请先登陆", "提示");
                        return;
                    }


                    // Recreating the columns in this fixed order keeps the numeric indexes used by
                    // 开始检测_Click in line with their names. The import also discards any previous
                    // rows.
                    DataTable.Columns.Clear();
                    DataTable.Rows.Clear();
                    DataTable.Clear();
                    DataColumn 备注 = new DataColumn("备注");
                    DataColumn 域名列表 = new DataColumn("域名列表");
                    DataColumn 腾讯绿标域名 = new DataColumn("腾讯绿标域名");
                    DataColumn 百度认证域名 = new DataColumn("百度认证域名");
                    DataColumn 备案性质 = new DataColumn("备案性质");
                    DataColumn 删除日期 = new DataColumn("删除日期");
                    DataColumn 所在平台 = new DataColumn("所在平台");
                    DataTable.Columns.Add(备注);
                    DataTable.Columns.Add(域名列表);
                    DataTable.Columns.Add(腾讯绿标域名);
                    DataTable.Columns.Add(百度认证域名);
                    DataTable.Columns.Add(备案性质);
                    DataTable.Columns.Add(删除日期);
                    DataTable.Columns.Add(所在平台);


                    Microsoft.Win32.OpenFileDialog openFileDialog = new Microsoft.Win32.OpenFileDialog();
                    openFileDialog.DefaultExt = ".txt";
                    openFileDialog.Filter = "txt file|*.txt";

                    if (openFileDialog.ShowDialog() == true)
                    {
                        string path = openFileDialog.FileName.ToString();

                        StreamReader br = new StreamReader(path);
                        String line = "";
                        while ((line = br.ReadLine()) != null)
                        {

                            // A line such as "note----example.com" gives remark "note" and domain
                            // "example.com". Any text after a second separator is dropped.
                            if (line.Contains("----"))
                            {
                                string[] a = line.Split(new string[] { "----" }, StringSplitOptions.None);
                                var row = DataTable.NewRow();
                                row[0] = a[0].ToString();
                                row[1] = a[1].ToString();
                                row[2] = "";
                                DataTable.Rows.Add(row);
                            }
                            else
                            {
                                // A line without the separator becomes the domain as a whole, with
                                // remark 未备注.
                                var row = DataTable.NewRow();
                                row[0] = "未备注";
                                row[1] = line;
                                row[2] = "";
                                DataTable.Rows.Add(row);
                            }
                            // Checked after each add, so with 数量 equal to 500 only the first 500
                            // lines are kept.
                            if (DataTable.Rows.Count == Global.数量)
                            {
                                break;
                            }
                        }
                        br.Close();




                    }
                    // Runs even when the dialog is cancelled, so the list then shows the emptied
                    // table with its new columns.
                    listView1.ItemsSource = DataTable.DefaultView;
                    break;
                case "导出腾讯认证":
                    // Both export buttons only show the membership message.
                    MessageBox.Show("此功能是会员专属，如需请升级会员");
                  
                    break;
                case "导出百度认证":
                    MessageBox.Show("此功能是会员专属，如需请升级会员");


                    break;
                case "会员介绍":
                    // This case and the ones below it open a link stored in Global through the
                    // shell.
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
        /// Works as a toggle. The first click starts a run; the second only clears 运行状态 and
        /// returns, and the worker notices at its next row.
        /// </summary>
        private void 开始检测_Click(object sender, RoutedEventArgs e)
        {
            if (!Global.IsLogin)
            {
                MessageBox.Show("本功能使用请先登陆", "提示");
                return;
            }

            // A run needs a login and at least one imported or collected row.
            if (DataTable.Rows.Count == 0)
            {
                MessageBox.Show("骚年！先导入数据吧");
                return;
            }


            if (开始检测.Content.ToString() == "开始检测")
            {
                // A start is refused while a previous worker still holds 运行锁.
                if (运行锁)
                {
                    MessageBox.Show("请稍后 上一个任务还正在停止");
                    return;
                }
                运行锁 = true;
                运行状态 = true;
                开始检测.Content = "停止检测";
            }
            else
            {
                运行状态 = false;
                开始检测.Content = "开始检测";
                return;
            }

            // Connects to port 88 on Global.服务器 on the UI thread before the worker starts, so a
            // failure resets the button and the lock at once. The one socket serves every row of
            // the run.
            IPEndPoint ip = new IPEndPoint(IPAddress.Parse(Global.服务器), 88);
            Socket sockClient = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);

            try
            {
                sockClient.Connect(ip);
            }
            catch (SocketException ex)
            {
                MessageBox.Show("无法与服务器建立连接" + ex, "域名拦截检测 系统提示");
                运行锁 = false;
                开始检测.Content = "开始检测";
                return;
            }


            var thread = new Thread(() =>
            {

                // Stores the current i under today's short-date key in section Rz, reads it back,
                // and ends the run when the value exceeds Global.次数.
                Ini.IniWriteValue("Rz", DateTime.Now.ToString("d"), i.ToString());


                int num = int.Parse(Ini.IniReadValue("Rz", DateTime.Now.ToString("d")));

                if (num > Global.次数)
                {
                    运行锁 = false;
                    MessageBox.Show("您今天次数已经用完，待明天程序重新重置，或者升级成为会员");
                    return;
                }

                // Starts from the shared i, not from zero.
                for (; i < DataTable.Rows.Count; i++)
                {


                    if (!运行状态)
                    {
                        运行锁 = false;
                        return;

                    }

                    string 所要请求的网址 = DataTable.Rows[i]["域名列表"].ToString();
                    // Dispatcher.Invoke waits for the UI thread, so the lambda reads the same i as
                    // this iteration. Edits to the bound table are made on the UI thread.
                    this.Dispatcher.Invoke(new Action(() => DataTable.Rows[i][2] = "开始检测"));
                    // The request frame is a zero byte followed by the UTF-8 domain, so "a.cn" is
                    // sent as 5 bytes.
                    byte[] buffer = Encoding.UTF8.GetBytes(所要请求的网址);
                    byte[] SendData = new byte[buffer.Length + 1];
                    SendData[0] = 0;
                    System.Buffer.BlockCopy(buffer, 0, SendData, 1, buffer.Length);
                    sockClient.Send(SendData);

                    // Each reply is read with a single Receive call into a 2 MB buffer.
                    byte[] result = new byte[1024 * 1024 * 2];
                    int receiveNumber = -1;
                    try
                    {
                        receiveNumber = sockClient.Receive(result);
                        // Zero bytes means the server closed the connection. Raising
                        // SocketException sends it to the same handler, which ends the run and
                        // resets the button.
                        if (receiveNumber == 0) throw new SocketException((int)SocketError.Disconnecting); //服务器关闭了连接
                    }
                    catch (SocketException ex)
                    {
                        Console.WriteLine("异常；" + ex.Message);
                        运行锁 = false;
                        this.Dispatcher.Invoke(new Action(() => 开始检测.Content = "开始检测"));
                        return;
                    }
                    Console.WriteLine((int)result[0]);
                    // A first byte of 0 marks a text reply whose remainder parses as an integer.
                    // Code 3 writes 大V and any other number writes 无. For any other first byte,
                    // column 2 keeps "开始检测".
                    if (result[0] == 0)
                    {


                        string str = System.Text.Encoding.UTF8.GetString(result, 1, receiveNumber - 1);
                        Console.WriteLine(str);
                        switch (Convert.ToInt32(str))
                        {
                            case 3:
                                this.Dispatcher.Invoke(new Action(() => DataTable.Rows[i][2] = "大V"));
                                break;
                            default:
                                this.Dispatcher.Invoke(new Action(() => DataTable.Rows[i][2] = "无"));

                                break;

                        }

                    }

                    // The search query is the domain with %40v appended. A page containing 主体识别码
                    // marks the row V认证; anything else writes 无.
                    this.Dispatcher.Invoke(new Action(() => DataTable.Rows[i][3] = "开始检测"));
                    HttpHelper http = new HttpHelper();
                    HttpItem item = new HttpItem()
                    {
                        URL = "https://www.baidu.com/s?&wd=" + 所要请求的网址 + "%40v",
                        Encoding = Encoding.GetEncoding("utf-8"),
                        Method = "get",
                        IsToLower = false,
                        Cookie = "",
                        Referer = "",
                        Postdata = "",
                        Timeout = 100000,
                        ReadWriteTimeout = 100000,
                        UserAgent = "Mozilla/5.0 (compatible; MSIE 9.0; Windows NT 6.1; Trident/5.0)",
                        ContentType = "text/html",
                        Allowautoredirect = false,
                        ResultType = ResultType.String
                    };


                    HttpResult result1 = http.GetHtml(item);

                    string html = result1.Html;

                    if (html.Contains("主体识别码"))
                    {
                        this.Dispatcher.Invoke(new Action(() => DataTable.Rows[i][3] = "V认证"));
                    }
                    else
                    {
                        this.Dispatcher.Invoke(new Action(() => DataTable.Rows[i][3] = "无"));
                    }

             
                    // The literal replies "null" and "操作超时" end the whole run and reset the
                    // button. Any other reply is parsed as JSON.
                    string json = client.ICP(Global.Key, 所要请求的网址);
                    if (json == "null")
                    {
                        运行锁 = false;
                        this.Dispatcher.Invoke(new Action(delegate
                        {

                            开始检测.Content = "开始检测";

                        }));
                        MessageBox.Show("服务器出错");
                        return;
                    }
                    if (json == "操作超时")
                    {
                        MessageBox.Show("操作超时");
                        运行锁 = false;
                        this.Dispatcher.Invoke(new Action(delegate
                        {

                            开始检测.Content = "开始检测";

                        }));
                        return;
                    }

                    JObject jo = JsonConvert.DeserializeObject(json) as JObject;

                    string status = jo["code"]["status"].ToString();
                    // Status "1" means a filing record exists, and its lx digit is mapped by the
                    // chained Replace calls: "2" becomes 企业, "4" becomes "4政府机关". Any other status
                    // writes 未备案.
                    if (status == "1")
                    {
                        string lx = jo["code"]["info"]["lx"].ToString();
                        this.Dispatcher.Invoke(new Action(() => DataTable.Rows[i][4] = lx.Replace("1", "个人").Replace("2", "企业").Replace("3", "3事业单位").Replace("4", "4政府机关").Replace("5", "5社会团体").Replace("6", "其他")));
                    }
                    else
                    {
                        this.Dispatcher.Invoke(new Action(() => DataTable.Rows[i][4] = "未备案"));
                    }
                }
                // Reaching the last row releases the lock so navigation and a new start are
                // allowed again.
                运行锁 = false;
            });

            // Marked as a background thread so it does not keep the process alive.
            thread.IsBackground = true;
            thread.Start();
        }

        /// <summary>
        /// Rebuilds the table in the same column order as the import, then fills it from two
        /// listings on a worker thread.
        /// </summary>
        private void 采集域名_Click(object sender, RoutedEventArgs e)
        {
            if (!Global.IsLogin)
            {
                MessageBox.Show("本功能使用请先登陆", "提示");
                return;
            }


            DataTable.Columns.Clear();
            DataTable.Rows.Clear();
            DataTable.Clear();
            DataColumn 备注 = new DataColumn("备注");
            DataColumn 域名列表 = new DataColumn("域名列表");
            DataColumn 腾讯绿标域名 = new DataColumn("腾讯绿标域名");
            DataColumn 百度认证域名 = new DataColumn("百度认证域名");
            DataColumn 备案性质 = new DataColumn("备案性质");
            DataColumn 删除日期 = new DataColumn("删除日期");
            DataColumn 所在平台 = new DataColumn("所在平台");
            DataTable.Columns.Add(备注);
            DataTable.Columns.Add(域名列表);
            DataTable.Columns.Add(腾讯绿标域名);
            DataTable.Columns.Add(百度认证域名);
            DataTable.Columns.Add(备案性质);
            DataTable.Columns.Add(删除日期);
            DataTable.Columns.Add(所在平台);


            HttpHelper http = new HttpHelper();

            // The button text shows progress until the worker sets it back at the end.
            采集域名.Content = "采集中..";
            var thread = new Thread(() =>
            {

                //采集万网
                HttpItem item = new HttpItem()
                {
                    URL = "https://domainapi.aliyun.com/partnerReserve/search.jsonp?keyWord=&excludeKeyWord=&keywordAsPrefix=false&keywordAsSuffix=false&exKeywordAsPrefix=false&exKeywordAsSuffix=false&constitute=&suffix=&domainType=&endDate=&regDate=&pageSize=5000&currentPage=1&bookStatus=&reserveRmb=&partnerTypes=4&sortBy=&sortType=&_t=preRelease&minLength=&maxLength=&minPrice=&maxPrice=&token=YOUR_ALIYUN_TOKEN",
                    Encoding = Encoding.GetEncoding("utf-8"),
                    Method = "get",
                    IsToLower = false,
                    Cookie = "",
                    Referer = "https://wanwang.aliyun.com/domain/reserve?spm=5176.8070854.1023.3.6eb82c4fY07fgt",
                    Postdata = "",
                    Timeout = 100000,
                    ReadWriteTimeout = 100000,
                    UserAgent = "Mozilla/5.0 (compatible; MSIE 9.0; Windows NT 6.1; Trident/5.0)",
                    ContentType = "text/html",
                    Allowautoredirect = false,
                    ResultType = ResultType.String
                };


                HttpResult result = http.GetHtml(item);

                string html = result.Html;
           

                // The first source returns JSON. Each entry under data.pageResult.data supplies
                // domainName and endDate for columns 1 and 5, and column 6 gets the platform name.
                JObject jo = JsonConvert.DeserializeObject(html) as JObject;



                foreach (var item1 in jo["data"]["pageResult"]["data"])
                {
                    var obj = (JObject)item1;

                    var row = DataTable.NewRow();
                    row[0] = "未备注";
                    row[1] = obj["domainName"].ToString();
                    row[5] = obj["endDate"].ToString();
                    row[6] = "万网";
                    // Rows are built on the worker but added to the table through the Dispatcher.
                    this.Dispatcher.Invoke(new Action(() => DataTable.Rows.Add(row)));
                   
                }


                //采集聚名网
               HttpItem  item2 = new HttpItem()
                {
                    URL = "http://www.juming.com/6/index.htm?cha=1",
                    Encoding = Encoding.GetEncoding("utf-8"),
                    Method = "get",
                    IsToLower = false,
                    Cookie = "",
                    Referer = "",
                    Postdata = "",
                    Timeout = 100000,
                    ReadWriteTimeout = 100000,
                    UserAgent = "Mozilla/5.0 (compatible; MSIE 9.0; Windows NT 6.1; Trident/5.0)",
                    ContentType = "text/html",
                    Allowautoredirect = false,
                    ResultType = ResultType.String
                };


                HttpResult result2 = http.GetHtml(item2);

                string html2 = result2.Html;

                // The second source is HTML. Each value attribute of an input tag becomes a
                // domain, so `<input value="abc.com"` yields abc.com once the prefix and quotes
                // are removed.
                Regex reg = new Regex("<input value=\"[\\s\\S]*?\"", RegexOptions.IgnoreCase);

                MatchCollection matches = reg.Matches(html2);


                foreach (Match match in matches)
                {

                    var row = DataTable.NewRow();
                    row[0] = "未备注";
                    row[1] = match.Value.ToString().Replace("<input value=\"", "").Replace("\"", "");
                    row[6] = "聚名网";
                    this.Dispatcher.Invoke(new Action(() => DataTable.Rows.Add(row)));



                }
                // The view is bound only after both sources have been read.
                listView1.Dispatcher.Invoke(new Action(delegate
                {

             
                    listView1.ItemsSource = DataTable.DefaultView;

                }));

                采集域名.Dispatcher.Invoke(new Action(delegate
                {


                    采集域名.Content = "开始采集";

                 

                }));
            });
            thread.IsBackground = true;
            thread.Start();


        }



        /// <summary>
        /// Bind is attached to the login window's ShowUpdate delegate. This window is hidden rather
        /// than closed, so it stays available after login.
        /// </summary>
        private void 登陆_Click(object sender, RoutedEventArgs e)
        {
            登陆窗口 登陆窗口 = new 登陆窗口();

            登陆窗口.ShowUpdate += new 登陆窗口.DisplayUpdate(Bind);


            登陆窗口.Show();

            Hide();
        }

        public void Bind()
        {


        }

        private void 注册_Click(object sender, RoutedEventArgs e)
        {
            // Opens the registration page in the default browser.
            System.Diagnostics.Process.Start("https://www.domaincheck.example/liebiao/zc.php");
        }

        private void 退出_Click(object sender, RoutedEventArgs e)
        {
            // Logout exits the whole process, as the close button does.
            Environment.Exit(0);
        }
    }
}
