using System;
using System.IO;
using System.Net;

namespace SELBENOR.Config
{
    /// <summary>
    /// 常量字符串
    /// </summary>
    public class ValueString
    {
        /// <summary>
        /// 数据库路径，{0} 为 "comm" 或用户ID
        /// </summary>
        public static string DBPath { get; set; } = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal, Environment.SpecialFolderOption.Create), "{0}.db3");
    }

    /// <summary>
    /// 服务地址，环境变量 SERVICE_IP 可改，默认本机
    /// </summary>
    public class ValueIPAddress
    {
        public static IPAddress ServiceIP { get; set; } = IPAddress.Parse(Environment.GetEnvironmentVariable("SERVICE_IP") ?? "127.0.0.1");
    }
}
