using System;
using SQLite;

namespace SELBENOR.Model
{
    /// <summary>
    /// Friend_GUID is the primary key, so each friendship of the logged-in user is its own row;
    /// FirstChar is derived on load and not stored. String columns have no MaxLength, so
    /// SQLite-net declares them with its default varchar size. DateTime
    /// columns are stored in the format the connection chooses.
    /// </summary>
    [Table("Friend")]
    public class Friend
    {
        /// <summary>
        /// 加好友人id 当前登陆id
        /// </summary>
        public int Adder_GUID { get; set; }

        /// <summary>
        /// 关注好友人ID
        /// </summary>
        public int AllUser_GUID { get; set; }
        /// <summary>
        /// 中文名
        /// </summary>
        public string CnName { get; set; }

        /// <summary>
        /// 配置信息
        /// </summary>
        public string Config { get; set; }
        /// <summary>
        /// 确定人好友ID
        /// </summary>
        public int Confirmer_GUID { get; set; }
        /// <summary>
        /// 对话信息
        /// </summary>
        public string ConversationInfo { get; set; }

        /// <summary>
        /// 对话最后时间
        /// </summary>
        public DateTime ConversationLastTime { get; set; }

        /// <summary>
        /// 邮箱
        /// </summary>
        public string Email { get; set; }

        /// <summary>
        /// 朋友ID
        /// </summary>
        [PrimaryKey]
        public string Friend_GUID { get; set; }
        /// <summary>
        /// 昵称
        /// </summary>
        public string NickName { get; set; }
        /// <summary>
        /// 图片地址
        /// </summary>
        public string PhotoSrc { get; set; }

        /// <summary>
        /// 性别 男1 女2
        /// </summary>
        public int Sex { get; set; }
        /// <summary>
        /// 个性签名
        /// </summary>
        public string Signature { get; set; }
        /// <summary>
        /// 状态
        /// </summary>
        public string State { get; set; }
        /// <summary>
        /// 电话
        /// </summary>
        public string Tel { get; set; }

        /// <summary>
        /// 工号
        /// </summary>
        public string UserNo { get; set; }

        /// <summary>
        /// 名称
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// 第一个英文字母
        /// </summary>
        [Ignore]
        public char FirstChar { get; set; }
    }
}
