using System;
using System.Collections.Generic;
using SQLite;

namespace SELBENOR.Model
{
    /// <summary>
    /// MaxLength(36) fits a GUID in its hyphenated form: 32 hex digits plus 4 hyphens. SQLite-net
    /// turns MaxLength into the declared varchar size, but SQLite itself does not enforce it, so
    /// longer text is still stored.
    /// </summary>
    [Table("Conversation")]
    public class Conversation
    {
        /// <summary>
        /// Guid键
        /// </summary>
        [PrimaryKey, MaxLength(36)]
        public string KeyGUID { get; set; }
        /// <summary>
        /// 对话类型 私聊
        /// </summary>
        public int MessageType { get; set; }

        /// <summary>
        /// 名称
        /// </summary>
        [MaxLength(50)]
        public string Name { get; set; }

        /// <summary>
        /// 对话方头像
        /// </summary>
        [Ignore]
        public List<Photo> PhotoSrcs { get; set; }

        /// <summary>
        /// 对话最后内容
        /// </summary>
        [MaxLength(1000)]
        public string LastConversationContents { get; set; }

        /// <summary>
        /// 对话最后时间
        /// </summary>
        public DateTime LastConversationTime { get; set; }
        /// <summary>
        /// 未读条数
        /// </summary>
        public int UNRead { get; set; }
    }

    /// <summary>
    /// The message ID, relation ID and user ID all share the 36-character GUID width. TimeString
    /// starts empty rather than null.
    /// </summary>
    [Table("ConversationMessage")]
    public class ConversationMessage
    {
        /// <summary>
        /// 消息ID
        /// </summary>
        [PrimaryKey, MaxLength(36)]
        public string MessageReceive_GUID { get; set; }
        /// <summary>
        /// 关系ID
        /// </summary>
        [MaxLength(36)]
        public string Relation_GUID { get; set; }
        /// <summary>
        /// 用户主键ID
        /// </summary>
        [MaxLength(36)]
        public string User_GUID { get; set; }
        /// <summary>
        /// 消息类型
        /// </summary>
        public int MessageType { get; set; }
        /// <summary>
        /// 消息操作类型
        /// </summary>
        [MaxLength(50)]
        public string Operate { get; set; }
        /// <summary>
        /// 消息内容
        /// </summary>
        [MaxLength(4000)]
        public string Contents { get; set; }
        /// <summary>
        /// 消息时间
        /// </summary>
        public DateTime Time { get; set; }
        /// <summary>
        /// 消息时间字符串
        /// </summary>
        public string TimeString { get; set; } = string.Empty;
    }
}
