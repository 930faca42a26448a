// Stand-in for the chat service (HTTP API + TCP message server) that DaltaVo talks to; not part of the app.
// The message server's requests (from TCP clients and stdin lines) and the pushes they cause.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace ChatService;

public sealed partial class ChatServer
{
    static readonly string[] HistoryOps = { "historymessagefriend", "historymessagegroup", "historymessagetemp" };

    /// <summary>One request from connection c (the gate is held); a failure answers {state:false, operate, msg} to c.</summary>
    void Process(JObject req, Conn c)
    {
        string op = Str(req["operate"]), user = Str(req["user_guid"]);
        if (user == string.Empty) user = c.User ?? string.Empty;
        int type = Int(req["messagetype"]);
        string rel = Str(req["relation_guid"]);
        GroupRec group = store.Group(Str(req["group_guid"]));
        string error;
        try
        {
            error = op switch
            {
                "conn" => Connect(user, c),
                "ping" => Reply(c, new JObject { ["state"] = true, ["operate"] = "ping" }),
                "historymessagefriend" or "historymessagegroup" or "historymessagetemp" => History(user, Array.IndexOf(HistoryOps, op), c),
                "receivehistorymessagefriend" or "receivehistorymessagegroup" or "receivehistorymessagetemp" or "receivemessage" => Receive(Str(req["messagereceive_guid"])),
                "sendmessage" => SendMessage(user, type, req["data"] as JObject),
                "warn" => Warn(user, type, rel, c),
                "addchildaccount" => ChildPush(user, Str(req["target_guid"])),
                "groupcreate" => GroupCreate(user, req["data"] as JObject),
                "groupuseradd" => GroupUserAdd(user, group, req["data"] as JArray),
                "groupuserdel" => GroupUserDel(user, group, req["data"] as JArray),
                "delconversation" => DelConversation(user, type, rel, c),
                _ => "未知操作"
            };
        }
        catch (Exception)
        {
            error = "请求无效";
        }
        if (error != null) c.Send(Fail(op, error));
    }

    static JObject Fail(string op, string msg) => new JObject { ["state"] = false, ["operate"] = op, ["msg"] = msg };

    static string Reply(Conn c, JObject o)
    {
        c.Send(o);
        return null;
    }

    static int Int(JToken t) => int.TryParse(Str(t), out int i) ? i : -1;

    /// <summary>Sends o to each connection of a party: its TCP connection and its stdin pseudo-connection.</summary>
    void Deliver(string party, JObject o)
    {
        online.GetValueOrDefault(party)?.Send(o);
        consoles.GetValueOrDefault(party)?.Send(o);
    }

    /// <summary>Delivers to the user, and to the requester too when it is not one of the user's connections.</summary>
    string Answer(string user, JObject o, Conn c)
    {
        Deliver(user, o);
        return online.GetValueOrDefault(user) == c || consoles.GetValueOrDefault(user) == c ? null : Reply(c, o);
    }

    /// <summary>Registers a TCP connection as the user's (or visitor's); an older one gets exit and no more pushes; its client closes it.</summary>
    string Connect(string user, Conn c)
    {
        if (store.User(user) == null && store.Temp(user) == null) return "用户不存在";
        Conn old = online.GetValueOrDefault(user);
        if (c.Tcp != null && old != c)
        {
            old?.Send(new JObject { ["state"] = true, ["operate"] = "exit", ["msg"] = "账号在其他设备登录" });
            online[user] = c;
            c.User = user;
        }
        return Reply(c, new JObject { ["state"] = true, ["operate"] = "conn" });
    }

    static JObject MessageJson(Message m, Receipt r, string op) => new JObject
    {
        ["state"] = true,
        ["operate"] = op,
        ["messagereceive_guid"] = r.Guid,
        ["user_guid"] = Id(m.Sender),
        ["messagetype"] = m.MessageType,
        ["time"] = m.Time.ToString("yyyy-MM-dd HH:mm:ss"),
        ["relation_guid"] = m.Relation,
        ["data"] = new JObject { ["relation_guid"] = m.Relation, ["contents"] = m.Contents }
    };

