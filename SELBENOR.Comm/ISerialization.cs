/*
 * Converts server JSON for local use. The friend, group and visitor lists become JSON array text,
 * and a profile becomes a JObject with lowercase property names.
 */
using System.Reflection;
using Newtonsoft.Json.Linq;
using SELBENOR.Model;

namespace SELBENOR.Comm
{
    /// <summary>
    /// 接口数据转换
    /// </summary>
    public class ISerialization
    {
        public static string ListFriend(JToken data)
        {
            return List(data);
        }

        public static string ListGroup(JToken data)
        {
            return List(data);
        }

        public static string ListTemp(JToken data)
        {
            return List(data);
        }

        /// <summary>
        /// 数组原样返回，单个对象包成一项的数组，空为 "[]"
        /// </summary>
        private static string List(JToken data)
        {
            if (data == null || data.Type == JTokenType.Null)
            {
                return "[]";
            }
            if (data.Type == JTokenType.Array)
            {
                return data.ToString();
            }
            // Example: {"id":1} becomes [{"id":1}]; a missing or null token gives "[]".
            return new JArray(data).ToString();
        }

        /// <summary>
        /// 用户资料转为小写键名的对象
        /// </summary>
        public static JObject JObjectUserInfomationToLower(UserInfomation userInfomation)
        {
            JObject result = new JObject();
            foreach (PropertyInfo property in typeof(UserInfomation).GetProperties())
            {
                // NickName becomes nickname, and a null value is stored as an empty string, so
                // every property key is present.
                result[property.Name.ToLower()] = JToken.FromObject(property.GetValue(userInfomation) ?? string.Empty);
            }
            return result;
        }
    }
}
