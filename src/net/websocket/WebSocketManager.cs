/*
 * Keeps one websocket to the backend, addressed from ApiClient.HOST with the token, shop id and
 * device serial, and acts on the JSON commands it receives. Open replaces any current socket. A
 * close of the current socket arms a one-shot timer that calls Open again. mSocket is the shared
 * marker that tells a stale socket or timer to do nothing.
 */
using System;
using System.Threading;
using Newtonsoft.Json.Linq;
using WebSocketSharp;
using weltator.module.runnable;
using weltator.module.runnable.task;
using weltator.module.shop;
using weltator.util;

namespace weltator.net.websocket
{
    /// <summary>
    /// The backend's websocket, opened at login: it carries the server's commands to this device.
    /// Open never blocks or throws; a lost connection is opened again after RECONNECT_MS.
    /// Messages: {"type":"commit_op_log","date":"yyyy-MM-dd"} uploads that day's operation detail
    /// log; {"type":"pro_update"} reloads what changed of the products and promotions.
    /// </summary>
    public class WebSocketManager : WebSocketWatcher
    {
        /// <summary>
        /// The timer fires once, so each close schedules a single retry.
        /// </summary>
        private const int RECONNECT_MS = 5000;

        private static WebSocketManager sInstance;

        private WebSocket mSocket;

        /// <summary>
        /// Kept in a field so the timer stays referenced until it fires; each close replaces it.
        /// </summary>
        private Timer mReconnectTimer;

        public static WebSocketManager Get()
        {
            return sInstance ?? (sInstance = new WebSocketManager());
        }

        public void Open()
        {
            try
            {
                var old = mSocket;
                // Cleared before the old socket closes, so its close handler sees it is no longer
                // current and does not reconnect.
                mSocket = null;
                old?.CloseAsync();

                var url = ApiClient.HOST.Replace("http", "ws") + "ws?token=" + Uri.EscapeDataString(LocalData.Get("TOKEN", ""))
                          + "&shop_id=" + ShopConfigUtils.get().GetShopId() + "&cash_sn=" + DeviceUtils.getSN();
                var socket = new WebSocket(url);
                socket.OnOpen += (s, e) => OnOpen();
                socket.OnMessage += (s, e) => OnMessage(e.Data);
                socket.OnError += (s, e) => OnError(e.Exception);
                socket.OnClose += (s, e) =>
                {
                    // Only the current socket reconnects; one replaced by Open stays closed.
                    if (socket == mSocket) OnClose();
                };
                // Set before ConnectAsync, so a connection that fails at once still closes as
                // current and is retried.
                mSocket = socket;
                socket.ConnectAsync();
            }
            catch (Exception e)
            {
                LogHelper.Warn("WebSocket open", e);
            }
        }

        public void OnOpen()
        {
            LogHelper.Info("WebSocket open");
        }

        public void OnMessage(string msg)
        {
            try
            {
                var json = JObject.Parse(msg);
                // A missing or unlisted type is ignored; bad JSON is logged and dropped.
                switch ((string)json["type"])
                {
                    case "commit_op_log":
                        OpDetailUtils.Get().AddCommitTask((string)json["date"]);
                        break;
                    case "pro_update":
                        TaskManager.Get().Enqueue(new QueryAndReportVerIdTask());
                        break;
                }
            }
            catch (Exception e)
            {
                LogHelper.Warn("WebSocket message " + msg, e);
            }
        }

        public void OnError(Exception exception)
        {
            LogHelper.Warn("WebSocket error", exception);
        }

        public void OnClose()
        {
            // If Open runs during the delay, mSocket changes and this retry does nothing.
            var socket = mSocket;
            mReconnectTimer = new Timer(state =>
            {
                if (socket == mSocket) Open();
            }, null, RECONNECT_MS, Timeout.Infinite);
        }
    }
}