    /// <summary>historymessagefriend: every unreceived message of the user, each as historymessage friend/group/temp by type; the other two only their type.</summary>
    string History(string user, int kind, Conn c)
    {
        foreach (Message m in store.Messages.Where(m => m.MessageType >= 0 && m.MessageType <= 2 && (kind == 0 || kind == m.MessageType)).OrderBy(m => m.Time))
        {
            m.Receipts.Where(r => r.Party == user && !r.Received).ToList().ForEach(r => c.Send(MessageJson(m, r, HistoryOps[m.MessageType])));
        }
        return null;
    }

    /// <summary>Matched on the receipt guid only: a receivemessage echoes the push, whose user_guid is the sender.</summary>
    string Receive(string guid)
    {
        Receipt r = store.Messages.SelectMany(m => m.Receipts).FirstOrDefault(x => x.Guid == guid);
        if (r == null) return "消息不存在";
        r.Received = true;
        return null;
    }

    /// <summary>Stores the message, one receipt per party, and pushes it to every online party, sender included.</summary>
    string SendMessage(string user, int type, JObject data)
    {
        string rel = Str(data?["relation_guid"]);
        Relation relation;
        var parties = new List<string>();
        if (type == 0 && store.Friend(rel) is Friendship f && f.Has(user))
        {
            relation = f;
            parties.AddRange(new[] { f.Adder.ToString(), f.Confirmer.ToString() });
        }
        else if (type == 1 && store.Group(rel) is GroupRec g && g.Active(user))
        {
            relation = g;
            parties.AddRange(g.Persons.Where(p => p.State == 0).Select(p => p.Uid.ToString()));
        }
        else if (type == 2 && store.Temp(rel) is Visitor t && (t.Guid == user || t.Has(user)))
        {
            relation = t;
            parties.Add(t.Guid);
            parties.AddRange(t.Users.Select(u => u.ToString()));
        }
        else
        {
            return "会话不存在或无权发送";
        }
        var m = new Message { Guid = System.Guid.NewGuid().ToString(), Sender = user, Relation = rel, Contents = Str(data["contents"]), MessageType = type, Time = DateTime.Now };
        store.Messages.Add(m);
        relation.ConversationInfo["lastconversationcontents"] = m.Contents;
        relation.ConversationLastTime = m.Time;
        foreach (string p in parties.Distinct())
        {
            if (type != 1 && store.User(p) != null) relation.ConversationInfo["conversationstate_" + p] = true;
            var r = new Receipt { Guid = System.Guid.NewGuid().ToString(), Party = p };
            m.Receipts.Add(r);
            Deliver(p, MessageJson(m, r, "sendmessage"));
        }
        return null;
    }

    /// <summary>Flips the user's mute flag (present "0" = muted, absent = unmuted); warn_state 1 unmuted, 0 muted.</summary>
    string Warn(string user, int type, string rel, Conn c)
    {
        JObject config = null;
        string key = "warn_" + user;
        if (type == 0 && store.Friend(rel) is Friendship f && f.Has(user))
        {
            config = f.Config;
        }
        else if (type == 2 && store.Temp(rel) is Visitor t && t.Has(user))
        {
            config = t.Config;
        }
        else if (type == 1 && store.Groups.Find(x => x.Guid == rel || x.Persons.Any(p => p.Guid == rel))?.Of(user) is Person p)
        {
            config = p.Config;
            key = "warn";
            rel = p.Guid;
        }
        if (config == null) return "会话不存在";
        bool muted = !config.Remove(key);
        if (muted) config[key] = "0";
        return Answer(user, new JObject { ["state"] = true, ["operate"] = "warn", ["messagetype"] = type, ["relation_guid"] = rel, ["warn_state"] = muted ? 0 : 1 }, c);
    }

    string ChildPush(string user, string target)
    {
        Friendship f = store.Friends.Find(x => x.Has(user) && x.Has(target) && user != target);
        if (f == null) return "好友不存在";
        Deliver(user, Push("addchildaccount", user, f.Guid));
        Deliver(target, Push("addchildaccount", user, f.Guid));
        return null;
    }

