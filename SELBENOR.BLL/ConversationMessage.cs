/*
 * Stores each user's chat messages in that user's own SQLite database, chosen by the uid passed to
 * the constructor. It offers insert, update, lookup, listing, raw query and delete by the string
 * message key. A static lock serializes calls across all instances and users, and each call opens
 * and disposes its own connection. DeleteAll combines Query and Delete to clear every message tied
 * to one Relation_GUID.
 */
using SQLite;
using System.Collections.Generic;

using SELBENOR.Model;
using SELBENOR.Config;

namespace SELBENOR.BLL
{
    /// <summary>
    /// 会话列表每个人的聊天记录
    /// </summary>
    public class ConversationMessage
    {
        private readonly int uid;
        public ConversationMessage(int uid)
        {
            this.uid = uid;
        }
        /// <summary>
        /// Fills the DBPath template with uid, so instances for uid 7 and uid 8 open different
        /// database files. A new connection is made on every read.
        /// </summary>
        private SQLiteConnection Db { get { return new SQLiteConnection(string.Format(ValueString.DBPath, uid), true); } }
        /// <summary>
        /// Static, so it is shared even between instances for different users.
        /// </summary>
        private static readonly object locker = new object();

        #region  BasicMethod

        /// <summary>
        /// 增加一条数据
        /// </summary>
        public int Insert(SELBENOR.Model.ConversationMessage mm_ConversationMessage)
        {
            lock (locker)
            {
                using (var db = Db)
                {
                    return db.Insert(mm_ConversationMessage);
                }
            }
        }


        /// <summary>
        /// 更新一条数据
        /// </summary>
        public int Update(SELBENOR.Model.ConversationMessage mm_ConversationMessage)
        {
            lock (locker)
            {
                using (var db = Db)
                {
                    return db.Update(mm_ConversationMessage);
                }
            }
        }


        /// <summary>
        /// 得到一个对象实体
        /// </summary>
        public SELBENOR.Model.ConversationMessage GetModel(string MessageReceive_GUID)
        {
            lock (locker)
            {
                using (var db = Db)
                {
                    // Throws when no message has this key. Use Exists for a check that doesn't
                    // throw.
                    return db.Get<SELBENOR.Model.ConversationMessage>(MessageReceive_GUID);
                }
            }
        }

        /// <summary>
        /// 是否存在该记录
        /// </summary>
        public bool Exists(object MessageReceive_GUID)
        {
            lock (locker)
            {
                using (var db = Db)
                {
                    // Find returns null rather than throwing when nothing matches.
                    return db.Find<SELBENOR.Model.ConversationMessage>(MessageReceive_GUID) != null;
                }
            }
        }

        /// <summary>
        /// 获得数据列表
        /// </summary>
        public TableQuery<SELBENOR.Model.ConversationMessage> Table()
        {
            lock (locker)
            {
                using (Db)
                {
                    return Db.Table<SELBENOR.Model.ConversationMessage>();
                }
            }
        }

        /// <summary>
        /// 查询
        /// </summary>
        public List<SELBENOR.Model.ConversationMessage> Query(string Query, string Relation_GUID)
        {
            lock (locker)
            {
                using (var db = Db)
                {
                    // Relation_GUID is bound to the ? placeholder in the supplied SQL.
                    return db.Query<SELBENOR.Model.ConversationMessage>(Query, Relation_GUID);
                }
            }
        }

        #endregion  BasicMethod

        #region  ExtensionMethod

        /// <summary>
        /// 删除一条数据
        /// </summary>
        public int Delete(string MessageReceive_GUID)
        {
            lock (locker)
            {
                using (var db = Db)
                {
                    return db.Delete<SELBENOR.Model.ConversationMessage>(MessageReceive_GUID);
                }
            }
        }

        #region SQL

        public void DeleteAll(string KeyGUID)
        {
            // Loads every message linked to KeyGUID, then removes each one by MessageReceive_GUID.
            // With no match, the loop does nothing.
            var lstOld = Query("SELECT * FROM ConversationMessage WHERE Relation_GUID=?", KeyGUID);
            foreach (var oldMsg in lstOld)
            {
                // Each Delete takes the lock and opens its own connection, so three matching
                // messages mean three separate connections.
                Delete(oldMsg.MessageReceive_GUID);
            }
        }

        #endregion

        #endregion  ExtensionMethod
    }
}
