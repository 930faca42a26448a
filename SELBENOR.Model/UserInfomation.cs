namespace SELBENOR.Model
{
    /// <summary>
    /// 登录用户资料
    /// </summary>
    public class UserInfomation
    {
        /// <summary>
        /// 工号
        /// </summary>
        public string UserNo { get; set; } = string.Empty;
        /// <summary>
        /// 显示名称
        /// </summary>
        public string Name { get; set; } = string.Empty;
        /// <summary>
        /// 中文名
        /// </summary>
        public string CnName { get; set; } = string.Empty;
        /// <summary>
        /// 昵称
        /// </summary>
        public string NickName { get; set; } = string.Empty;
        /// <summary>
        /// 性别 未知-1 女0 男1
        /// </summary>
        public int Sex { get; set; } = -1;
        /// <summary>
        /// 个性签名
        /// </summary>
        public string Signature { get; set; } = string.Empty;
        /// <summary>
        /// 电话
        /// </summary>
        public string Tel { get; set; } = string.Empty;
        /// <summary>
        /// 邮箱
        /// </summary>
        public string Email { get; set; } = string.Empty;
        /// <summary>
        /// 头像地址
        /// </summary>
        public string PhotoSrc { get; set; } = string.Empty;
    }
}
