using System.ServiceModel;
using System.Text.Json;
using elverio.ServiceApi;
using Xunit;

public class 服务测试
{
    static JsonElement 解析(string json) => JsonDocument.Parse(json).RootElement;

    [Fact]
    public void 登陆_备案_微信_通过程序的服务客户端()
    {
        // 启动 binds port 8080 and TCP 88, then returns at once while the listeners keep running on
        // background threads.
        替身服务器.启动();
        apiSoapClient client = new apiSoapClient(new BasicHttpBinding(), new EndpointAddress("http://localhost:8080/api.asmx"));

        Assert.True(client.IsLogin("test", "123456"));
        Assert.False(client.IsLogin("test", "654321"));
        Assert.Equal("高级会员", client.GetUser("test").Tables[0].Rows[0]["级别"]);

        // 登陆窗口.GetMd5Hash("test" + "123456")
        string key = "47ec2dd791e31e2ef2076caf64ed9b3d";
        JsonElement 已备案 = 解析(client.ICP(key, "baidu.com")).GetProperty("code");
        Assert.Equal("1", 已备案.GetProperty("status").GetString());
        Assert.Equal("2", 已备案.GetProperty("info").GetProperty("lx").GetString());
        Assert.Equal("京ICP证030173号-1", 已备案.GetProperty("info").GetProperty("icp").GetString());
        // An empty key is accepted as the guest key, and a domain missing from icp.txt yields
        // status "0" with no info.
        Assert.Equal("0", 解析(client.ICP("", "none.example")).GetProperty("code").GetProperty("status").GetString());

        Assert.Equal("屏蔽", 解析(client.WX(key, "http://blocked.example.com/a")).GetProperty("Text").GetString());
        Assert.Equal("正常", 解析(client.WX("", "http://baidu.com")).GetProperty("Text").GetString());
        // A key that matches no user's hash makes the server answer the literal string "null"
        // instead of JSON.
        Assert.Equal("null", client.ICP("wrongkey", "baidu.com"));
        Assert.Equal("null", client.WX("wrongkey", "http://baidu.com"));

        JsonElement 版本 = 解析(client.GetVersion());
        Assert.Equal("1.0.0.0", 版本.GetProperty("版本").GetString());
        Assert.False(版本.GetProperty("强制").GetBoolean());
        Assert.Equal("http://localhost:8080/UpdateFileClient.exe", 版本.GetProperty("地址").GetString());
    }
}
