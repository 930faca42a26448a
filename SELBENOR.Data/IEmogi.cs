/*
 * Turns raw JSON lists of groups, friends and temporary contacts into cached model lists, and
 * supplies a fixed emoji table. IGroup, IFriend and ITemp each keep the JSON string they were
 * built with, deserialize it on the first read of Items and return that same list on later reads.
 * IFriend also works out a display name and an index letter for each friend, and its ItemsSort
 * uses them to build a contact list grouped by letter. IConversation takes friend, group and temp
 * lists that are already loaded and keeps the entries that show an open conversation for one user
 * id. It turns them into a single conversation list, which its ItemsSort orders newest first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SELBENOR.Model;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using NPinyin;

namespace SELBENOR.Data
{
    public class IEmogi
    {
        private static List<Emogi> _Items;
        public static List<Emogi> Items
        {
            get
            {
                // The list is built once, on the first read, and kept in a static field, so every
                // caller gets the same list object and sees any change another caller makes to it.
                if (_Items == null)
                {
                    // Entries keep this insertion order, 30 in all. Each Contents is its Drawable
                    // name in braces with a .png suffix, e.g. emoji_dai gives {emoji_dai.png}.
                    _Items = new List<Emogi>();
                    var emogi = new Emogi() { Drawable = "emoji_baiyan", Contents = "{emoji_baiyan.png}", CnName = "白眼" }; _Items.Add(emogi);
                    emogi = new Emogi() { Drawable = "emoji_bukaixin", Contents = "{emoji_bukaixin.png}", CnName = "不开心" }; _Items.Add(emogi);
                    emogi = new Emogi() { Drawable = "emoji_dai", Contents = "{emoji_dai.png}", CnName = "呆" }; _Items.Add(emogi);
                    emogi = new Emogi() { Drawable = "emoji_daxiao", Contents = "{emoji_daxiao.png}", CnName = "大笑" }; _Items.Add(emogi);
                    emogi = new Emogi() { Drawable = "emoji_fadai", Contents = "{emoji_fadai.png}", CnName = "发呆" }; _Items.Add(emogi);
                    emogi = new Emogi() { Drawable = "emoji_fanu", Contents = "{emoji_fanu.png}", CnName = "发怒" }; _Items.Add(emogi);
                    emogi = new Emogi() { Drawable = "emoji_ganga", Contents = "{emoji_ganga.png}", CnName = "尴尬" }; _Items.Add(emogi);
                    emogi = new Emogi() { Drawable = "emoji_ganmao", Contents = "{emoji_ganmao.png}", CnName = "感冒" }; _Items.Add(emogi);
                    emogi = new Emogi() { Drawable = "emoji_huaixiao", Contents = "{emoji_huaixiao.png}", CnName = "坏笑" }; _Items.Add(emogi);
                    emogi = new Emogi() { Drawable = "emoji_jinya", Contents = "{emoji_jinya.png}", CnName = "惊讶" }; _Items.Add(emogi);
                    emogi = new Emogi() { Drawable = "emoji_jiyan", Contents = "{emoji_jiyan.png}", CnName = "挤眼" }; _Items.Add(emogi);
                    emogi = new Emogi() { Drawable = "emoji_kaixin", Contents = "{emoji_kaixin.png}", CnName = "开心" }; _Items.Add(emogi);
                    emogi = new Emogi() { Drawable = "emoji_kouzhao", Contents = "{emoji_kouzhao.png}", CnName = "口罩" }; _Items.Add(emogi);
                    emogi = new Emogi() { Drawable = "emoji_ku", Contents = "{emoji_ku.png}", CnName = "哭" }; _Items.Add(emogi);
                    emogi = new Emogi() { Drawable = "emoji_kuxiao", Contents = "{emoji_kuxiao.png}", CnName = "哭笑" }; _Items.Add(emogi);
                    emogi = new Emogi() { Drawable = "emoji_lengmo", Contents = "{emoji_lengmo.png}", CnName = "冷漠" }; _Items.Add(emogi);
                    emogi = new Emogi() { Drawable = "emoji_liulei", Contents = "{emoji_liulei.png}", CnName = "流泪" }; _Items.Add(emogi);
                    emogi = new Emogi() { Drawable = "emoji_mowang", Contents = "{emoji_mowang.png}", CnName = "魔王" }; _Items.Add(emogi);
                    emogi = new Emogi() { Drawable = "emoji_piezui", Contents = "{emoji_piezui.png}", CnName = "撇嘴" }; _Items.Add(emogi);
                    emogi = new Emogi() { Drawable = "emoji_se", Contents = "{emoji_se.png}", CnName = "色" }; _Items.Add(emogi);
                    emogi = new Emogi() { Drawable = "emoji_shuijiao", Contents = "{emoji_shuijiao.png}", CnName = "睡觉" }; _Items.Add(emogi);
                    emogi = new Emogi() { Drawable = "emoji_tianshi", Contents = "{emoji_tianshi.png}", CnName = "天使" }; _Items.Add(emogi);
                    emogi = new Emogi() { Drawable = "emoji_tiaopi", Contents = "{emoji_tiaopi.png}", CnName = "调皮" }; _Items.Add(emogi);
                    emogi = new Emogi() { Drawable = "emoji_tu", Contents = "{emoji_tu.png}", CnName = "吐" }; _Items.Add(emogi);
                    emogi = new Emogi() { Drawable = "emoji_tusetou", Contents = "{emoji_tusetou.png}", CnName = "吐舌头" }; _Items.Add(emogi);
                    emogi = new Emogi() { Drawable = "emoji_weixiao", Contents = "{emoji_weixiao.png}", CnName = "微笑" }; _Items.Add(emogi);
                    emogi = new Emogi() { Drawable = "emoji_yiwen", Contents = "{emoji_yiwen.png}", CnName = "疑问" }; _Items.Add(emogi);
                    emogi = new Emogi() { Drawable = "emoji_yun", Contents = "{emoji_yun.png}", CnName = "晕" }; _Items.Add(emogi);
                    emogi = new Emogi() { Drawable = "emoji_zhongdu", Contents = "{emoji_zhongdu.png}", CnName = "中毒" }; _Items.Add(emogi);
                    emogi = new Emogi() { Drawable = "emoji_zhoumei", Contents = "{emoji_zhoumei.png}", CnName = "皱眉" }; _Items.Add(emogi);
                }
                return _Items;
            }
        }
    }
    public class IGroup
    {
        /// <summary>
        /// Raw JSON array of groups, kept so that Items can deserialize it only when it is first
        /// needed.
        /// </summary>
        readonly string ListGroup;
        List<Group> _Items = null;

        public IGroup(string ListGroup)
        {
            this.ListGroup = ListGroup;
        }

        public List<Group> Items
        {
            get
            {
                if (_Items == null)
                {
                    // Runs only on the first read. Every later read returns this same list, so
                    // edits made to its groups stay on this instance.
                    _Items = JsonConvert.DeserializeObject<List<Group>>(ListGroup);
                }
                return _Items;
            }
        }
    }
    public class IFriend
    {        
        /// <summary>
        /// Raw JSON array of friends. ItemsSort deserializes it again each time it runs.
        /// </summary>
        readonly string ListFriend;
        List<Friend> _Items = null;        

        public IFriend(string ListFriend)
        {
            this.ListFriend = ListFriend;            
        }

        public List<Friend> Items
        {
            get
            {
                if (_Items == null)
                {
                    // Deserializing here gives fresh Friend objects and recomputes every Name and
                    // FirstChar. ItemsSort depends on this when it drops the cache.
                    _Items = JsonConvert.DeserializeObject<List<Friend>>(ListFriend);
                    foreach (var item in _Items)
                    {                        
                        // The display name falls back in order: CnName beats NickName, which beats
                        // UserNo. A null or empty NickName or CnName counts as absent.
                        item.Name = item.UserNo;
                        if (!string.IsNullOrEmpty(item.NickName))
                        {
                            item.Name = item.NickName;
                        }
                        if (!string.IsNullOrEmpty(item.CnName))
                        {
                            item.Name = item.CnName;
                        }                                                                        
                        // The index letter is the upper-cased first character of the name's
                        // pinyin, which NPinyin builds with the system default encoding. If the
                        // pinyin starts with 'b', upper-casing gives 'B', which is in the set and
                        // is kept; a leading digit such as '7' is not in the set, so the friend
                        // gets '#'.
                        var PinyinName = Pinyin.GetPinyin(item.Name, System.Text.Encoding.Default);
                        // Letters[0] throws when the name, and so its pinyin, is empty.
                        var Letters = PinyinName.ToUpper().ToCharArray();                        
                        if ("ABCDEFGHIJKLMNOPQRSTUVWXYZ#".Contains(Letters[0]))
                        {
                            item.FirstChar = Letters[0];
                        }
                        else
                        {
                            item.FirstChar = '#';
                        }
                    }                    
                }
                return _Items;
            }
        }

        /// <summary>
        /// Returns the friends grouped by index letter, A to Z and then '#'. Within a letter they
        /// keep their input order. Only the first friend of each letter keeps its letter; the rest
        /// get '*', meaning no section header. Each call starts from freshly loaded friends.
        /// </summary>
        public List<Friend> ItemsSort()
        {
            // Dropping the cache makes the next Items read deserialize again, so '*' markers
            // written by an earlier call can't stop friends from matching their letter. Afterwards
            // Items holds the new objects, with this call's markers on them.
            _Items = null;
            var ItemsNew = new List<Friend>(); 
            foreach (var C in "ABCDEFGHIJKLMNOPQRSTUVWXYZ#".ToCharArray())
            {                
                var FirstItem = true;
                // Items is cached after its first read, so all 27 passes walk the same list. After
                // a fresh load each FirstChar is one of the 27 characters, so each friend is added
                // exactly once, and a friend turned into '*' is never matched again.
                foreach (var item in Items)
                {
                    if (item.FirstChar == C)
                    {
                        if (FirstItem)
                        {
                            FirstItem = false;
                        }
                        else
                        {
                            // For Amy, Ann and Bob with letters A, A and B, the result is Amy 'A',
                            // Ann '*', Bob 'B'.
                            item.FirstChar = '*';
                        }
                        ItemsNew.Add(item);                     
                    }
                }
            }
            return ItemsNew;
        }

    }
    public class IConversation
    {
        /// <summary>
        /// The current user's id. It builds the conversationstate_ key, and group members are
        /// matched against it by AllUser_GUID.
        /// </summary>
        readonly int Uid;
        readonly List<Temp> tempItems;
        readonly List<Friend> friendItems;
        readonly List<Group> groupItems;        
        List<Conversation> _Items = null;

        public IConversation(int Uid, List<Friend> friendItems, List<Group> groupItems, List<Temp> tempItems)
        {
            this.Uid = Uid;
            // The lists are stored by reference and read on the first Items call. Changes made to
            // them after _Items is built don't show up on this instance.
            this.friendItems = friendItems;
            this.groupItems = groupItems;
            this.tempItems = tempItems;
        }

        public List<Conversation> Items
        {
            get
            {
                if (_Items == null)
                {
                    _Items = new List<Conversation>();
                    //1:1
                    foreach (var item in friendItems)
                    {

                        // An empty ConversationInfo is parsed as an empty object, so it has no
                        // keys and the friend is left out.
                        var ConversationInfo = JObject.Parse(item.ConversationInfo == string.Empty ? "{}" : item.ConversationInfo);
                        // A friend is listed only when its info holds conversationstate_ followed
                        // by Uid (e.g. conversationstate_42 for Uid 42) and that value converts to
                        // true.
                        if (ConversationInfo.ContainsKey("conversationstate_" + Uid.ToString()) && Convert.ToBoolean(ConversationInfo["conversationstate_" + Uid.ToString()]))
                        {
                            var SinglePhoto = new List<Photo>() { new Photo { PhotoSrc = item.PhotoSrc } };
                            // MessageType 0 marks a friend, 1 a group and 2 a temp contact. UNRead
                            // starts at 0 for every kind, and the contents stay empty unless the
                            // info supplies them.
                            var conversation = new Conversation { KeyGUID = item.Friend_GUID, MessageType = 0, PhotoSrcs = SinglePhoto, LastConversationContents = string.Empty, LastConversationTime = item.ConversationLastTime, UNRead = 0 };
                            // The name follows the same fallback as IFriend.Items: UserNo, then a
                            // non-empty NickName, then a non-empty CnName.
                            conversation.Name = item.UserNo;
                            if (!string.IsNullOrEmpty(item.NickName))
                            {
                                conversation.Name = item.NickName;
                            }
                            if (!string.IsNullOrEmpty(item.CnName))
                            {
                                conversation.Name = item.CnName;
                            }
                            if (ConversationInfo.ContainsKey("lastconversationcontents"))
                            {
                                conversation.LastConversationContents = ConversationInfo["lastconversationcontents"].ToString();
                            }
                            _Items.Add(conversation);
                        }
                    }
                    //1:n                    
                    foreach (var item in groupItems)
                    {
                        // Groups don't use a conversationstate key. Instead the user must be a
                        // member with State 0, and a group the user doesn't belong to is skipped.
                        var groupPerson = item.GroupPersons.Find(person => person.AllUser_GUID == Uid);
                        if (groupPerson != null && groupPerson.State == 0)
                        {
                            var ConversationInfo = JObject.Parse(item.ConversationInfo == string.Empty ? "{}" : item.ConversationInfo);
                            var MultiPhoto = new List<Photo>();
                            // Collects the photos of at most the first four members with State 0,
                            // in list order. The loop still runs to the end but adds nothing once
                            // four are collected.
                            for (var I = 0; I < item.GroupPersons.Count; I++)
                            {
                                if (MultiPhoto.Count < 4 && item.GroupPersons[I].State == 0)
                                {                                    
                                    MultiPhoto.Add(new Photo { PhotoSrc = item.GroupPersons[I].PhotoSrc });
                                }
                            }                            
                            // The name stays "Underfind" only when Group_Name is empty.
                            var conversation = new Conversation { KeyGUID = item.Group_GUID, MessageType = 1, PhotoSrcs = MultiPhoto, LastConversationContents = string.Empty, LastConversationTime = item.ConversationLastTime, UNRead = 0, Name = "Underfind" };
                            if (item.BaseInfo.Group_Name != string.Empty)
                            {
                                conversation.Name = item.BaseInfo.Group_Name;
                            }
                            if (ConversationInfo.ContainsKey("lastconversationcontents"))
                            {
                                conversation.LastConversationContents = ConversationInfo["lastconversationcontents"].ToString();
                            }
                            _Items.Add(conversation);
                        }
                    }
                    foreach (var item in tempItems)
                    {
                        var ConversationInfo = JObject.Parse(item.ConversationInfo == string.Empty ? "{}" : item.ConversationInfo);
                        if (ConversationInfo.ContainsKey("conversationstate_" + Uid.ToString()) && Convert.ToBoolean(ConversationInfo["conversationstate_" + Uid.ToString()]))
                        {
                            // Temp contacts have no photo of their own. Sex 0 picks the women
                            // avatar drawable and any other value picks the men avatar.
                            var SinglePhoto = new List<Photo>() { new Photo { PhotoSrc = item.BaseInfo.Sex == 0 ? "@drawable/im_avatar_women" : "@drawable/im_avatar_men" } };
                            var conversation = new Conversation { KeyGUID = item.Temp_GUID, MessageType = 2, PhotoSrcs = SinglePhoto, LastConversationContents = string.Empty, LastConversationTime = item.ConversationLastTime, UNRead = 0 };
                            conversation.Name = "Underfind";
                            if (item.BaseInfo.Name != string.Empty)
                            {
                                // A non-empty name gets the 访客 prefix and a space, e.g. a name X
                                // becomes "访客 X".
                                conversation.Name = "访客 " + item.BaseInfo.Name;
                            }
                            if (ConversationInfo.ContainsKey("lastconversationcontents"))
                            {
                                conversation.LastConversationContents = ConversationInfo["lastconversationcontents"].ToString();
                            }
                            _Items.Add(conversation);
                        }
                    }
                }
                return _Items;
            }
        }

        public List<Conversation> ItemsSort()
        {
            // Sorts the cached list in place, newest LastConversationTime first. List.Sort is not
            // stable, so entries with equal times may come out in either order.
            Items.Sort((L, R) => L.LastConversationTime == R.LastConversationTime ? 0 : L.LastConversationTime > R.LastConversationTime ? -1 : 1);            
            // Returns the cached list itself, so Items also reads in sorted order afterwards.
            return Items;
        }
    }
    public class ITemp
    {
        readonly string ListTemp;
        List<Temp> _Items = null;

        public ITemp(string ListTemp)
        {
            this.ListTemp = ListTemp;
        }

        public List<Temp> Items
        {
            get
            {
                if (_Items == null)
                {
                    // Same lazy, one-time deserialization as IGroup.Items: later reads return this
                    // list unchanged.
                    _Items = JsonConvert.DeserializeObject<List<Temp>>(ListTemp);
                }
                return _Items;
            }
        }

    }
}
