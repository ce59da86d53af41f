/*
 * Controls an OSD device by IP. After init, it sets the line count and sets or clears content, and
 * each content call reports OK, ERROR or CANCEL through a callback.
 */
using System;

namespace weltator.hardware.osd
{
    /**
     * OSD的服务程序，通过库函数直接访问OSD设备，
     **/
    public interface Osd
    {
        bool init(string ip);

        bool setIP(string ip);

        void exit();

        bool setLineNum(Int32 num);

        void setContent(string content, bool clear, Action<Result> callback);

        void clearContent(Action<Result> callback);

        bool enable();

        int port();
    }

    public enum Result
    {
        OK, ERROR, CANCEL
    }
}
