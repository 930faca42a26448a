/*
 * Opens a TCP connection to ValueIPAddress.ServiceIP on port 10001, announces the user with a
 * "conn" message, then reads JSON frames in a loop and dispatches each by its "operate" value to
 * an IRecord built for that frame. After a successful handling step it often sends an
 * acknowledgement back on the same socket. The socket is the shared static DataSouse.socket, and
 * progress texts go into the shared DataSouse.GetActivityMessage list under a lock on that list. A
 * timed-out connect or any exception, including one thrown inside the read loop, leads to a
 * delayed recursive ConnAsync call, unless DataSouse.socketClose is set.
 */
using SELBENOR.BLL;
using SELBENOR.Comm;
using SELBENOR.Config;
using SELBENOR.Controller;
using SELBENOR.DAL;
using SELBENOR.Model;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace DaltaVo
{
    public class ISocket
    {
        /// <summary>
        /// souse supplies the Uid and Cid placed in outgoing messages, and contextWrapper is handed
        /// to every IRecord created while receiving.
        /// </summary>
        DataSouse souse;
        Android.Content.ContextWrapper contextWrapper;
        public ISocket(DataSouse souse, Android.Content.ContextWrapper contextWrapper)
        {
            this.souse = souse;
            this.contextWrapper = contextWrapper;
        }
        /// <summary>
        /// 异步连接
        /// </summary>
        /// <returns></returns>
        public async Task ConnAsync()
        {
            try
            {
                // Every status write in this class locks the list object itself before adding to
                // it.
                lock (DataSouse.GetActivityMessage)
                {
                    DataSouse.GetActivityMessage.Add(new ActivityMessage { Message = "正在连接" });
                }
                // A fresh socket is made on every attempt, so a retry never reuses one that has
                // already failed; the previous one is closed first.
                DataSouse.socket?.Close();
                DataSouse.socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                // BeginConnect together with WaitOne(1000) caps each connect attempt at about one
                // second. WaitOne's result is ignored, and IsCompleted decides the branch instead.
                IAsyncResult connResult = DataSouse.socket.BeginConnect(new IPEndPoint(ValueIPAddress.ServiceIP, 10001), null, null);
                connResult.AsyncWaitHandle.WaitOne(1000);
                if (connResult.IsCompleted == true)
                {
                    // A refused connect completes too: EndConnect throws it into the reconnect below.
                    DataSouse.socket.EndConnect(connResult);
                    lock (DataSouse.GetActivityMessage)
                    {
                        DataSouse.GetActivityMessage.Add(new ActivityMessage { Message = "小蜜蜂数字渔塘" });
                    }
                    // The values equipment 2 and from "client" are repeated in each message that
                    // this class builds below.
                    JObject objSend = new JObject
                    {
                        { "user_guid", souse.Uid },
                        { "member_guid", souse.Cid },
                        { "operate", "conn" },
                        { "equipment", 2 },
                        { "from", "client" }
                    };
                    DataSouse.SocketSend(objSend);
                    //异步读数据
                    await ReceiveAsync();
                }
                else
                {
                    lock (DataSouse.GetActivityMessage)
                    {
                        DataSouse.GetActivityMessage.Add(new ActivityMessage { Message = "等待连接" });
                    }
                    // Each timed-out attempt waits one second and calls ConnAsync again. The retry
                    // is recursive, so each retry adds another level of awaiting calls.
                    await Task.Delay(1000);
                    await ConnAsync();
                }
            }
            catch (Exception ex)
            {
                // When socketClose is set, the exception is dropped and ConnAsync returns, which
                // ends the retry chain.
                if (!DataSouse.socketClose)
                {
                    Console.Write(ex.Message);
                    // The two one-second delays make a reconnect after an error start about two
                    // seconds after the failure, with the "等待重连" status shown between them.
                    await Task.Delay(1000);
                    lock (DataSouse.GetActivityMessage)
                    {
                        DataSouse.GetActivityMessage.Add(new ActivityMessage { Message = "等待重连" });
                    }
                    await Task.Delay(1000);
                    await ConnAsync();
                }
            }

        }
        /// <summary>
        /// 异步接收Socket消息
        /// </summary>
        /// <returns></returns>
        async Task ReceiveAsync()
        {
            while (true)
            {
                // Each pass reads one buffer from the shared socket and expects it to hold exactly
                // one JSON object.
                string buffer = IBuffer.Read(DataSouse.socket);
                // Text that is not valid JSON makes Newtonsoft throw here, which ends the loop and
                // triggers a reconnect through ConnAsync's catch.
                JObject objRecv = JsonConvert.DeserializeObject<JObject>(buffer);
                // A frame without "operate" makes the indexer return null, so ToString throws and
                // the connection is restarted.
                string operate = objRecv["operate"].ToString();
                // A missing "state" token converts to false, so such a frame takes the else branch
                // and shows its "msg" text instead.
                if (Convert.ToBoolean(objRecv["state"]) == true)
                {
                    // A new IRecord wraps each frame, and its handlers work on that frame's data.
                    IRecord record = new IRecord(souse, objRecv, contextWrapper);
                    // Operate values not listed here match no case and are skipped silently.
                    switch (operate)
                    {
                        // The server's reply to the "conn" announcement triggers the first
                        // request, which asks for friend history with messagetype 0.
                        case "conn":
                            JObject objSend = new JObject();
                            objSend.Add("user_guid", souse.Uid);
                            objSend.Add("operate", "historymessagefriend");
                            objSend.Add("equipment", 2);
                            objSend.Add("messagetype", 0);
                            objSend.Add("from", "client");
                            DataSouse.SocketSend(objSend);
                            break;
                        // The three history cases differ only in operate name and messagetype: 0
                        // for friend, 1 for group and 2 for temp. Each acknowledges with the
                        // frame's messagereceive_guid, but only when OperateAsync returns true.
                        // The status is reset to the idle title either way.
                        case "historymessagefriend"://收取历史消息中[好友]
                            lock (DataSouse.GetActivityMessage)
                            {
                                DataSouse.GetActivityMessage.Add(new ActivityMessage { Message = "收取中" });
                            }
                            if (await record.OperateAsync())
                            {
                                JObject objSend2 = new JObject
                                {
                                    { "user_guid", souse.Uid },
                                    { "operate", "receivehistorymessagefriend" },
                                    { "equipment", 2 },
                                    { "messagetype", 0 },
                                    { "messagereceive_guid", objRecv["messagereceive_guid"].ToString() },
                                    { "from", "client" }
                                };
                                DataSouse.SocketSend(objSend2);
                            }
                            lock (DataSouse.GetActivityMessage)
                            {
                                DataSouse.GetActivityMessage.Add(new ActivityMessage { Message = "小蜜蜂数字渔塘" });
                            }
                            break;
                        case "historymessagegroup"://收取历史消息中[群组]
                            lock (DataSouse.GetActivityMessage)
                            {
                                DataSouse.GetActivityMessage.Add(new ActivityMessage { Message = "收取中" });
                            }
                            if (await record.OperateAsync())
                            {
                                JObject objSend2 = new JObject
                                {
                                    { "user_guid", souse.Uid },
                                    { "operate", "receivehistorymessagegroup" },
                                    { "equipment", 2 },
                                    { "messagetype", 1 },
                                    { "messagereceive_guid", objRecv["messagereceive_guid"].ToString() },
                                    { "from", "client" }
                                };
                                DataSouse.SocketSend(objSend2);
                            }
                            lock (DataSouse.GetActivityMessage)
                            {
                                DataSouse.GetActivityMessage.Add(new ActivityMessage { Message = "小蜜蜂数字渔塘" });
                            }
                            break;
                        case "historymessagetemp"://收取历史消息中[临时]
                            lock (DataSouse.GetActivityMessage)
                            {
                                DataSouse.GetActivityMessage.Add(new ActivityMessage { Message = "收取中" });
                            }
                            if (await record.OperateAsync())
                            {
                                JObject objSend2 = new JObject
                                {
                                    { "user_guid", souse.Uid },
                                    { "operate", "receivehistorymessagetemp" },
                                    { "equipment", 2 },
                                    { "messagetype", 2 },
                                    { "messagereceive_guid", objRecv["messagereceive_guid"].ToString() },
                                    { "from", "client" }
                                };
                                DataSouse.SocketSend(objSend2);
                            }
                            lock (DataSouse.GetActivityMessage)
                            {
                                DataSouse.GetActivityMessage.Add(new ActivityMessage { Message = "小蜜蜂数字渔塘" });
                            }
                            break;
                        case "sendmessage"://发送消息
                            if (await record.OperateAsync())
                            {
                                // The received frame is changed in place and sent back, so every
                                // other field it carried goes back to the server unchanged, while
                                // operate and equipment are overwritten.
                                objRecv["operate"] = "receivemessage";
                                objRecv["equipment"] = 2;
                                DataSouse.SocketSend(objRecv);
                            }
                            break;
                        case "groupcreate"://创建群组
                            await record.GroupCreateAsync();
                            break;
                        case "groupuseradd"://群组加人
                            await record.GroupUserAddAsync();
                            break;
                        case "groupuserdel"://群组减人
                            await record.GroupUserDelAsync();
                            break;
                        case "warn":
                            record.MessageWarnState();
                            break;
                        case "delconversation"://删除会话
                            await record.DelConversationAsync();
                            break;
                        case "addchildaccount"://添加下级账号
                            await record.AddChildAccountAsync();
                            break;
                        case "exit"://离开在线
                            record.Exit();
                            break;
                        case "ping"://心跳
                            record.Ping();
                            break;
                        case "updateuserinfomation"://在线用户信息修改
                            await record.UpdateUserinfomationAsync();
                            break;
                    }
                }
                else
                {
                    // For a false state, the server's "msg" text becomes the status line. A frame
                    // without "msg" throws here and restarts the connection.
                    lock (DataSouse.GetActivityMessage)
                    {
                        DataSouse.GetActivityMessage.Add(new ActivityMessage { Message = objRecv["msg"].ToString() });
                    }
                }
            }
        }
    }
}