    JObject GroupPush(string op, string user, GroupRec g, JArray data)
    {
        var o = new JObject { ["state"] = true, ["operate"] = op, ["user_guid"] = Id(user), ["group_guid"] = g.Guid };
        if (data == null) return o;
        o["messagetype"] = 1;
        o["time"] = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
        o["data"] = data;
        return o;
    }

    /// <summary>Adds the user to the group, or takes a removed member back.</summary>
    Person AddPerson(GroupRec g, string user)
    {
        Person p = g.Of(user);
        if (p == null) g.Persons.Add(p = new Person { Guid = System.Guid.NewGuid().ToString(), Uid = int.Parse(user), CreateTime = DateTime.Now });
        p.State = 0;
        return p;
    }

    /// <summary>data {group_name, users:[ids]}: a group of the requester and those users.</summary>
    string GroupCreate(string user, JObject data)
    {
        var members = new List<string> { user };
        members.AddRange((data?["users"] as JArray ?? new JArray()).Select(Str));
        members = members.Distinct().ToList();
        if (members.Any(m => store.User(m) == null)) return "用户不存在";
        string name = Str(data?["group_name"]);
        var g = new GroupRec
        {
            Guid = System.Guid.NewGuid().ToString(), Creater = int.Parse(user), CreateTime = DateTime.Now, ConversationLastTime = DateTime.Now,
            Name = name != string.Empty ? name : string.Join("、", members.Select(m => store.User(m).Display))
        };
        members.ForEach(m => AddPerson(g, m).IsManager = m == user);
        store.Groups.Add(g);
        members.ForEach(m => Deliver(m, GroupPush("groupcreate", user, g, null)));
        return null;
    }

    /// <summary>data [{user_guid}]: adds them; pushed to all members, the new ones included.</summary>
    string GroupUserAdd(string user, GroupRec g, JArray data)
    {
        if (g == null || !g.Active(user)) return "群组不存在或你不在群中";
        List<string> added = (data ?? new JArray()).Select(x => Str(x["user_guid"])).Distinct().ToList();
        if (added.Count == 0 || added.Any(a => store.User(a) == null)) return "用户不存在";
        added.ForEach(a => AddPerson(g, a));
        var list = new JArray(added.Select(a => new JObject { ["user_guid"] = Id(a) }));
        g.Persons.Where(p => p.State == 0).ToList().ForEach(p => Deliver(p.Uid.ToString(), GroupPush("groupuseradd", user, g, list)));
        return null;
    }

    /// <summary>data [{groupperson_guid}]: sets their State 1; pushed to all members, the removed ones included.</summary>
    string GroupUserDel(string user, GroupRec g, JArray data)
    {
        if (g == null || !g.Active(user)) return "群组不存在或你不在群中";
        List<string> gone = (data ?? new JArray()).Select(x => Str(x["groupperson_guid"])).Distinct().ToList();
        if (gone.Count == 0 || gone.Any(x => g.Persons.All(p => p.Guid != x))) return "群成员不存在";
        List<Person> told = g.Persons.Where(p => p.State == 0).ToList();
        g.Persons.Where(p => gone.Contains(p.Guid)).ToList().ForEach(p => p.State = 1);
        var list = new JArray(gone.Select(x => new JObject { ["groupperson_guid"] = x }));
        told.ForEach(p => Deliver(p.Uid.ToString(), GroupPush("groupuserdel", user, g, list)));
        return null;
    }

    /// <summary>Hides a friend (0) or visitor (2) conversation from the user's list.</summary>
    string DelConversation(string user, int type, string rel, Conn c)
    {
        Relation relation = null;
        if (type == 0 && store.Friend(rel) is Friendship f && f.Has(user)) relation = f;
        if (type == 2 && store.Temp(rel) is Visitor t && t.Has(user)) relation = t;
        if (relation == null) return "会话不存在";
        relation.ConversationInfo["conversationstate_" + user] = false;
        return Answer(user, new JObject { ["state"] = true, ["operate"] = "delconversation", ["messagetype"] = type, ["relation_guid"] = rel }, c);
    }
}
