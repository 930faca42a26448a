// Stand-in for the chat service (HTTP API + TCP message server) that DaltaVo talks to; not part of the app.
// The data kept in memory (loaded from chatservice.seed.json) and the JSON shapes the app deserializes.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ChatService;

internal sealed class User
{
    public int Uid, Cid, Sex = -1;
    public string UserNo, Password, Name, CnName, NickName, Signature, Tel, Email, PhotoSrc;

    public string Display => !string.IsNullOrEmpty(CnName) ? CnName : !string.IsNullOrEmpty(NickName) ? NickName : UserNo;
}

/// <summary>Something to talk in: a friendship, a group or a visitor.</summary>
internal abstract class Relation
{
    public string Guid;
    public JObject ConversationInfo = new JObject(), Config = new JObject();
    public DateTime ConversationLastTime, CreateTime;
}

internal sealed class Friendship : Relation
{
    public int Adder, Confirmer;
    public string State = "0";

    public bool Has(string uid) => uid == Adder.ToString() || uid == Confirmer.ToString();
    public string Other(string uid) => (uid == Adder.ToString() ? Confirmer : Adder).ToString();
}

internal sealed class Person
{
    public string Guid;
    public int Uid, State;
    public bool IsManager;
    public JObject Config = new JObject();
    public DateTime CreateTime;
}

internal sealed class GroupRec : Relation
{
    public string Name;
    public int Creater;
    public List<Person> Persons = new List<Person>();

    public Person Of(string uid) => Persons.Find(p => p.Uid.ToString() == uid);
    public bool Active(string uid) => Of(uid)?.State == 0;
}

internal sealed class Visitor : Relation
{
    public List<int> Users = new List<int>();
    public JObject BaseInfo = new JObject();

    public bool Has(string uid) => Users.Any(u => u.ToString() == uid);
}

internal sealed class Receipt
{
    public string Guid, Party;
    public bool Received;
}

internal sealed class Message
{
    public string Guid, Sender, Relation, Contents;
    public int MessageType;
    public DateTime Time;
    public List<Receipt> Receipts = new List<Receipt>();
}

internal sealed class Store
{
    public List<User> Users = new List<User>();
    public List<Friendship> Friends = new List<Friendship>();
    public List<GroupRec> Groups = new List<GroupRec>();
    public List<Visitor> Temps = new List<Visitor>();
    public List<Message> Messages = new List<Message>();

    public static Store Load(string path) => JsonConvert.DeserializeObject<Store>(System.IO.File.ReadAllText(path));

    public User User(string id) => Users.Find(u => u.Uid.ToString() == id);
    public Friendship Friend(string guid) => Friends.Find(f => f.Guid == guid);
    public GroupRec Group(string guid) => Groups.Find(g => g.Guid == guid);
    public Visitor Temp(string guid) => Temps.Find(t => t.Guid == guid);

    static string S(string s) => s ?? string.Empty;
    static string J(JObject o) => o.ToString(Formatting.None);

    /// <summary>getuserinfomation: the profile with lower-case keys.</summary>
    public static JObject Info(User u)
    {
        var o = new JObject { ["state"] = true };
        foreach (JProperty p in Profile(u).Properties().Skip(1))
        {
            o[p.Name.ToLowerInvariant()] = p.Value;
        }
        o["name"] = string.IsNullOrEmpty(u.Name) ? u.Display : u.Name;
        return o;
    }

    static JObject Profile(User u) => new JObject
    {
        ["AllUser_GUID"] = u.Uid,
        ["UserNo"] = S(u.UserNo),
        ["Name"] = S(u.Display),
        ["CnName"] = S(u.CnName),
        ["NickName"] = S(u.NickName),
        ["Sex"] = u.Sex,
        ["Signature"] = S(u.Signature),
        ["Tel"] = S(u.Tel),
        ["Email"] = S(u.Email),
        ["PhotoSrc"] = S(u.PhotoSrc)
    };

    /// <summary>Friendship f as user me sees it: the other user's profile plus the friendship.</summary>
    public JObject FriendJson(Friendship f, string me)
    {
        JObject o = Profile(User(f.Other(me)));
        o["Friend_GUID"] = f.Guid;
        o["Adder_GUID"] = f.Adder;
        o["Confirmer_GUID"] = f.Confirmer;
        o["ConversationInfo"] = J(f.ConversationInfo);
        o["Config"] = J(f.Config);
        o["ConversationLastTime"] = f.ConversationLastTime;
        o["State"] = S(f.State);
        return o;
    }

    public JObject GroupJson(GroupRec g)
    {
        var persons = new JArray();
        foreach (Person p in g.Persons)
        {
            JObject o = Profile(User(p.Uid.ToString()));
            o["GroupPerson_GUID"] = p.Guid;
            o["Group_GUID"] = g.Guid;
            o["BaseInfo"] = string.Empty;
            o["IsManager"] = p.IsManager;
            o["Config"] = J(p.Config);
            o["CreateTime"] = p.CreateTime;
            o["State"] = p.State;
            persons.Add(o);
        }
        return new JObject
        {
            ["Group_GUID"] = g.Guid,
            ["BaseInfo"] = new JObject { ["Group_Name"] = S(g.Name) },
            ["Resource"] = string.Empty,
            ["Creater"] = g.Creater,
            ["Config"] = J(g.Config),
            ["CreateTime"] = g.CreateTime,
            ["ConversationInfo"] = J(g.ConversationInfo),
            ["ConversationLastTime"] = g.ConversationLastTime,
            ["State"] = 0,
            ["GroupPersons"] = persons
        };
    }

    /// <summary>The seed gives every BaseInfo field (strings, Sex a number).</summary>
    public static JObject TempJson(Visitor t) => new JObject
    {
        ["Temp_GUID"] = t.Guid,
        ["BaseInfo"] = t.BaseInfo.DeepClone(),
        ["Config"] = J(t.Config),
        ["CreateTime"] = t.CreateTime,
        ["ConversationInfo"] = J(t.ConversationInfo),
        ["ConversationLastTime"] = t.ConversationLastTime
    };
}
