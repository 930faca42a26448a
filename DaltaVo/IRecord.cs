/*
 * Applies one server push, held as a JObject, to the client's in-memory lists of friends, groups
 * and temporary conversations, and turns it into UI events, chat records and system notifications.
 * Each field of the push is read from objRead on first access and then cached, so a handler reads
 * only the keys it uses. The public handlers look up or fetch the affected entry through IRead,
 * change it inside souse, store the re-serialized list in the matching static DataSouse string,
 * and append an ActivityMessage to DataSouse.GetActivityMessage while holding a lock on that list.
 * Handlers that produce a chat record insert it through the per-user ConversationMessage BLL and
 * also append it to DataSouse.GetMessage under a lock on that list.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Android.Content;
using SELBENOR.Controller;
using SELBENOR.Data;
using SELBENOR.Model;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace DaltaVo
{
    /// <summary>
    /// 批量数据读取
    /// </summary>
    public class IRecord
    {
        /// <summary>
        /// 全局数据
        /// </summary>
        private DataSouse souse;
        /// <summary>
        /// 数据对象
        /// </summary>
        private JObject objRead;
        /// <summary>
        /// Context used both to build the notification helper and as the source context of the
        /// Intents that open MainActivity from a notification.
        /// </summary>
        private Android.Content.ContextWrapper contextWrapper;
        /// <summary>
        /// Backing field for notification; stays null until a notification is actually shown.
        /// </summary>
        private INotification _notification = null;
        /// <summary>
        /// 推送控件
        /// </summary>
        private INotification notification
        {
            get
            {
                // The helper is created on first use, so pushes that never reach a notification
                // never construct an INotification.
                if (_notification == null)
                    _notification = new INotification(contextWrapper);
                return _notification;
            }
        }
        /// <summary>
        /// 构造函数
        /// </summary>
        public IRecord(DataSouse souse, JObject objRead, ContextWrapper contextWrapper)
        {
            this.souse = souse;
            this.objRead = objRead;
            this.contextWrapper = contextWrapper;
        }
        /// <summary>
        /// 消息接收GUID
        /// </summary>
        private string _messagereceive_guid = null;
        /// <summary>
        /// 消息接收GUID
        /// </summary>
        private string messagereceive_guid
        {
            get
            {
                // Null marks "not read yet". The key must exist in the push, because the JObject
                // indexer yields null for a missing key and ToString would then be called on null.
                if (_messagereceive_guid == null)
                    _messagereceive_guid = objRead["messagereceive_guid"].ToString();
                return _messagereceive_guid;
            }
        }
        /// <summary>
        /// 用户GUID
        /// </summary>
        private string _user_guid = null;
        /// <summary>
        /// 用户GUID
        /// </summary>
        private string user_guid
        {
            get
            {
                if (_user_guid == null)
                    _user_guid = objRead["user_guid"].ToString();
                return _user_guid;
            }
        }
        /// <summary>
        /// 群或用户GUID
        /// </summary>
        private string _group_guid = null;
        /// <summary>
        /// 群或用户GUID
        /// </summary>
        private string group_guid
        {
            get
            {
                if (_group_guid == null)
                    _group_guid = objRead["group_guid"].ToString();
                return _group_guid;
            }
        }
        /// <summary>
        /// 操作指令
        /// </summary>
        private string _operate = null;
        /// <summary>
        /// 操作指令
        /// </summary>
        private string operate
        {
            get
            {
                if (_operate == null)
                    _operate = objRead["operate"].ToString();
                return _operate;
            }
        }
        /// <summary>
        /// 跟随消息
        /// </summary>
        private string _msg = null;
        /// <summary>
        /// 跟随消息
        /// </summary>
        private string msg
        {
            get
            {
                if (_msg == null)
                    _msg = objRead["msg"].ToString();
                return _msg;
            }
        }
        /// <summary>
        /// 消息类型
        /// </summary>
        private int _messagetype = -1;
        /// <summary>
        /// 消息类型
        /// </summary>
        private int messagetype
        {
            get
            {
                // -1 is the "not read yet" sentinel. If the key is missing, Convert.ToInt32(null)
                // gives 0, which is then cached and takes the friend branch in every switch on
                // messagetype.
                if (_messagetype == -1)
                    _messagetype = Convert.ToInt32(objRead["messagetype"]);
                return _messagetype;
            }
        }
        /// <summary>
        /// 运行标记
        /// </summary>
        private bool isRunTime = true;
        /// <summary>
        /// 记录时间
        /// </summary>
        private DateTime _time;
        /// <summary>
        /// 记录时间
        /// </summary>
        private DateTime time
        {
            get
            {
                // A separate flag is needed because DateTime has no null. The flag is cleared
                // before the conversion, so if the conversion throws, later reads return the
                // default DateTime instead of trying again.
                if(isRunTime)
                {
                    isRunTime = false;
                    _time = Convert.ToDateTime(objRead["time"]);
                }
                return _time;
            }
        }
        /// <summary>
        /// 数据内容
        /// </summary>
        private JObject _data = null;
        /// <summary>
        /// 数据内容
        /// </summary>
        private JObject data
        {
            get
            {
                // Casts the "data" member to an object. Only pushes whose data is an object may
                // reach data, relation_guid or contents; a data array fails this cast.
                if (_data == null)
                    _data = (JObject)objRead["data"];
                return _data;
            }
        }
        /// <summary>
        /// 数据内容集合类型
        /// </summary>
        private JArray _datalist = null;
        /// <summary>
        /// 数据内容集合类型
        /// </summary>
        private JArray datalist
        {
            get
            {
                // Reads the same "data" member as data, but as an array. It is used only by the
                // group membership handlers, whose data lists the affected members.
                if (_datalist == null)
                    _datalist = (JArray)objRead["data"];
                return _datalist;
            }
        }
        /// <summary>
        /// 关系GUID
        /// </summary>
        private string _relation_guid = null;
        /// <summary>
        /// 关系GUID
        /// </summary>
        private string relation_guid
        {
            get
            {
                // Read from inside data, unlike key_guid, which reads a top-level "relation_guid".
                // The two getters are not interchangeable.
                if (_relation_guid == null)
                    _relation_guid =  data["relation_guid"].ToString();
                return _relation_guid;
            }
        }
        /// <summary>
        /// 关键的GUID
        /// </summary>
        private string _key_guid = null;
        /// <summary>
        /// 关键的GUID
        /// </summary>
        private string key_guid
        {
            get
            {
                // Top-level relation_guid of the push. DelConversationAsync and MessageWarnState
                // use it to locate the target entry.
                if (_key_guid == null)
                    _key_guid = objRead["relation_guid"].ToString();
                return _key_guid;
            }
        }
        /// <summary>
        /// 消息内容
        /// </summary>
        private string _contents = null;
        /// <summary>
        /// 消息内容
        /// </summary>
        private string contents
        {
            get
            {
                if (_contents == null)
                    _contents = data["contents"].ToString();
                return _contents;
            }
        }
        /// <summary>
        /// 记录标记
        /// </summary>
        private bool isRunState = true;
        /// <summary>
        /// 运行状态
        /// </summary>
        private bool _state;
        /// <summary>
        /// 运行状态
        /// </summary>
        private bool state
        {
            get
            {
                if(isRunState)
                {
                    isRunState = false;
                    // If the key is missing, Convert.ToBoolean(null) yields false, so
                    // UpdateUserinfomationAsync and AddChildAccountAsync then do nothing.
                    _state = Convert.ToBoolean(objRead["state"]);
                }
                return _state;
            }
        }
        /// <summary>
        /// 消息提示状态
        /// </summary>
        private int _warn_state = -1;
        /// <summary>
        /// 消息提示状态
        /// </summary>
        private int warn_state
        {
            get
            {
                if(_warn_state == -1)
                {
                    // The result is 1 or some other value. MessageWarnState treats 1 as removing
                    // the mute key and every other value, including 0 from a missing key, as
                    // setting it.
                    _warn_state = Convert.ToInt32(objRead["warn_state"]);
                }
                return _warn_state;
            }
        }
        /// <summary>
        /// 删除对话
        /// </summary>
        public async Task DelConversationAsync()
        {
            // Type 0 is handled as a friend conversation and type 2 as a temp conversation; any
            // other type leaves the lists untouched.
            if ( messagetype == 0 )
            {

                // Re-fetches the friend from the server so that its current conversation info can
                // be copied in.
                Friend friendTarget = await IRead.UpdateFriendAsync( DataSouse.Token, key_guid );
                if ( friendTarget != null )
                {
                    // Matches on the top-level key_guid, not on the GUID inside data.
                    Friend friendSouse = souse.FriendItems.Find( friend => friend.Friend_GUID == key_guid );
                    if ( friendSouse != null )
                    {
                        // Only ConversationInfo is copied; the cached friend's other fields and
                        // its position in the list stay as they were.
                        friendSouse.ConversationInfo = friendTarget.ConversationInfo;
                    }
                    else
                    {
                        // A friend that is not yet cached is added at the front, so the list
                        // reload shows it first.
                        souse.FriendItems.Insert( 0, friendTarget );
                    }
                    // The list is re-serialized only after the change, so the stored string always
                    // reflects the updated entry.
                    DataSouse.ListFriend = JsonConvert.SerializeObject(souse.FriendItems);
                    // The activity list itself is the lock object; every handler here adds to it
                    // under the same lock.
                    lock (DataSouse.GetActivityMessage)
                    {
                        DataSouse.GetActivityMessage.Add(new ActivityMessage()
                        {
                            Type = ActivityType.Activity_Message_Friend_FriendListReload
                        });
                    }
                }
            }
            else if (messagetype == 2)
            {
                // Same flow as the friend branch, applied to temp conversations.
                Temp tempTarget = await IRead.UpdateTempAsync( DataSouse.Token, key_guid );
                if ( tempTarget != null )
                {
                    Temp tempSouse = souse.TempItems.Find( temp => temp.Temp_GUID == key_guid );
                    if ( tempSouse != null )
                    {
                        tempSouse.ConversationInfo = tempTarget.ConversationInfo;
                    }
                    else
                    {
                        souse.TempItems.Insert( 0, tempTarget );
                    }

                    DataSouse.ListTemp = JsonConvert.SerializeObject(souse.TempItems);
                    lock (DataSouse.GetActivityMessage)
                    {
                        DataSouse.GetActivityMessage.Add(new ActivityMessage()
                        {
                            Type = ActivityType.Activity_Message_Temp_TempListReload
                        });
                    }
                }
            }
        }
        /// <summary>
        /// 退出登录
        /// </summary>
        public void Exit()
        {
            // Forwards the server's accompanying msg text with the logout event; nothing in souse
            // is changed here.
            lock (DataSouse.GetActivityMessage)
            {
                DataSouse.GetActivityMessage.Add(new ActivityMessage()
                {
                    Type = ActivityType.Activity_Quit_UserAccountLoginOut,
                    Message = msg
                });
            }
        }
        /// <summary>
        /// 增加一个群
        /// </summary>
        public async Task GroupCreateAsync()
        {
            // The group is fetched by the top-level group_guid. A null result is reported to the
            // UI as a network tip instead of changing the list.
            Group mm_Group = await IRead.UpdateGroupAsync(DataSouse.Token, group_guid);
            if (mm_Group != null)
            {
                // Inserted at the front without first removing an entry with the same GUID, unlike
                // GroupUserAddAsync and GroupUserDelAsync, which do remove one.
                souse.GroupItems.Insert(0, mm_Group);
                DataSouse.ListGroup = JsonConvert.SerializeObject(souse.GroupItems);
                lock (DataSouse.GetActivityMessage)
                {
                    DataSouse.GetActivityMessage.Add(new ActivityMessage()
                    {
                        Type = ActivityType.Activity_Message_Group_GroupListReload
                    });
                }
            }
            else
            {
                lock (DataSouse.GetActivityMessage)
                {
                    DataSouse.GetActivityMessage.Add(new ActivityMessage()
                    {
                        Type = ActivityType.Activity_Message_Tips,
                        Message = "网络故障，群更新失败"
                    });
                }
            }
        }
        /// <summary>
        /// 群加入的张贴推送
        /// </summary>
        public async Task GroupUserAddAsync()
        {
            // The fresh group from the server replaces the cached one, so its member list already
            // contains the newly added people when names are looked up below.
            Group mm_Group = await IRead.UpdateGroupAsync(DataSouse.Token, group_guid);
            if (mm_Group != null)
            {
                string Tips = string.Empty;
                // Removes only the first cached entry with this GUID and stops there; the fresh
                // copy is then put at index 0.
                for (int i = 0; i < souse.GroupItems.Count; i++)
                {
                    if (souse.GroupItems[i].Group_GUID == group_guid)
                    {
                        souse.GroupItems.RemoveAt(i);
                        break;
                    }
                }
                souse.GroupItems.Insert(0, mm_Group);
                DataSouse.ListGroup = JsonConvert.SerializeObject(souse.GroupItems);

                // user_guid must be a decimal integer string, because Convert.ToInt32 on a
                // non-numeric string throws a FormatException.
                int adder_guid = Convert.ToInt32(user_guid);
                // "你" is used when the current user did the inviting, and also when the inviter is
                // not found among the fetched members.
                string AdderName = "你";
                if (adder_guid != souse.Uid)
                {
                    GroupChildPerson groupPerson = mm_Group.GroupPersons.Find(groupPerson => groupPerson.AllUser_GUID == adder_guid);
                    if (groupPerson != null)
                    {
                        AdderName = groupPerson.Name;
                    }
                }

                // Builds a "、"-separated name list from the user_guid of each element of the data
                // array. Users not found in the group are skipped.
                string AddedName = string.Empty;
                foreach (var item in datalist)
                {
                    GroupChildPerson groupPerson = mm_Group.GroupPersons.Find(groupPerson => groupPerson.AllUser_GUID == Convert.ToInt32(item[ "user_guid" ]));
                    if (groupPerson != null)
                    {
                        // Example: members A and B give "A、B、", and TrimEnd below turns this into
                        // "A、B". If no member matches, the list stays empty and the tip shows "".
                        AddedName = AddedName + groupPerson.Name + "、";
                    }
                }

                // Example: uid 7 invites users named B and C, with user_guid 7 in the push; the
                // tip becomes "你" 邀请 "B、C" 加入到群聊.
                Tips = string.Format("{0} 邀请 {1} 加入到群聊", "\"" + AdderName + "\"", "\"" + AddedName.TrimEnd('、') + "\"");
                // The tip is stored as a chat record of the group before the UI is told to reload,
                // so the reloaded view can include it.
                SaveConversationMessage(Tips);
                lock (DataSouse.GetActivityMessage)
                {
                    DataSouse.GetActivityMessage.Add(new ActivityMessage()
                    {
                        Type = ActivityType.Activity_Message_Group_GroupListReload
                    });
                }
            }
            else
            {
                lock (DataSouse.GetActivityMessage)
                {
                    DataSouse.GetActivityMessage.Add(new ActivityMessage()
                    {
                        Type = ActivityType.Activity_Message_Tips,
                        Message = "网络故障，群更新失败"
                    });
                }
            }
        }
        /// <summary>
        /// 保存会话消息到库
        /// </summary>
        private void SaveConversationMessage(string Tips)
        {
            // The receive GUID is generated here rather than taken from the push, so every call
            // produces a record with a new key. Relation_GUID is the group_guid.
            SELBENOR.Model.ConversationMessage mm_ConversationMessage = new SELBENOR.Model.ConversationMessage()
            {
                MessageReceive_GUID = System.Guid.NewGuid().ToString(),
                Relation_GUID = group_guid,
                User_GUID = user_guid,
                MessageType = messagetype,
                Operate = operate,
                Contents = Tips,
                Time = time
            };
            // The BLL is created per call for the current user's Uid.
            var bll = new SELBENOR.BLL.ConversationMessage(souse.Uid);
            // The in-memory list is appended only when the database insert path is taken, so both
            // stores receive the same record.
            if (!bll.Exists(mm_ConversationMessage.MessageReceive_GUID))
            {
                bll.Insert(mm_ConversationMessage);
                // Locked on the list itself, the same way as every other append to GetMessage in
                // this class.
                lock (DataSouse.GetMessage) DataSouse.GetMessage.Add(mm_ConversationMessage);
            }
        }
        /// <summary>
        /// 群移除的张贴推送
        /// </summary>
        public async Task GroupUserDelAsync()
        {
            Group mm_Group = await IRead.UpdateGroupAsync(DataSouse.Token, group_guid);
            if (mm_Group != null)
            {
                string Tips = string.Empty;
                for (int i = 0; i < souse.GroupItems.Count; i++)
                {
                    if (souse.GroupItems[i].Group_GUID == group_guid)
                    {
                        souse.GroupItems.RemoveAt(i);
                        break;
                    }
                }
                souse.GroupItems.Insert(0, mm_Group);
                DataSouse.ListGroup = JsonConvert.SerializeObject(souse.GroupItems);

                // Looks up the current user's own member entry with State 1 in the fresh group;
                // when one is found, the tip is written from the current user's point of view.
                GroupChildPerson groupPerson = mm_Group.GroupPersons.Find(gp => gp.State == 1 && gp.AllUser_GUID == souse.Uid);
                if (groupPerson != null)
                {
                    int deleter_guid = Convert.ToInt32(user_guid);
                    string DeleterName = "你";
                    if (deleter_guid != souse.Uid)
                    {
                        GroupChildPerson delGroupPerson = mm_Group.GroupPersons.Find(gp => gp.AllUser_GUID == deleter_guid);
                        if (delGroupPerson != null)
                        {
                            DeleterName = delGroupPerson.Name;
                        }
                    }
                    // Example: removed by a member named D gives 你被 "D" 移除群聊.
                    Tips = string.Format("你被 {0} 移除群聊", "\"" + DeleterName + "\"");
                    SaveGroupUserDel(Tips);

                }
                else
                {
                    // The deleter's name is resolved exactly as in the branch above, with "你" as
                    // the fallback.
                    int deleter_guid = Convert.ToInt32(user_guid);
                    string DeleterName = "你";
                    if (deleter_guid != souse.Uid)
                    {
                        GroupChildPerson delGroupPerson = mm_Group.GroupPersons.Find(gp => gp.AllUser_GUID == deleter_guid);
                        if (delGroupPerson != null)
                        {
                            DeleterName = delGroupPerson.Name;
                        }
                    }
                    // Unlike GroupUserAddAsync, removed members are matched by groupperson_guid,
                    // not by user_guid.
                    string DeletedName = string.Empty;
                    foreach (var item in datalist)
                    {
                        // Names resolve only for removed members whose entries are still present
                        // in the group returned by the server; the others are left out of the tip.
                        GroupChildPerson delGroupPerson = mm_Group.GroupPersons.Find(gp => gp.GroupPerson_GUID == item[ "groupperson_guid" ].ToString());
                        if (delGroupPerson != null)
                        {
                            DeletedName = DeletedName + delGroupPerson.Name + "、";
                        }
                    }
                    // Example: D removes E and F, and the tip becomes "D" 已将 "E、F" 移除群.
                    Tips = string.Format("{0} 已将 {1} 移除群", "\"" + DeleterName + "\"", "\"" + DeletedName.TrimEnd('、') + "\"");

                    SaveGroupUserDel(Tips);
                }

                lock (DataSouse.GetActivityMessage)
                {
                    DataSouse.GetActivityMessage.Add(new ActivityMessage()
                    {
                        Type = ActivityType.Activity_Message_Group_GroupListReload
                    });
                }
            }
            else
            {
                lock (DataSouse.GetActivityMessage)
                {
                    DataSouse.GetActivityMessage.Add(new ActivityMessage()
                    {
                        Type = ActivityType.Activity_Message_Tips,
                        Message = "网络故障，群更新失败"
                    });
                }
            }
        }
        /// <summary>
        /// 保存群人员移除消息
        /// </summary>
        private void SaveGroupUserDel(string Tips)
        {
            // Builds the same record as SaveConversationMessage: a new receive GUID, the group as
            // relation and the given tip as contents.
            SELBENOR.Model.ConversationMessage mm_ConversationMessage = new SELBENOR.Model.ConversationMessage()
            {
                MessageReceive_GUID = System.Guid.NewGuid().ToString(),
                Relation_GUID = group_guid,
                User_GUID = user_guid,
                MessageType = messagetype,
                Operate = operate,
                Contents = Tips,
                Time = time
            };
            var bll = new SELBENOR.BLL.ConversationMessage(souse.Uid);
            if (!bll.Exists(mm_ConversationMessage.MessageReceive_GUID))
            {
                bll.Insert(mm_ConversationMessage);
                lock (DataSouse.GetMessage) DataSouse.GetMessage.Add(mm_ConversationMessage);
            }
        }
        /// <summary>
        /// Has an empty body, so a ping push changes no state.
        /// </summary>
        public void Ping()
        {
        }
        /// <summary>
        /// 更新同事资料
        /// </summary>
        public async Task UpdateUserinfomationAsync()
        {
            // Nothing happens unless the push's state flag is true.
            if (state)
            {
                // The colleague is fetched by the relation_guid inside data.
                Friend _friend = await IRead.UpdateFriendAsync(DataSouse.Token, relation_guid);
                if (_friend != null)
                {
                    // The fetched friend replaces the cached copy; a friend not yet cached is added at the front.
                    int index = souse.FriendItems.FindIndex(friend => friend.Friend_GUID == _friend.Friend_GUID);
                    if (index >= 0)
                    {
                        souse.FriendItems[index] = _friend;
                    }
                    else
                    {
                        souse.FriendItems.Insert(0, _friend);
                    }
                    // FriendListAddOne is raised whether the friend was replaced or newly
                    // inserted.
                    DataSouse.ListFriend = JsonConvert.SerializeObject(souse.FriendItems);
                    lock (DataSouse.GetActivityMessage)
                    {
                        DataSouse.GetActivityMessage.Add(new ActivityMessage()
                        {
                            Type = ActivityType.Activity_Message_Friend_FriendListAddOne
                        });
                    }
                }
                // When the update concerns the current user, the user's own profile is fetched
                // again as well. This runs even when the friend fetch above returned null.
                if (user_guid == souse.Uid.ToString())
                {
                    // Returns the raw JSON text; it is stored unchanged only when its own "state"
                    // flag is true.
                    string UserInfomation = await IRead.GetUserInfomation(DataSouse.Token);
                    if (UserInfomation != null)
                    {
                        JObject JObjectUserInfomation = JObject.Parse(UserInfomation);
                        if (Convert.ToBoolean(JObjectUserInfomation[ "state" ]))
                        {
                            // The raw string is stored, not the parsed object.
                            DataSouse.DictUserInfomation = UserInfomation;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// 消息操作
        /// </summary>
        public async Task<bool> OperateAsync()
        {
            // Type 0 is a friend message, type 1 a group message and type 2 a temp message. Other
            // values skip the conversation update, but the chat record below is still saved.
            switch (messagetype)
            {
                case 0:
                    await OperateFriendAsync();
                    break;
                case 1:
                    await OperateGroupAsync();
                    break;
                case 2:
                    await OperateTempAsync();
                    break;
            }
            // Unlike the group tips, this record keeps the server's messagereceive_guid, so the
            // Exists check skips a push delivered a second time.
            ConversationMessage mm_ConversationMessage = new ConversationMessage()
            {
                MessageReceive_GUID = messagereceive_guid,
                Relation_GUID = relation_guid,
                User_GUID = user_guid,
                MessageType = messagetype,
                Operate = operate,
                Contents = contents,
                Time = time
            };
            // Example: the same push arriving twice updates the conversation preview both times,
            // but it is inserted into the database and into GetMessage only once.
            var bll = new SELBENOR.BLL.ConversationMessage(souse.Uid);
            if (!bll.Exists(mm_ConversationMessage.MessageReceive_GUID))
            {
                bll.Insert(mm_ConversationMessage);
                lock (DataSouse.GetMessage) DataSouse.GetMessage.Add(mm_ConversationMessage);
            }
            // The result is always true; failures surface as exceptions, not as false.
            return true;
        }
        /// <summary>
        /// 指定好友消息信息
        /// </summary>
        private async Task OperateFriendAsync()
        {
            // Matches on the relation_guid from data. A friend that is not cached is fetched and
            // put at the front; if the fetch fails, the message updates nothing.
            Friend mm_Friend = souse.FriendItems.Find(friend => friend.Friend_GUID == relation_guid);
            if(mm_Friend == null)
            {
                mm_Friend = await IRead.UpdateFriendAsync(DataSouse.Token, relation_guid);
                if (mm_Friend != null)
                {
                    souse.FriendItems.Insert(0, mm_Friend);
                }
            }
            if (mm_Friend != null)
            {
                // An empty ConversationInfo string is treated as an empty JSON object, so the
                // first message of a conversation can still be recorded.
                JObject jsonConversationInfo = JObject.Parse(mm_Friend.ConversationInfo == string.Empty ? "{}" : mm_Friend.ConversationInfo);
                jsonConversationInfo["lastconversationcontents"] = contents;
                // The state flag is stored under a key that contains the current user's Uid, so
                // each user has their own flag inside the shared ConversationInfo.
                jsonConversationInfo["conversationstate_" + souse.Uid.ToString()] = true;
                mm_Friend.ConversationInfo = jsonConversationInfo.ToString();
                // The conversation time is taken from the push time, not from the local clock.
                mm_Friend.ConversationLastTime = time;
                DataSouse.ListFriend = JsonConvert.SerializeObject(souse.FriendItems);

                lock (DataSouse.GetActivityMessage)
                {
                    DataSouse.GetActivityMessage.Add(new ActivityMessage()
                    {
                        Type = ActivityType.Activity_Message_Friend_FriendReload
                    });
                }
                // The user's own messages, echoed back from the server, never raise a
                // notification.
                if (user_guid != souse.Uid.ToString())
                {
                    // Config holds the per-user mute key that MessageWarnState writes; an empty
                    // Config counts as having no key.
                    JObject JConfig = JObject.Parse(mm_Friend.Config == "" ? "{}" : mm_Friend.Config);
                    // A notification is shown when warn_{Uid} is absent or empty. MessageWarnState
                    // sets it to 0, whose text "0" is not empty, so that value suppresses
                    // notifications. Example: Config {"warn_7":0} for Uid 7 mutes this friend.
                    if (!JConfig.ContainsKey("warn_" + souse.Uid.ToString())|| JConfig[ "warn_" + souse.Uid.ToString() ].ToString() == "")
                    {

                        // The Intent opens MainActivity; the flags clear the existing task and
                        // start it as a single top activity.
                        Android.Content.Intent mm_Intent = new Android.Content.Intent(contextWrapper, typeof(MainActivity));

                        // 指定intent标志，以便在不同活动之间编排新活动
                        mm_Intent.SetFlags(Android.Content.ActivityFlags.SingleTop | Android.Content.ActivityFlags.ClearTask);
                        // The extras mark the launch as coming from a notification and carry the
                        // serialized friend so the conversation can be identified.
                        mm_Intent.PutExtra("MN_Android_Notification", true);
                        mm_Intent.PutExtra("ModelFriend", JsonConvert.SerializeObject(mm_Friend));
                        // If the message text equals an emoji's Contents, the notification shows
                        // that emoji's CnName instead of the raw text.
                        var _emogi = IEmogi.Items.Find(emogi => emogi.Contents == contents);
                        this.notification.View(mm_Intent, mm_Friend.Name, _emogi != null ? _emogi.CnName : contents);
                    }
                }
            }
        }
        /// <summary>
        /// 指定群消息信息
        /// </summary>
        private async Task OperateGroupAsync()
        {

            // Same lookup-or-fetch pattern as OperateFriendAsync, keyed on Group_GUID.
            Group mm_Group = souse.GroupItems.Find(group => group.Group_GUID == relation_guid);
            if (mm_Group == null)
            {
                mm_Group = await IRead.UpdateGroupAsync(DataSouse.Token, relation_guid);
                if (mm_Group != null)
                {
                    souse.GroupItems.Insert(0, mm_Group);
                }
            }
            if (mm_Group != null)
            {
                // No per-user conversation state key is written for groups. Instead, the current
                // user's member entry is updated below.
                JObject jsonConversationInfo = JObject.Parse(mm_Group.ConversationInfo == string.Empty ? "{}" : mm_Group.ConversationInfo);
                jsonConversationInfo["lastconversationcontents"] = contents;
                mm_Group.ConversationInfo = jsonConversationInfo.ToString();
                mm_Group.ConversationLastTime = time;
                var person = mm_Group.GroupPersons.Find(person => person.AllUser_GUID == souse.Uid);
                // If the current user's member entry has State 1, a new message resets it to 0
                // before the list is serialized.
                if(person != null && person.State == 1){
                    person.State = 0;
                }
                DataSouse.ListGroup = JsonConvert.SerializeObject(souse.GroupItems);

                lock (DataSouse.GetActivityMessage)
                {
                    DataSouse.GetActivityMessage.Add(new ActivityMessage()
                    {
                        Type = ActivityType.Activity_Message_Group_GroupListReload
                    });
                }
                // Notifications are skipped for the current user's own messages, and also when the
                // user has no member entry in this group.
                if (user_guid != souse.Uid.ToString())
                {
                    var groupPerson = mm_Group.GroupPersons.Find(groupPerson => groupPerson.AllUser_GUID == souse.Uid);
                    if (groupPerson != null)
                    {
                        // For groups, the mute setting is kept in the current user's member Config
                        // under the plain key "warn", not under warn_{Uid}.
                        JObject JConfig = JObject.Parse(groupPerson.Config == "" ? "{}" : groupPerson.Config);
                        if (!JConfig.ContainsKey("warn")|| JConfig[ "warn" ].ToString() == "")
                        {

                            var mm_Intent = new Android.Content.Intent(contextWrapper, typeof(MainActivity));
                            // 指定intent标志，以便在不同活动之间编排新活动
                            mm_Intent.SetFlags(Android.Content.ActivityFlags.SingleTop | Android.Content.ActivityFlags.ClearTask);
                            mm_Intent.PutExtra("ModelGroup", JsonConvert.SerializeObject(mm_Group));
                            mm_Intent.PutExtra("MN_Android_Notification", true);
                            var _emogi = IEmogi.Items.Find(emogi => emogi.Contents == contents);
                            // The notification title is the group name from BaseInfo.
                            this.notification.View(mm_Intent, mm_Group.BaseInfo.Group_Name, _emogi != null ? _emogi.CnName : contents);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// 指定临时消息信息
        /// </summary>
        private async Task OperateTempAsync()
        {
            // Same lookup-or-fetch pattern, keyed on Temp_GUID. ConversationInfo and Config are
            // handled with the same per-user keys as for friends.
            Temp mm_Temp = souse.TempItems.Find(temp => temp.Temp_GUID == relation_guid);
            if (mm_Temp == null)
            {
                mm_Temp = await IRead.UpdateTempAsync(DataSouse.Token, relation_guid);
                if (mm_Temp != null)
                {
                    souse.TempItems.Insert(0, mm_Temp);
                }
            }
            if (mm_Temp != null)
            {

                JObject jsonConversationInfo = JObject.Parse(mm_Temp.ConversationInfo == string.Empty ? "{}" : mm_Temp.ConversationInfo);
                jsonConversationInfo["lastconversationcontents"] = contents;
                // The per-user state key has the same form as for friends,
                // conversationstate_{Uid}.
                jsonConversationInfo["conversationstate_" + souse.Uid.ToString()] = true;
                mm_Temp.ConversationInfo = jsonConversationInfo.ToString();
                mm_Temp.ConversationLastTime = time;
                DataSouse.ListTemp = JsonConvert.SerializeObject(souse.TempItems);

                lock (DataSouse.GetActivityMessage)
                {
                    DataSouse.GetActivityMessage.Add(new ActivityMessage()
                    {
                        Type = ActivityType.Activity_Message_Temp_TempListReload
                    });
                }
                if (user_guid != souse.Uid.ToString())
                {
                    // Checks the warn_{Uid} key in the temp's own Config, the same rule as for
                    // friends.
                    JObject JConfig = JObject.Parse(mm_Temp.Config == "" ? "{}" : mm_Temp.Config);
                    if (!JConfig.ContainsKey("warn_" + souse.Uid.ToString())|| JConfig[ "warn_" + souse.Uid.ToString() ].ToString() == "")
                    {

                        Android.Content.Intent mm_Intent = new Android.Content.Intent(contextWrapper, typeof(MainActivity));
                        // 指定intent标志，以便在不同活动之间编排新活动
                        mm_Intent.SetFlags(Android.Content.ActivityFlags.SingleTop | Android.Content.ActivityFlags.ClearTask);
                        mm_Intent.PutExtra("ModelTemp", JsonConvert.SerializeObject(mm_Temp));
                        mm_Intent.PutExtra("MN_Android_Notification", true);
                        var _emogi = IEmogi.Items.Find(emogi => emogi.Contents == contents);
                        // The title is the temp contact's name, prefixed with 访客.
                        this.notification.View(mm_Intent, "访客 " + mm_Temp.BaseInfo.Name, _emogi != null ? _emogi.CnName : contents);
                    }
                }
            }
        }

        /// <summary>
        /// 子账户增加
        /// </summary>
        public async Task AddChildAccountAsync()
        {
            // Like the friend step of UpdateUserinfomationAsync, but always inserts, with no profile refresh.
            if (state)
            {
                // Fetched by the relation_guid inside data, so this push must carry an object in
                // data.
                Friend _friend = await IRead.UpdateFriendAsync(DataSouse.Token, relation_guid);
                if (_friend != null)
                {
                    souse.FriendItems.Insert(0, _friend);
                    DataSouse.ListFriend = JsonConvert.SerializeObject(souse.FriendItems);
                    lock (DataSouse.GetActivityMessage)
                    {
                        DataSouse.GetActivityMessage.Add(new ActivityMessage()
                        {
                            Type = ActivityType.Activity_Message_Friend_FriendListAddOne
                        });
                    }
                }
            }
        }
        /// <summary>
        /// 更新消息提示状态
        /// </summary>
        public void MessageWarnState()
        {
            // Type 0 targets a friend, type 1 a group member entry, and every other value, not
            // just 2, falls to the temp branch.
            switch (messagetype)
            {
                case 0:
                    /*
                     * 通知更新好友消息提示状态
                     */
                    Friend mm_Friend = souse.FriendItems.Find(item => item.Friend_GUID == key_guid);
                    // Matched on the top-level key_guid. If no cached friend matches, nothing is
                    // changed and no event is raised.
                    if (mm_Friend != null)
                    {
                        // An empty Config string starts from a new JObject, so the mute key can be
                        // added to a friend that has no settings yet.
                        JObject Config = new JObject();
                        if (mm_Friend.Config != string.Empty)
                        {
                            Config = JObject.Parse(mm_Friend.Config);
                        }
                        // warn_state 1 removes the key, which allows notifications again in
                        // OperateFriendAsync. Any other value writes 0, which suppresses them.
                        // Removing a key that is not there has no effect.
                        if (warn_state == 1)
                        {
                            //删除键
                            Config.Remove("warn_" + souse.Uid.ToString());
                        }
                        else
                        {
                            // JObject.Add throws if the property already exists, so an existing
                            // key is overwritten through the indexer instead.
                            if (Config.ContainsKey("warn_" + souse.Uid.ToString()))
                            {
                                Config[ "warn_" + souse.Uid.ToString() ] = 0;
                            }
                            else
                            {
                                Config.Add("warn_" + souse.Uid.ToString(), 0);
                            }
                        }
                        mm_Friend.Config = Config.ToString();
                        DataSouse.ListFriend = JsonConvert.SerializeObject(souse.FriendItems);
                        lock (DataSouse.GetActivityMessage)
                        {
                            DataSouse.GetActivityMessage.Add(new ActivityMessage()
                            {
                                Type = ActivityType.Activity_Message_Friend_FriendListReload
                            });
                        }
                    }
                    break;
                case 1:
                    /*
                     * 通知更新群聊消息提示状态
                     */
                    foreach (Group group in souse.GroupItems)
                    {
                        // For groups, key_guid is compared with GroupPerson_GUID across all cached
                        // groups. Only the first match is changed, because of the break below.
                        GroupChildPerson item = group.GroupPersons.Find(gp => gp.GroupPerson_GUID == key_guid);
                        if (item != null)
                        {
                            JObject Config = new JObject();
                            if (item.Config != string.Empty)
                            {
                                Config = JObject.Parse(item.Config);
                            }
                            // Same rule as the friend branch, applied to the member's "warn" key.
                            if (warn_state == 1)
                            {
                                //删除键
                                Config.Remove("warn");
                            }
                            else
                            {
                                if (Config.ContainsKey("warn"))
                                {
                                    Config[ "warn" ] = 0;
                                }
                                else
                                {
                                    Config.Add("warn", 0);
                                }
                            }
                            item.Config = Config.ToString();
                            DataSouse.ListGroup = JsonConvert.SerializeObject(souse.GroupItems);
                            lock (DataSouse.GetActivityMessage)
                            {
                                DataSouse.GetActivityMessage.Add(new ActivityMessage()
                                {
                                    Type = ActivityType.Activity_Message_Group_GroupListReload
                                });
                            }
                            // Stops after the first group containing the member, so the
                            // serialization and the reload event happen at most once.
                            break;
                        }
                    }

                    break;
                // Handles temp conversations for any messagetype other than 0 and 1, using
                // warn_{Uid} in the temp's Config.
                default:
                    /*
                    * 通知更新临时消息提示状态
                    */
                    Temp mm_Temp = souse.TempItems.Find(item => item.Temp_GUID == key_guid);
                    // If no cached temp matches key_guid, nothing is changed.
                    if (mm_Temp != null)
                    {
                        JObject Config = new JObject();
                        if (mm_Temp.Config != string.Empty)
                        {
                            Config = JObject.Parse(mm_Temp.Config);
                        }
                        // As for friends, 1 removes warn_{Uid} and any other value sets it to 0.
                        if (warn_state == 1)
                        {
                            //删除键
                            Config.Remove("warn_" + souse.Uid.ToString());
                        }
                        else
                        {
                            if (Config.ContainsKey("warn_" + souse.Uid.ToString()))
                            {
                                Config[ "warn_" + souse.Uid.ToString() ] = 0;
                            }
                            else
                            {
                                Config.Add("warn_" + souse.Uid.ToString(), 0);
                            }
                        }
                        mm_Temp.Config = Config.ToString();
                        DataSouse.ListTemp = JsonConvert.SerializeObject(souse.TempItems);
                        lock (DataSouse.GetActivityMessage)
                        {
                            DataSouse.GetActivityMessage.Add(new ActivityMessage()
                            {
                                Type = ActivityType.Activity_Message_Temp_TempListReload
                            });
                        }
                    }

                    break;
            }
        }
    }
}
