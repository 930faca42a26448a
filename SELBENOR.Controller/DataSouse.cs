/*
 * Holds the app's session data and its shared socket. JSON strings in static properties are parsed
 * into per-instance JObjects and model lists the first time each getter is read, and those results
 * are reused until a setter replaces them. The conversation list is built from the user id and the
 * friend, group and temp lists, so reading it pulls in all of those. Static members keep a single
 * socket and message buffers shared by every instance, and messages go out as UTF-8 JSON text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using SELBENOR.Data;
using SELBENOR.Model;
using Android.Util;
using Newtonsoft.Json.Linq;

namespace SELBENOR.Controller
{
    public class DataSouse
    {
        /// <summary>
        /// -1 means "not read yet", so a stored uid that really is -1 is read again from
        /// JObjectOpenid on every access.
        /// </summary>
        private int _uid = -1;
        public int Uid
        {
            get
            {
                // DictOpenid must already hold JSON with a "uid" key, because this read is what
                // triggers parsing it.
                if (_uid == -1) _uid = Convert.ToInt32(JObjectOpenid["uid"]);
                return _uid;
            }
        }
        private int _cid = -1;
        public int Cid
        {
            get
            {
                if (_cid == -1) _cid = Convert.ToInt32(JObjectOpenid["cid"]);
                return _cid;
            }
        }

        public static string Token { get; set; }

        /// <summary>
        /// Parsed at most once per instance, so a later change to DictOpenid is not seen by an
        /// instance that has already parsed it.
        /// </summary>
        private JObject _JObjectOpenid = null;
        public JObject JObjectOpenid
        {
            get
            {
                if (_JObjectOpenid == null)
                    _JObjectOpenid = JObject.Parse(DictOpenid);
                return _JObjectOpenid;
            }
        }
        public static string DictOpenid { get; set; }

        private JObject _JObjectUserInfomation = null;
        public JObject JObjectUserInfomation
        {
            get
            {
                if (_JObjectUserInfomation == null)
                    _JObjectUserInfomation = JObject.Parse(DictUserInfomation);
                return _JObjectUserInfomation;
            }
        }
        public static string DictUserInfomation { get; set; }

        private JObject _JObjectTemp = null;
        public JObject JObjectTemp
        {
            get
            {
                if (_JObjectTemp == null)
                    _JObjectTemp = JObject.Parse(ListTemp);
                return _JObjectTemp;
            }
        }

        private JObject _JObjectFriend = null;
        public JObject JObjectFriend
        {
            get
            {
                if (_JObjectFriend == null)
                    _JObjectFriend = JObject.Parse(ListFriend);
                return _JObjectFriend;
            }
        }
        public static string ListFriend { get; set; }

        /// <summary>
        /// The setter replaces the cached list, and setting it to null makes the next read rebuild
        /// the list from ListFriend through IFriend.ItemsSort.
        /// </summary>
        private List<Friend> _friendItems = null;
        public List<Friend> FriendItems
        {
            get
            {
                if (_friendItems == null)
                {
                    _friendItems = new IFriend(ListFriend).ItemsSort();
                }
                return _friendItems;
            }
            set { _friendItems = value; }
        }

        private JObject _JObjectGroup = null;
        public JObject JObjectGroup
        {
            get
            {
                if (_JObjectGroup == null)
                    _JObjectGroup = JObject.Parse(ListGroup);
                return _JObjectGroup;
            }
        }
        public static string ListGroup { get; set; }

        private List<Group> _groupItems = null;
        public List<Group> GroupItems
        {
            get
            {
                if (_groupItems == null)
                {
                    _groupItems = new IGroup(ListGroup).Items;
                }
                return _groupItems;
            }
            set { _groupItems = value; }
        }

        public static string ListTemp { get; set; }

        private List<Temp> _tempItems = null;
        public List<Temp> TempItems
        {
            get
            {
                if (_tempItems == null)
                {
                    _tempItems = new ITemp(ListTemp).Items;
                }
                return _tempItems;
            }
            set { _tempItems = value; }
        }

        private List<Conversation> _conversationItems = null;
        public List<Conversation> ConversationItems
        {
            get
            {
                if (_conversationItems == null)
                {
                    // Reading this parses DictOpenid, ListFriend, ListGroup and ListTemp if they
                    // are not cached yet. Once built, it keeps its contents even if those lists
                    // are later replaced.
                    _conversationItems = new IConversation(Uid, FriendItems, GroupItems, TempItems).ItemsSort();
                }
                return _conversationItems;
            }
            set { _conversationItems = value; }
        }

        private DisplayMetrics _dm = null;
        public DisplayMetrics dm
        {
            get
            {
                if (_dm == null)
                    _dm = new DisplayMetrics();
                return _dm;
            }
        }
        /// <summary>
        /// Multiplies by density and truncates toward zero. With density 1.5, 10 dp gives 15 px and
        /// 3 dp gives 4.5, which becomes 4.
        /// </summary>
        public int PX(int dp)
        {
            return (int)(dm.Density * dp);
        }

        /// <summary>
        /// Set just before each send on a connected socket, even if that send then throws.
        /// </summary>
        public static DateTime pingTime = DateTime.Now;
        public static JObject objSend = new JObject();
        public static bool socketClose = false;
        public static Socket socket = null;
        public static List<ConversationMessage> GetMessage = new List<ConversationMessage>();
        public static List<ActivityMessage> GetActivityMessage = new List<ActivityMessage>();
        public static List<IActivity> listActivity = new List<IActivity>();

        /// <summary>
        /// Returns true only when the socket is non-null, connected and Send does not throw. When
        /// it is not connected, nothing is sent and the result is false. On any exception the
        /// shared socket is set to null, so every later send returns false until another socket is
        /// assigned.
        /// </summary>
        public static bool SocketSend(JObject objSend)
        {
            try
            {
                if (socket != null && socket.Connected)
                {
                    pingTime = DateTime.Now;
                    // The whole JSON text is sent with no length prefix or delimiter.
                    byte[] bytes = Encoding.UTF8.GetBytes(objSend.ToString());
                    socket.Send(bytes);
                    return true;
                }
            }
            catch (Exception)
            {
                socket = null;
            }
            return false;
        }
        public static void SendMessage(int uid, int messagetype, string relation_guid, string contents)
        {
            // Replaces the static objSend with a fresh envelope, and each call gets a new
            // message_guid.
            objSend = new JObject
            {
                { "user_guid", uid },
                { "operate", "sendmessage" },
                { "equipment", 2 },
                { "messagetype", messagetype },
                { "message_guid", Guid.NewGuid().ToString() },
                { "from", "client" }
            };
            // The target guid and the text are nested under the "data" key of the envelope.
            JObject data = new JObject
            {
                { "relation_guid", relation_guid },
                { "contents", contents }
            };
            objSend["data"] = data;
            // The bool from SocketSend is discarded, so callers are not told whether the send
            // failed.
            SocketSend(objSend);
        }
    }
}
