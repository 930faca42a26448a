using System;
using SQLite;

namespace SELBENOR.Model
{
    /// <summary>
    /// 访客基础类
    /// </summary>
    [Table("Temp")]
    public class Temp
    {
        /// <summary>
        /// 访客ID
        /// </summary>
        [PrimaryKey, MaxLength(36)]
        public string Temp_GUID { get; set; }
        /// <summary>
        /// 访客基础信息
        /// </summary>
        [Ignore]
        public TempChildBaseInfo BaseInfo { get; set; }
        /// <summary>
        /// 配置
        /// </summary>
        public string Config { get; set; }
        /// <summary>
        /// 创建时间
        /// </summary>
        public DateTime CreateTime { get; set; }
        /// <summary>
        /// 会话信息
        /// </summary>
        public string ConversationInfo { get; set; }
        /// <summary>
        /// 会话最后时间
        /// </summary>
        public DateTime ConversationLastTime { get; set; }
    }

    /// <summary>
    /// 访客子类 基础信息
    /// </summary>
    public class TempChildBaseInfo
    {
        /// <summary>
        /// 名称
        /// </summary>
        public string Name { get; set; } = string.Empty;
        /// <summary>
        /// 性别 女0 男1 其他未知
        /// </summary>
        public int Sex { get; set; }
        /// <summary>
        /// 电子邮箱
        /// </summary>
        public string Email { get; set; } = string.Empty;
        /// <summary>
        /// 电话
        /// </summary>
        public string Tel { get; set; } = string.Empty;
        /// <summary>
        /// 地区
        /// </summary>
        public string Country_Name { get; set; } = string.Empty;
        /// <summary>
        /// IP
        /// </summary>
        public string IP { get; set; } = string.Empty;
        /// <summary>
        /// 网站名称
        /// </summary>
        public string PageName { get; set; } = string.Empty;
        /// <summary>
        /// 屏幕高度
        /// </summary>
        public string Screen_Height { get; set; } = string.Empty;
        /// <summary>
        /// 屏幕宽度
        /// </summary>
        public string Screen_Width { get; set; } = string.Empty;
        /// <summary>
        /// 浏览器标识
        /// </summary>
        public string UG { get; set; } = string.Empty;
        /// <summary>
        /// 来源页
        /// </summary>
        public string Referrer_Href { get; set; } = string.Empty;
        /// <summary>
        /// 当前页
        /// </summary>
        public string Location_Href { get; set; } = string.Empty;
    }
}
