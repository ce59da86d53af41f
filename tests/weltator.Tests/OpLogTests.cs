using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Threading;
using weltator.module.database.dbhelper;
using weltator.module.runnable;
using weltator.module.runnable.task;
using weltator.module.runnable.task.result;
using weltator.module.shop;
using weltator.module.shop.model;
using weltator.util;
using Xunit;

namespace weltator.Tests
{
    public class OpLogTests
    {
        [Fact]
        public void TheReporterTimerUploadsTheOperationLog()
        {
            var server = ServerEnv.Login();
            // The private static interval and the private InitTimer are reached by reflection; the
            // interval is read before any change so the finally can restore it.
            var interval = typeof(Reporter).GetField("sIntervalUpload", BindingFlags.NonPublic | BindingFlags.Static);
            var initTimer = typeof(Reporter).GetMethod("InitTimer", BindingFlags.NonPublic | BindingFlags.Instance);
            var normal = interval.GetValue(null);
            try
            {
                // The timer's own path, ticking every 200 ms instead of every two minutes.
                interval.SetValue(null, 200);
                // The finally block invokes InitTimer again after restoring the interval, so later
                // tests get the normal timer back.
                initTimer.Invoke(Reporter.Get(), null);
                Assert.True(ServerEnv.WaitFor(() =>
                {
                    lock (server.Lock) return server.OpLogs.Any(l => (string)l["operate_type"] == Reporter.TYPE_LOGIN && (string)l["staff_no"] == "001");
                }));
                // Once sent, the rows are expected to leave the local OpLogDao table.
                Assert.True(ServerEnv.WaitFor(() => DaoManager.Get().OpLogDao().Query().Count == 0));
            }
            finally
            {
                interval.SetValue(null, normal);
                initTimer.Invoke(Reporter.Get(), null);
            }
        }

        [Fact]
        public void AnOperationIsTimedInLocalSummerTime()
        {
            // A zone in summer time now, an hour ahead of its offset on 1 January 1970.
            var zone = TimeZoneInfo.FindSystemTimeZoneById("Europe/Berlin").IsDaylightSavingTime(DateTime.UtcNow) ? "Europe/Berlin" : "Australia/Sydney";
            // The older TimeZone class keeps its current zone in this private static; nulling it
            // together with ClearCachedData makes both zone APIs read TZ afresh.
            var cached = typeof(TimeZone).GetField("currentTimeZone", BindingFlags.NonPublic | BindingFlags.Static);
            // The earlier TZ, possibly null, is put back in the finally block.
            var tz = Environment.GetEnvironmentVariable("TZ");
            try
            {
                Environment.SetEnvironmentVariable("TZ", zone);
                TimeZoneInfo.ClearCachedData();
                cached.SetValue(null, null);
                // A stamp an hour off, as an offset taken from 1970 would give in summer time,
                // falls outside the two-second range.
                var operated = DateTime.ParseExact(DateUtils.GetCurFormatDate(), "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
                Assert.InRange((DateTime.Now - operated).TotalSeconds, -2, 2);
                // A stamp read back, as a hung-up order's time.
                Assert.InRange((DateTime.Now - DateUtils.FormatDate(DateUtils.getTimeStamp().ToString())).TotalSeconds, -2, 2);
            }
            finally
            {
                Environment.SetEnvironmentVariable("TZ", tz);
                TimeZoneInfo.ClearCachedData();
                cached.SetValue(null, null);
            }
        }

        [Fact]
        public void AQueueOverItsLimitDropsItsOldestWaitingTasksAndKeepsTheRunningOne()
        {
            // The log's rows are written through such a queue, as are cart saves and receipts.
            var release = new ManualResetEventSlim();
            var ran = new List<int>();
            // Task 0 blocks for up to 5 s, so tasks 1 to 4 queue behind it under "limit4" with a
            // limit of 4.
            TaskManager.Get().Add2Stack(new SimpleTask(() => { release.Wait(5000); lock (ran) ran.Add(0); }), "limit4", 4);
            for (var i = 1; i <= 4; i++)
            {
                // A copy per iteration, so each closure adds its own number rather than the loop's
                // final one.
                var n = i;
                TaskManager.Get().Add2Stack(new SimpleTask(() => { lock (ran) ran.Add(n); }), "limit4", 4);
            }
            release.Set();
            // Task 4 is the last one queued, so once it has run every task that was kept has run.
            Assert.True(ServerEnv.WaitFor(() => { lock (ran) return ran.Contains(4); }));
            // Tasks 1 and 2, the oldest still waiting, were dropped; running task 0 still
            // finished.
            Assert.Equal(new[] { 0, 3, 4 }, ran);
        }

        [Fact]
        public void ARefusedUploadLeavesTodaysRowsToSendAgain()
        {
            var server = ServerEnv.Login();
            var today = DateTime.Now.ToString("yyyy-MM-dd");
            // The server has ended the session and answers each upload with a failure.
            lock (server.Lock) server.Sessions.Clear();
            Assert.False(new CommitOpLogTask(today).Exec().IsSucceed);
            // Today's rows keep sync_flag 0, so a later commit picks them up again.
            Assert.NotEqual(0, DaoManager.Get().OpDetailLogDao().Count("date = '" + today + "' and sync_flag = 0"));
        }

        [Fact]
        public void AServerCommandUploadsAPastDaysDetailLogWithItsProgress()
        {
            // The shops' machines run with a Chinese culture, whose short date is yyyy/M/d.
            var culture = CultureInfo.DefaultThreadCurrentCulture;
            // Only the default culture changes; the day string is built with an explicit format,
            // so it stays yyyy-MM-dd.
            CultureInfo.DefaultThreadCurrentCulture = new CultureInfo("zh-CN");
            try
            {
                var server = ServerEnv.Login();
                var day = DateTime.Now.AddDays(-1).ToString("yyyy-MM-dd");
                for (var i = 0; i < 3; i++)
                    DaoManager.Get().OpDetailLogDao().Insert(new OpLogModel("Windows自助购-其他", ShopConfigUtils.get().GetCurStaff(), "操作" + i) { date = day });

                // The next day: the register logs in again, and the server asks for that day's log.
                var again = new LoginTask("1001", "001", "123456").Exec();
                Assert.True(again.IsSucceed, again.ErrMsg);
                // The command goes out over the websocket, so the test first waits for the
                // register to connect.
                Assert.True(ServerEnv.WaitFor(() => { lock (server.Lock) return server.WsClients.Count == 1; }));
                server.SendCommitOpLog(day);

                // Status 3 on the fetch task marks the end; the progress calls are checked below
                // as 1, 2, 3.
                Assert.True(ServerEnv.WaitFor(() => { lock (server.Lock) return server.FetchTasks.Values.Any(t => (string)t["status"] == "3"); }));
                lock (server.Lock)
                {
                    Assert.Equal(3, server.DetailOpLogs.Count(l => (string)l["date"] == day));
                    Assert.Equal(new[] { "1", "2", "3" }, server.Calls.Where(c => c.Api == "report_fetch_task_progress").Select(c => c.Form["status"]));
                    var task = server.FetchTasks.Values.Single();
                    // The total and the success count both equal the three rows inserted.
                    Assert.Equal(new[] { "3", "3" }, new[] { (string)task["total_count"], (string)task["suc_count"] });
                }
                // Every row of that day is marked as synced locally after the upload.
                Assert.Equal(0, DaoManager.Get().OpDetailLogDao().Count("date = '" + day + "' and sync_flag = 0"));
            }
            finally
            {
                CultureInfo.DefaultThreadCurrentCulture = culture;
            }
        }
    }
}
