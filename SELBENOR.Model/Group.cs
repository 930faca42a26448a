using System;
using System.Collections.Generic;
using SQLite;

namespace SELBENOR.Model
{
    /// <summary>
    /// 讨论组基础类
    /// </summary>
    [Table("Group")]
    public class Group
    {
        /// <summary>
        /// 讨论组ID
        /// </summary>
        [PrimaryKey, MaxLength(36)]
        public string Group_GUID { get; set; }
        /// <summary>
        /// 讨论组基础信息
        /// </summary>
        [Ignore]
        public GroupChildBaseInfo BaseInfo { get; set; }
        /// <summary>
        /// 讨论组资源
        /// </summary>
        public string Resource { get; set; }

        /// <summary>
        /// 创建人ID
        /// </summary>
        public int Creater { get; set; }
        /// <summary>
        /// 配置 共享用户选项 用户不可用的功能等等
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
        /// <summary>
        /// 状态
        /// </summary>
        public int State { get; set; }

        /// <summary>
        /// 讨论组参与人员
        /// </summary>
        [Ignore]
        public List<GroupChildPerson> GroupPersons { get; set; }
    }

    /// <summary>
    /// 讨论组子类 基础信息
    /// </summary>
    public class GroupChildBaseInfo
    {
        /// <summary>
        /// 名称
        /// </summary>
        public string Group_Name { get; set; } = string.Empty;
    }
    /// <summary>
    /// 讨论组子类 参与人员
    /// </summary>
    public class GroupChildPerson
    {

        /// <summary>
        /// 讨论组人员ID
        /// </summary>
        public string GroupPerson_GUID { get; set; }

        /// <summary>
        /// 讨论组ID
        /// </summary>
        public string Group_GUID { get; set; }

        /// <summary>
        /// 用户ID
        /// </summary>
        public int AllUser_GUID { get; set; }
        /// <summary>
        /// 附加基本信息
        /// </summary>
        public string BaseInfo { get; set; }

        /// <summary>
        /// 名称
        /// </summary>
        public string Name { get; set; } = string.Empty;
        /// <summary>
        /// 是否管理员
        /// </summary>
        public bool IsManager { get; set; }
        /// <summary>
        /// 配置  被禁用功能
        /// </summary>
        public string Config { get; set; }

        /// <summary>
        /// 员工号
        /// </summary>
        public string UserNo { get; set; }
        /// <summary>
        /// 中文名
        /// </summary>
        public string CnName { get; set; }

        /// <summary>
        /// 昵称
        /// </summary>
        public string NickName { get; set; }
        /// <summary>
        /// 电子邮箱
        /// </summary>
        public string Email { get; set; }
        /// <summary>
        /// 性别 男1 女2
        /// </summary>
        public int Sex { get; set; }

        /// <summary>
        /// 电话
        /// </summary>
        public string Tel { get; set; }

        /// <summary>
        /// 图片地址
        /// </summary>
        public string PhotoSrc { get; set; }
        /// <summary>
        /// 个性签名
        /// </summary>
        public string Signature { get; set; }
        /// <summary>
        /// 创建时间
        /// </summary>
        public DateTime CreateTime { get; set; }
        /// <summary>
        /// 状态
        /// </summary>
        public int State { get; set; }

    }
}
