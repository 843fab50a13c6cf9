// 替身：代替外部库 IPVOD.Hotel.Remoting.IniFile（没有包源提供它）。
// 只有页面用到的成员：在托管代码中读写一个普通的 .ini 文本文件。
using System.Collections.Generic;
using System.IO;

namespace IPVOD.Hotel.Remoting
{
    public class IniFile
    {
        private readonly string 路径;

        public IniFile(string path)
        {
            路径 = path;
        }

        /// <summary>
        /// 写入键值 文件、节、键不存在时创建 存在时替换
        /// </summary>
        public void IniWriteValue(string section, string key, string value)
        {
            List<string> 行 = File.Exists(路径) ? new List<string>(File.ReadAllLines(路径)) : new List<string>();
            int 位置 = 行.FindIndex(l => l.Trim() == "[" + section + "]");
            if (位置 < 0)
            {
                行.Add("[" + section + "]");
                行.Add(key + "=" + value);
            }
            else
            {
                int 插入 = 位置 + 1;
                for (int n = 位置 + 1; n < 行.Count && !行[n].Trim().StartsWith("["); n++)
                {
                    if (键(行[n]) == key)
                    {
                        行[n] = key + "=" + value;
                        插入 = -1;
                        break;
                    }
                    if (行[n].Trim() != "") 插入 = n + 1;
                }
                if (插入 >= 0) 行.Insert(插入, key + "=" + value);
            }
            File.WriteAllLines(路径, 行);
        }

        /// <summary>
        /// 读取键值 没有时为空
        /// </summary>
        public string IniReadValue(string section, string key)
        {
            if (!File.Exists(路径)) return "";
            bool 在节中 = false;
            foreach (string l in File.ReadAllLines(路径))
            {
                string t = l.Trim();
                if (t.StartsWith("[")) 在节中 = t == "[" + section + "]";
                else if (在节中 && 键(t) == key) return t.Substring(t.IndexOf('=') + 1).Trim();
            }
            return "";
        }

        private static string 键(string 行)
        {
            int 等号 = 行.IndexOf('=');
            return 等号 < 0 ? null : 行.Substring(0, 等号).Trim();
        }
    }
}
