namespace SELBENOR.Model
{
    /// <summary>
    /// 界面消息类型
    /// </summary>
    public enum ActivityType
    {
        /// <summary>
        /// 标题状态
        /// </summary>
        TextViewName,
        /// <summary>
        /// 提示
        /// </summary>
        Activity_Message_Tips,
        Activity_Message_Friend_FriendReload,
        Activity_Message_Friend_FriendListReload,
        Activity_Message_Friend_FriendListAddOne,
        Activity_Message_Group_GroupListReload,
        Activity_Message_Temp_TempListReload,
        /// <summary>
        /// 账号退出
        /// </summary>
        Activity_Quit_UserAccountLoginOut
    }
}
