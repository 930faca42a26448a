using System;
using SQLite;

namespace SELBENOR.Model
{
    /// <summary>
    /// 用户实体类
    /// </summary>
    [Table("AllUser")]
    public class AllUser
    {
        /// <summary>
        /// 用户主键id
        /// </summary>
        [PrimaryKey]
        public int AllUser_GUID { get; set; }
        /// <summary>
        /// 会员GUID
        /// </summary>
        public int Member_GUID { get; set; }

        /// <summary>
        /// 工号
        /// </summary>
        [MaxLength(50)]
        public string UserNo { get; set; }

        /// <summary>
        /// 密码
        /// </summary>
        [MaxLength(32)]
        public string Password { get; set; }

        /// <summary>
        /// 头像信息
        /// </summary>
        [MaxLength(1000)]
        public string PhotoSrc { get; set; }

        /// <summary>
        /// 创建时间
        /// </summary>
        public DateTime CreateTime { get; set; }

        /// <summary>
        /// 更新时间
        /// </summary>
        public DateTime UpdateTime { get; set; }

        /// <summary>
        /// 状态
        /// </summary>
        [MaxLength(15)]
        public string State { get; set; }

        /// <summary>
        /// 配置
        /// </summary>
        [MaxLength(1000)]
        public string Config { get; set; }
    }
}
