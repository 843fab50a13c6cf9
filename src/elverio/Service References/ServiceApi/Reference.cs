/*
 * Declares the SOAP contract of the remote service and a client for it. The interface binds each
 * operation to its SOAP action with XmlSerializer formatting, and apiSoapClient forwards each call
 * unchanged through the ClientBase channel, so network or service faults reach the caller as
 * exceptions.
 */
using System.Data;
using System.ServiceModel;
using System.ServiceModel.Channels;

namespace elverio.ServiceApi
{
    /// <summary>
    /// 程序网络服务 api.asmx 的 SOAP 接口
    /// </summary>
    [ServiceContract(Namespace = "http://tempuri.org/", ConfigurationName = "ServiceApi.apiSoap")]
    public interface apiSoap
    {
        /// <summary>
        /// ReplyAction "*" accepts a reply carrying any action.
        /// </summary>
        [OperationContract(Action = "http://tempuri.org/IsLogin", ReplyAction = "*")]
        [XmlSerializerFormat]
        bool IsLogin(string name, string pass);

        /// <summary>
        /// The result arrives as a DataSet deserialized by XmlSerializer.
        /// </summary>
        [OperationContract(Action = "http://tempuri.org/GetUser", ReplyAction = "*")]
        [XmlSerializerFormat]
        DataSet GetUser(string name);

        [OperationContract(Action = "http://tempuri.org/ICP", ReplyAction = "*")]
        [XmlSerializerFormat]
        string ICP(string key, string domain);

        [OperationContract(Action = "http://tempuri.org/WX", ReplyAction = "*")]
        [XmlSerializerFormat]
        string WX(string key, string url);

        [OperationContract(Action = "http://tempuri.org/GetVersion", ReplyAction = "*")]
        [XmlSerializerFormat]
        string GetVersion();
    }

    /// <summary>
    /// 服务客户端 无参构造时从 App.config 读取 apiSoap 终结点
    /// </summary>
    public class apiSoapClient : ClientBase<apiSoap>, apiSoap
    {
        /// <summary>
        /// With no arguments, ClientBase looks up the endpoint for the configuration name
        /// ServiceApi.apiSoap and throws if configuration has none or more than one.
        /// </summary>
        public apiSoapClient()
        {
        }

        public apiSoapClient(Binding binding, EndpointAddress remoteAddress) : base(binding, remoteAddress)
        {
        }

        public bool IsLogin(string name, string pass)
        {
            return Channel.IsLogin(name, pass);
        }

        public DataSet GetUser(string name)
        {
            return Channel.GetUser(name);
        }

        public string ICP(string key, string domain)
        {
            return Channel.ICP(key, domain);
        }

        public string WX(string key, string url)
        {
            return Channel.WX(key, url);
        }

        public string GetVersion()
        {
            return Channel.GetVersion();
        }
    }
}
