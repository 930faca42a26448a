/*
 * Exercises the library layer directly, without screens: table creation and dropping, the AllUser
 * and ConversationMessage business classes over SQLite, friend sorting, conversation lists built
 * from the static JSON in DataSouse, time labels, socket framing in IBuffer and the ISerialization
 * shapes. Each test gets a fresh temporary folder from the constructor, and the helpers open their
 * own connections to check what the library left behind. DBPath, the DataSouse lists and the
 * DataSouse socket are static, so the assembly turns off parallel test runs to keep one test's
 * setup from overwriting another's.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SELBENOR.Comm;
using SELBENOR.Config;
using SELBENOR.Controller;
using SELBENOR.DAL;
using SELBENOR.Data;
using SELBENOR.Model;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DaltaVo.Tests
{
    public class LibraryTests
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so each test writes its databases into its
        /// own empty folder.
        /// </summary>
        public LibraryTests()
        {
            string folder = Path.Combine(Path.GetTempPath(), "daltavo-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            // The {0} placeholder takes the database name: "comm" for the shared tables, or a user
            // id such as "7" for that user's tables, giving files like comm.db3 and 7.db3.
            ValueString.DBPath = Path.Combine(folder, "{0}.db3");
        }

        /// <summary>
        /// Counts a table's columns through a separate connection. A table that does not exist has
        /// no column rows, so 0 means the table is absent.
        /// </summary>
        static int Columns(string db, string table)
        {
            using (var conn = new SQLite.SQLiteConnection(string.Format(ValueString.DBPath, db)))
            {
                return conn.GetTableInfo(table).Count;
            }
        }

        /// <summary>Connections still open on the database file (Linux: the process's file handles on it).</summary>
        static int OpenHandles(string db)
        {
            // The fd links resolve to absolute paths, so the configured path is made absolute
            // before comparing; this only works where /proc/self/fd exists.
            string file = Path.GetFullPath(string.Format(ValueString.DBPath, db));
            return Directory.GetFiles("/proc/self/fd").Count(fd => new FileInfo(fd).LinkTarget == file);
        }

        [Fact]
        public void CreateAndDropTables()
        {
            new ICreateComm().AddAll();
            new ICreateUser(7).AddAll();
            Assert.True(Columns("comm", "AllUser") > 0);
            Assert.True(Columns("7", "ConversationMessage") > 0);
            new IDeleteComm().DropAll();
            new IDeleteUser(7).DropAll();
            // After DropAll, both tables must be gone from their files, not just emptied.
            Assert.Equal(0, Columns("comm", "AllUser"));
            Assert.Equal(0, Columns("7", "ConversationMessage"));
        }

        [Fact]
        public void AllUserRows()
        {
            new ICreateComm().AddAll();
            var bll = new SELBENOR.BLL.AllUser();
            bll.Insert(new AllUser { AllUser_GUID = 1, UserNo = "a", UpdateTime = DateTime.Now.AddDays(-1) });
            bll.Insert(new AllUser { AllUser_GUID = 2, UserNo = "b", UpdateTime = DateTime.Now });
            Assert.False(bll.Exists(3));
            var one = bll.GetModel(1);
            one.UserNo = "a2";
            // Row 1 is moved a day ahead of row 2, yet Table() is still expected in 1, 2 order.
            one.UpdateTime = DateTime.Now.AddDays(1);
            bll.Update(one);
            Assert.Equal(new[] { 1, 2 }, bll.Table().Select(u => u.AllUser_GUID).ToArray());
            Assert.Equal("a2", bll.Query("SELECT * FROM AllUser WHERE AllUser_GUID=?", 1).Single().UserNo);
            // Delete returns the number of rows removed: 1 here, for the one existing key.
            Assert.Equal(1, bll.Delete(1));
            Assert.False(bll.Exists(1));
            Assert.True(bll.Exists(2));
            // Only the connection of Table()'s deferred query may stay open.
            Assert.True(OpenHandles("comm") <= 1);
        }

        [Fact]
        public void ConversationMessageRows()
        {
            new ICreateUser(5).AddAll();
            var bll = new SELBENOR.BLL.ConversationMessage(5);
            bll.Insert(new ConversationMessage { MessageReceive_GUID = "m1", Relation_GUID = "r1", Contents = "a" });
            bll.Insert(new ConversationMessage { MessageReceive_GUID = "m2", Relation_GUID = "r1", Contents = "b" });
            bll.Insert(new ConversationMessage { MessageReceive_GUID = "m3", Relation_GUID = "r2", Contents = "c" });
            var m1 = bll.GetModel("m1");
            m1.Contents = "a2";
            bll.Update(m1);
            Assert.Equal("a2", bll.GetModel("m1").Contents);
            Assert.False(bll.Exists("m9"));
            Assert.Equal(2, bll.Query("SELECT * FROM ConversationMessage WHERE Relation_GUID=?", "r1").Count);
            // DeleteAll takes a Relation_GUID and removes every message of that conversation, here
            // m1 and m2, leaving only m3 of r2.
            bll.DeleteAll("r1");
            Assert.Equal(new[] { "m3" }, bll.Table().ToList().Select(m => m.MessageReceive_GUID).ToArray());
            Assert.Equal(1, bll.Delete("m3"));
            Assert.Empty(bll.Table().ToList());
            Assert.True(OpenHandles("5") <= 2);
        }

        /// <summary>
        /// Serializes a Friend whose Friend_GUID equals its UserNo, so each entry is identified by
        /// the user number passed in.
        /// </summary>
        static string FriendJson(string userNo, string nickName, string cnName)
        {
            return JsonConvert.SerializeObject(new Friend { UserNo = userNo, NickName = nickName, CnName = cnName, Friend_GUID = userNo });
        }

        [Fact]
        public void FriendsSortByIndexLetter()
        {
            // The six entries cover the name fallbacks: CnName wins when set, else NickName, else
            // UserNo. So u4 shows under its CnName despite a nickname, and u5, with both names
            // null, shows as u5.
            string list = "[" + string.Join(",", FriendJson("9lives", "", ""), FriendJson("u1", "", "张三"), FriendJson("u2", "Amy", ""), FriendJson("u3", "Zed", ""), FriendJson("u4", "Bob", "阿里"), FriendJson("u5", null, null)) + "]";
            var friends = new IFriend(list);
            var items = friends.ItemsSort();
            // Items are sorted by index letter. Chinese names file under their pinyin initial
            // (u4's CnName under A, u1's under Z), and a name starting with a digit goes last.
            Assert.Equal(new[] { "Amy", "阿里", "u5", "张三", "Zed", "9lives" }, items.Select(f => f.Name).ToArray());
            // Only the first item of each letter group carries the letter and the rest get '*': A
            // for u2, '*' for u4 in the same A group, U for u5, Z for u1, '*' for u3 and '#' for
            // 9lives.
            Assert.Equal("A*UZ*#", new string(items.Select(f => f.FirstChar).ToArray()));
            // A second ItemsSort call on the same IFriend must give the same marks.
            Assert.Equal("A*UZ*#", new string(friends.ItemsSort().Select(f => f.FirstChar).ToArray()));
        }

        /// <summary>
        /// Builds a ConversationInfo with a per-user flag keyed "conversationstate_" plus the user
        /// id, and the last message text.
        /// </summary>
        static JObject Info(int uid, bool shown)
        {
            return new JObject { { "conversationstate_" + uid, shown }, { "lastconversationcontents", "hi" } };
        }

        [Fact]
        public void ConversationsFromStaticLists()
        {
            // The uid 1 here matches the key that Info(1, …) writes.
            DataSouse.DictOpenid = "{\"uid\":1,\"cid\":9}";
            var now = DateTime.Now;
            DataSouse.ListFriend = JsonConvert.SerializeObject(new[] {
                new Friend { Friend_GUID = "f1", UserNo = "u2", NickName = "", CnName = "李四", PhotoSrc = "", ConversationInfo = Info(1, true).ToString(), ConversationLastTime = now.AddMinutes(-3) },
                new Friend { Friend_GUID = "f2", UserNo = "u3", NickName = "", CnName = "", ConversationInfo = Info(1, false).ToString() } });
            var persons = Enumerable.Range(1, 6).Select(i => new GroupChildPerson { AllUser_GUID = i, PhotoSrc = "p" + i, State = i == 2 ? 1 : 0 }).ToList();
            DataSouse.ListGroup = JsonConvert.SerializeObject(new[] {
                new Group { Group_GUID = "g1", BaseInfo = new GroupChildBaseInfo { Group_Name = "群" }, ConversationInfo = "", GroupPersons = persons, ConversationLastTime = now.AddMinutes(-1) },
                new Group { Group_GUID = "g2", BaseInfo = new GroupChildBaseInfo(), ConversationInfo = "", GroupPersons = persons.Skip(1).ToList() } });
            DataSouse.ListTemp = JsonConvert.SerializeObject(new[] {
                new Temp { Temp_GUID = "t1", BaseInfo = new TempChildBaseInfo { Name = "小红", Sex = 0 }, ConversationInfo = Info(1, true).ToString(), ConversationLastTime = now },
                new Temp { Temp_GUID = "t2", BaseInfo = new TempChildBaseInfo { Name = "x" }, ConversationInfo = "" } });
            var souse = new DataSouse();
            var items = souse.ConversationItems;
            // f2, whose flag is false, is absent, and so are t2 and g2. The other three come
            // newest first by ConversationLastTime: t1 now, g1 a minute ago, f1 three minutes ago.
            Assert.Equal(new[] { "t1", "g1", "f1" }, items.Select(c => c.KeyGUID).ToArray());
            Assert.Equal("访客 小红", items[0].Name);
            // A temp visitor's name gets a prefix, and Sex 0 selects the women's avatar resource.
            Assert.Equal("@drawable/im_avatar_women", items[0].PhotoSrcs[0].PhotoSrc);
            // Members are listed in order, with person 2 (State 1) left out and the list cut at
            // four photos, so p6 is dropped.
            Assert.Equal(new[] { "p1", "p3", "p4", "p5" }, items[1].PhotoSrcs.Select(p => p.PhotoSrc).ToArray());
            Assert.Equal("李四", items[2].Name);
            // The last contents come from the friend's ConversationInfo JSON, which is "hi" from
            // Info.
            Assert.Equal("hi", items[2].LastConversationContents);
        }

        [Fact]
        public void DataSouseSendsOverSocket()
        {
            DataSouse.DictOpenid = "{\"uid\":12,\"cid\":34}";
            var souse = new DataSouse();
            Assert.Equal(12, souse.Uid);
            Assert.Equal(34, souse.Cid);
            souse.dm.Density = 2.75f;
            // PX scales by density and drops the fraction: 10 × 2.75 = 27.5 gives 27.
            Assert.Equal(27, souse.PX(10));
            DataSouse.socket = null;
            // With no socket, SocketSend reports failure by returning false.
            Assert.False(DataSouse.SocketSend(new JObject()));

            // Port 0 lets the system choose a free port. The static DataSouse.socket is then
            // connected to it, so SendMessage has a live peer.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            DataSouse.socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            DataSouse.socket.Connect((IPEndPoint)listener.LocalEndpoint);
            using (var peer = listener.AcceptSocket())
            {
                // SendMessage takes the uid, message type, relation GUID and contents and writes
                // one JSON object, which the peer reads back with IBuffer.Read.
                DataSouse.SendMessage(12, 2, "t1", "你好");
                var sent = JObject.Parse(IBuffer.Read(peer));
                Assert.Equal("sendmessage", sent["operate"].ToString());
                Assert.Equal(2, (int)sent["messagetype"]);
                Assert.Equal("t1", sent["data"]["relation_guid"].ToString());
                Assert.Equal("你好", sent["data"]["contents"].ToString());
            }
            // The static socket is closed and cleared so later tests do not reuse a connection to
            // this listener.
            DataSouse.socket.Close();
            DataSouse.socket = null;
            listener.Stop();
        }

        [Fact]
        public void TimeLabels()
        {
            // Fixing the hour at 10 keeps today and yesterday clear of midnight for the minute
            // offsets below.
            DateTime today = DateTime.Today.AddHours(10);
            DateTime yesterday = today.AddDays(-1);
            DateTime older = new DateTime(today.Year - 1, 3, 4, 5, 6, 0);
            var items = new[] { older, yesterday, yesterday.AddMinutes(5), today, today.AddMinutes(6) }
                .Select(t => new ConversationMessage { Time = t }).ToList();
            // Labels depend on the message's day and on the gap to the previous message: yesterday
            // plus 5 minutes gets an empty label, while today plus 6 minutes still gets its own.
            var labels = ITime.GenerateTimeString(items).Select(m => m.TimeString).ToArray();
            // A previous year shows the full date, yesterday gets a prefix before the time, and
            // today shows only the time.
            Assert.Equal(older.ToString("yyyy-MM-dd HH:mm"), labels[0]);
            Assert.Equal("昨天 " + yesterday.ToString("HH:mm"), labels[1]);
            Assert.Equal(string.Empty, labels[2]);
            Assert.Equal(today.ToString("HH:mm"), labels[3]);
            Assert.Equal(today.AddMinutes(6).ToString("HH:mm"), labels[4]);
            // Two days back must stay within the current year, or it would take the full-date
            // format instead of MM-dd.
            if (today.DayOfYear > 2)
            {
                var earlier = ITime.GenerateTimeString(new List<ConversationMessage> { new ConversationMessage { Time = today.AddDays(-2) } });
                Assert.Equal(today.AddDays(-2).ToString("MM-dd HH:mm"), earlier[0].TimeString);
            }
        }

        [Fact]
        public void BufferSplitsObjects()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            using (var client = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp))
            {
                client.Connect((IPEndPoint)listener.LocalEndpoint);
                using (var peer = listener.AcceptSocket())
                {
                    // One send carries two whole objects and the start of a third. The second
                    // object's string value holds }{ and an escaped quote, which must not end the
                    // object.
                    peer.Send(Encoding.UTF8.GetBytes("{\"a\":1}{\"b\":\"x}{\\\"\"}{\"c\":"));
                    Assert.Equal("{\"a\":1}", IBuffer.Read(client));
                    // Braces inside a JSON string do not count, so this object ends only at its
                    // final brace.
                    Assert.Equal("{\"b\":\"x}{\\\"\"}", IBuffer.Read(client));
                    peer.Send(Encoding.UTF8.GetBytes("{\"d\":\"中\"}}"));
                    // The unfinished {"c": is kept between reads and joined with the next send,
                    // including a multi-byte character, into one object.
                    Assert.Equal("{\"c\":{\"d\":\"中\"}}", IBuffer.Read(client));
                    peer.Shutdown(SocketShutdown.Send);
                    // Once the peer stops sending, Read throws rather than returning a partial
                    // result.
                    Assert.ThrowsAny<Exception>(() => IBuffer.Read(client));
                }
            }
            listener.Stop();
        }

        [Fact]
        public void SerializationShapes()
        {
            // null becomes an empty array, a single object is wrapped into a one-element array,
            // and an array passes through with its two items.
            Assert.Equal("[]", ISerialization.ListFriend(null));
            Assert.Single(JArray.Parse(ISerialization.ListGroup(JObject.Parse("{\"a\":1}"))));
            Assert.Equal(2, JArray.Parse(ISerialization.ListTemp(JArray.Parse("[{},{}]"))).Count);
            // Property names are lower-cased, so UserNo is read back as "userno".
            var lower = ISerialization.JObjectUserInfomationToLower(new UserInfomation { UserNo = "u", Sex = 1 });
            Assert.Equal("u", lower["userno"].ToString());
            Assert.Equal(1, (int)lower["sex"]);
        }
    }
}
