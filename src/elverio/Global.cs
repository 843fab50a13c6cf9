/*
 * Static fields shared by the windows: login state and credentials, account details shown on the
 * home window, quota values, the server address read once from appSettings, and fixed navigation
 * page URLs. Nothing here is synchronized or reset, so each field keeps its value until some code
 * overwrites it.
 */
using System.Configuration;

namespace elverio
{
    /// <summary>
    /// 全局状态：登陆窗口登陆后写入，各页面读取
    /// </summary>
    public static class Global
    {
        //登陆状态 未登陆为游客
        public static bool IsLogin = false;
        public static string Name = "";
        public static string Pass = "";
        //检测时发给服务的密钥 登陆后为 MD5(账号+密码) 游客为空
        public static string Key = "";
        /// <summary>
        /// Empty until set; the home window shows these two after a prefix label, but only when
        /// IsLogin is true.
        /// </summary>
        public static string 用户名 = "";
        public static string 到期时间 = "";
        //会员权限 游客每天只能查询100条
        public static bool 导出 = false;
        public static int 数量 = 100;
        public static int 次数 = 100;

        //检测服务器地址 在 App.config 的 appSettings 中设置
        public static string 服务器 = ConfigurationManager.AppSettings["服务器"];

        //左侧导航的网页
        public static string 会员介绍 = "https://www.domaincheck.example/liebiao/hyjs.php";
        /// <summary>
        /// Unlike the server address, these page links are fixed in code rather than read from
        /// configuration.
        /// </summary>
        public static string 服务项目 = "https://www.domaincheck.example/liebiao/fwxm.php";
        public static string 软件市场 = "https://www.domaincheck.example/liebiao/rjsc.php";
        public static string 联系我们 = "https://www.domaincheck.example/liebiao/lxwm.php";
        public static string 帮助资讯 = "https://www.domaincheck.example/liebiao/bzzx.php";
        public static string 备案域名 = "https://www.domaincheck.example/liebiao/baym.php";
        public static string 域名认证 = "https://www.domaincheck.example/liebiao/ymrz.php";
        public static string api接口 = "https://www.domaincheck.example/liebiao/api.php";
        public static string 订制服务 = "https://www.domaincheck.example/liebiao/dzfw.php";
    }
}
