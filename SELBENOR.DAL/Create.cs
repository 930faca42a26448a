/*
 * Creates and drops SQLite tables in two kinds of database: one shared "comm" database holding the
 * AllUser table, and one database per user id holding ConversationMessage. Each method opens its
 * own connection from the DBPath template, does one table operation and disposes the connection.
 * AddAll and DropAll are the entry points that run every operation of their class.
 */
using System;

namespace SELBENOR.DAL
{
    /// <summary>
    /// 创建a
    /// </summary>
    public class ICreateComm
    {
        public ICreateComm()
        {

        }

        public void AddAll()
        {
            AddAllUser();
        }

        public SQLite.CreateTableResult AddAllUser()
        {
            // Formatting the path with the fixed "comm" argument makes every comm operation hit
            // the same database file.
            using (var conn = new SQLite.SQLiteConnection(string.Format(Config.ValueString.DBPath, "comm"), true))
            {
                // CreateTable reports whether the table was newly created or migrated to match the
                // model.
                return conn.CreateTable<Model.AllUser>();
            }
        }
    }

    /// <summary>
    /// 删除a
    /// </summary>
    public class IDeleteComm
    {
        public IDeleteComm()
        {

        }

        public void DropAll()
        {
            DropAllUser();
        }


        public TypeCode DropAllUser()
        {
            using (var conn = new SQLite.SQLiteConnection(string.Format(Config.ValueString.DBPath, "comm"), true))
            {
                // GetTypeCode on the returned int yields Int32 whatever the count, so callers
                // learn only that the drop did not throw.
                return conn.DropTable<Model.AllUser>().GetTypeCode();
            }
        }
    }

    /// <summary>
    /// 删除u
    /// </summary>
    public class IDeleteUser
    {
        /// <summary>
        /// Set once at construction, this id picks the database file for every call.
        /// </summary>
        readonly int uid;

        public IDeleteUser(int uid)
        {
            this.uid = uid;
        }

        public void DropAll()
        {
            DropConversationMessage();
        }

        public TypeCode DropConversationMessage()
        {
            // Putting the uid into the path template gives each user a separate database file.
            using (var conn = new SQLite.SQLiteConnection(string.Format(Config.ValueString.DBPath, this.uid), true))
            {
                return conn.DropTable<Model.ConversationMessage>().GetTypeCode();
            }
        }
    }/// <summary>
     /// 创建u
     /// </summary>
    public class ICreateUser
    {
        readonly int uid;

        public ICreateUser(int uid)
        {
            this.uid = uid;
        }

        public void AddAll()
        {
            AddConversationMessage();
        }

        public SQLite.CreateTableResult AddConversationMessage()
        {
            using (var conn = new SQLite.SQLiteConnection(string.Format(Config.ValueString.DBPath, this.uid), true))
            {
                return conn.CreateTable<Model.ConversationMessage>();
            }
        }
    }
}
