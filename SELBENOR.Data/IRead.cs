/*
 * Wraps remote HTTP endpoints as static calls. Each builds a GET URL and returns the response body
 * as a string through Get.StringAsync. Every value the caller passes in is escaped with
 * Uri.EscapeDataString before it is added to the query. The Update methods go further: they fetch
 * one friend, group or temp record, check the response's state flag, reshape its data through
 * ISerialization and return the first deserialized item, or null.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using SELBENOR.Comm;
using SELBENOR.Model;
using SELBENOR.Net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace SELBENOR.Data
{
    public class IRead
    {
        public static Task<string> TokenLogin(string UserNo, string Password)
        {
            // The user number and password are sent as escaped query parameters, and the response
            // string is returned without parsing.
            return Get.StringAsync("https://api.chatservice.example/gettokenlogin?appkey=YOUR_APP_KEY&appid=2&u=" + Uri.EscapeDataString(UserNo) + "&p=" + Uri.EscapeDataString(Password));
        }

        public static Task<string> Openid(string Token)
        {
            return Get.StringAsync("https://api.chatservice.example/getopenid?appkey=YOUR_APP_KEY&token=" + Uri.EscapeDataString(Token));
        }

        public static Task<string> GetUserInfomation(string Token)
        {
            return Get.StringAsync("https://api.chatservice.example/getuserinfomation?appkey=YOUR_APP_KEY&token=" + Uri.EscapeDataString(Token));
        }

        public static Task<string> OperateUserInfomation(string Token, string DataJson)
        {
            // The caller's JSON payload is escaped whole into a single query parameter.
            return Get.StringAsync("https://api.chatservice.example/operateuserinfomation?appkey=YOUR_APP_KEY&token=" + Uri.EscapeDataString(Token) + "&datajson=" + Uri.EscapeDataString(DataJson));
        }

        public static Task<string> GetFriend(string Token, string ThisFriend_GUID)
        {
            return Get.StringAsync("https://api.chatservice.example/getfriend?appkey=YOUR_APP_KEY&token=" + Uri.EscapeDataString(Token) + "&friend_guid=" + Uri.EscapeDataString(ThisFriend_GUID));
        }

        public static async Task<Friend> UpdateFriendAsync(string Token, string ThisFriend_GUID)
        {
            var JsonFriend = await GetFriend(Token, ThisFriend_GUID);
            // Gives null for a null response, for a false or missing state, and for an empty data
            // list. A missing key reads as null, which Convert.ToBoolean turns into false.
            if (JsonFriend != null)
            {
                var JObjectFriend = JObject.Parse(JsonFriend);
                if (Convert.ToBoolean(JObjectFriend["state"]))
                {
                    // data is first turned back into a JSON list string by
                    // ISerialization.ListFriend and then deserialized. Only the first friend is
                    // returned.
                    var itemsFriend = JsonConvert.DeserializeObject<List<Friend>>(ISerialization.ListFriend(JObjectFriend["data"]));
                    if (itemsFriend.Count > 0)
                    {
                        return itemsFriend[0];
                    }
                }
            }
            return null;
        }

        public static Task<string> GetGroup(string Token, string ThisGroup_GUID)
        {
            return Get.StringAsync("https://api.chatservice.example/getgroup?appkey=YOUR_APP_KEY&token=" + Uri.EscapeDataString(Token) + "&group_guid=" + Uri.EscapeDataString(ThisGroup_GUID));
        }

        public static async Task<Group> UpdateGroupAsync(string Token, string ThisGroup_GUID)
        {
            // Takes the same steps and has the same null cases as UpdateFriendAsync, reshaping
            // through ISerialization.ListGroup.
            var JsonGroup = await GetGroup(Token, ThisGroup_GUID);
            if (JsonGroup != null)
            {
                var JObjectGroup = JObject.Parse(JsonGroup);
                if (Convert.ToBoolean(JObjectGroup["state"]))
                {
                    var itemsGroup = JsonConvert.DeserializeObject<List<Group>>(ISerialization.ListGroup(JObjectGroup["data"]));
                    if (itemsGroup.Count > 0)
                    {
                        return itemsGroup[0];
                    }
                }
            }
            return null;
        }

        public static Task<string> GetTemp(string Token, string ThisTemp_GUID)
        {
            return Get.StringAsync("https://api.chatservice.example/gettemp?appkey=YOUR_APP_KEY&token=" + Uri.EscapeDataString(Token) + "&temp_guid=" + Uri.EscapeDataString(ThisTemp_GUID));
        }

        public static async Task<Temp> UpdateTempAsync(string Token, string ThisTemp_GUID)
        {
            // Takes the same steps and has the same null cases as UpdateFriendAsync, reshaping
            // through ISerialization.ListTemp.
            var JsonTemp = await GetTemp(Token, ThisTemp_GUID);
            if (JsonTemp != null)
            {
                var JObjectTemp = JObject.Parse(JsonTemp);
                if (Convert.ToBoolean(JObjectTemp["state"]))
                {
                    var itemsTemp = JsonConvert.DeserializeObject<List<Temp>>(ISerialization.ListTemp(JObjectTemp["data"]));
                    if (itemsTemp.Count > 0)
                    {
                        return itemsTemp[0];
                    }
                }
            }
            return null;
        }

        public static Task<string> SendCodeAsync(string userno)
        {
            // Unlike the other calls, this request carries neither an app key nor a token.
            return Get.StringAsync("https://api.chatservice.example/sendcode?userno=" + Uri.EscapeDataString(userno));
        }

        public static Task<string> AddChildAccount(string Token, string userno)
        {
            return Get.StringAsync("https://api.chatservice.example/addchildaccount?appkey=YOUR_APP_KEY&token=" + Uri.EscapeDataString(Token) + "&userno=" + Uri.EscapeDataString(userno));
        }

        public static Task<string> GetVersion()
        {
            // The v parameter is the local time in yyyyMMddHHmmss form, so calls made in different
            // seconds request different URLs.
            return Get.StringAsync("https://software.chatservice.example/bee/android/version.json?v=" + DateTime.Now.ToString("yyyyMMddHHmmss"));
        }

    }
}
