/*
 * Receives websocket lifecycle events: open, each text message, errors passed as exceptions, and
 * close.
 */
using System;
using WebSocketSharp;
using System.Security.Cryptography.X509Certificates;
using log4net;
using weltator.util;

namespace weltator.net.websocket
{
    public interface WebSocketWatcher
    {
        void OnOpen();
        void OnMessage(String msg);
        void OnError(Exception exception);
        void OnClose();
    }
}
