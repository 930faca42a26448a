using System;
using System.Security.Cryptography;
using System.Text;

namespace SELBENOR.Comm
{
    /// <summary>
    /// 加密
    /// </summary>
    public class IEncrypt
    {
        /// <summary>
        /// UTF-8 字节的 MD5，十六进制小写
        /// </summary>
        public static string Md5(string text)
        {
            return Convert.ToHexStringLower(MD5.HashData(Encoding.UTF8.GetBytes(text)));
        }
    }
}
