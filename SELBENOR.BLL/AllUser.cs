/*
 * Wraps the shared "comm" SQLite database for AllUser rows, with insert, update, lookup, existence
 * check, listing, raw query and delete by the integer key. Each method takes one static lock and
 * opens a fresh connection through Db, so calls from any instance run one at a time and no
 * connection state carries between them.
 */
using SQLite;
using System.Collections.Generic;
using System.Linq;

using SELBENOR.Model;
using SELBENOR.Config;

namespace SELBENOR.BLL
{
    /// <summary>
    /// 用户表
    /// </summary>
    public class AllUser
    {
        public AllUser()
        { }
        /// <summary>
        /// Builds a new connection on every read by filling the DBPath template with "comm". The
        /// true argument makes the library store DateTime values as ticks.
        /// </summary>
        private SQLiteConnection Db { get { return new SQLiteConnection(string.Format(ValueString.DBPath, "comm"), true); } }
        private static readonly object locker = new object();

        #region  BasicMethod

        /// <summary>
        /// 增加一条数据
        /// </summary>
        public int Insert(SELBENOR.Model.AllUser mm_AllUser)
        {
            // One lock for every instance; each call opens its own connection and disposes it.
            lock (locker)
            {
                using (var db = Db)
                {
                    // Returns the number of rows the library added.
                    return db.Insert(mm_AllUser);
                }
            }
        }


        /// <summary>
        /// 更新一条数据
        /// </summary>
        public int Update(SELBENOR.Model.AllUser mm_AllUser)
        {
            lock (locker)
            {
                using (var db = Db)
                {
                    // Matches the row by the model's primary key and returns 0 when no row has
                    // that key.
                    return db.Update(mm_AllUser);
                }
            }
        }


        /// <summary>
        /// 得到一个对象实体
        /// </summary>
        public SELBENOR.Model.AllUser GetModel(int AllUser_GUID)
        {
            lock (locker)
            {
                using (var db = Db)
                {
                    // Get throws when no row has this key, whereas Exists below uses Find, which
                    // returns null instead.
                    return db.Get<SELBENOR.Model.AllUser>(AllUser_GUID);
                }
            }
        }

        /// <summary>
        /// 是否存在该记录
        /// </summary>
        public bool Exists(int AllUser_GUID)
        {
            lock (locker)
            {
                using (var db = Db)
                {
                    return db.Find<SELBENOR.Model.AllUser>(AllUser_GUID) != null;
                }
            }
        }

        /// <summary>
        /// 获得数据列表
        /// </summary>
        public TableQuery<SELBENOR.Model.AllUser> Table()
        {
            lock (locker)
            {
                using (Db)
                {
                    // Sorted descending by UpdateTime, so the most recently changed users come
                    // first.
                    return Db.Table<SELBENOR.Model.AllUser>().OrderByDescending(item => item.UpdateTime);
                }
            }
        }

        /// <summary>
        /// 查询
        /// </summary>
        public List<SELBENOR.Model.AllUser> Query(string Query, int AllUser_GUID)
        {
            lock (locker)
            {
                using (var db = Db)
                {
                    // Binds AllUser_GUID to the ? placeholder in the caller's SQL and maps the
                    // result columns onto AllUser by name.
                    return db.Query<SELBENOR.Model.AllUser>(Query, AllUser_GUID);
                }
            }
        }

        #endregion  BasicMethod

        #region  ExtensionMethod

        /// <summary>
        /// 删除一条数据
        /// </summary>
        public int Delete(int AllUser_GUID)
        {
            lock (locker)
            {
                using (var db = Db)
                {
                    // Deletes by primary key and returns the count removed, which is 0 if the key
                    // is absent.
                    return db.Delete<SELBENOR.Model.AllUser>(AllUser_GUID);
                }
            }
        }
        #endregion  ExtensionMethod
    }
}
