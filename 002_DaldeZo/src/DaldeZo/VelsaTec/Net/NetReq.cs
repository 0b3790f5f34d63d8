/*
 * Request envelope posted as JSON: a ReqHeader describing the session, app, device, user and
 * network, plus a typed body. NetManager.Post replaces header with its shared instance before
 * serializing, long fields go out as strings, and zero values are omitted.
 */
namespace DaldeZo.VelsaTec.Net
{
    public class ReqHeader
    {
        public string sessionId;

        /// <summary>
        /// 应用版本号
        /// </summary>
        public long appVerId;

        public string appVersion;

        /// <summary>
        /// 渠道ID
        /// </summary>
        public long channelId;

        /// <summary>
        /// 绑定设备ID
        /// </summary>
        public long deviceId;

        public long userId;

        public long studentId;

        public string platform;

        public string deviceType;

        public string brand;

        public string model;

        public string osVersion;

        public string networkType;
    }

    public class NetReq<T>
    {
        public ReqHeader header;
        /// <summary>
        /// 请求体
        /// </summary>
        public T body;

        public NetReq()
        {
        }

        public NetReq(T body)
        {
            this.body = body;
        }
    }
}
