/*
 * Queues operation events in memory and posts them one by one from a single background thread.
 * LogAsync fills a SaveEventLogModel with App's user name and password plus device and app
 * details, then appends it to a shared list. LogIMAsync first turns a user list into compact JSON
 * and passes it to LogAsync. PostLogThread drains the list oldest first to appapi/saveEventLog,
 * and every read or write of the list happens while the static mutex is held.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Windows;
using System.Threading;
using SydaTia.Service;
using SydaTia.Models.Response;
using SydaTia.Models.Request;
using Newtonsoft.Json;
using NLog;
using SydaTia.Models;

namespace SydaTia
{
    class OperationLog
    {        
        /// <summary>
        /// An unnamed Mutex belongs to the thread that acquired it, so each WaitOne below is paired
        /// with a ReleaseMutex on that same thread in every branch.
        /// </summary>
        private static Mutex mutex = new Mutex();
        private static List<SaveEventLogModel> eventLogs = new List<SaveEventLogModel>();
        private static Thread logThread = null;        

        public static void LogAsync(string eventType, string eventDetail)
        {
            // The sender thread is created on the first call. Being a background thread, it does
            // not keep the process alive, so entries still queued at exit are not sent.
            if (logThread == null)
            {
                logThread = new Thread(PostLogThread);
                logThread.IsBackground = true;
                logThread.Start();
            }

            SaveEventLogModel postArgs = new SaveEventLogModel(App.UserName,App.Password);
            postArgs.Device = "Windows";
            postArgs.System = Environment.OSVersion.Version.ToString();
            postArgs.AppName = "BVPro";
            postArgs.AppVersion = Service.Config.Version;
            postArgs.EventType = eventType;
            postArgs.EventDetail = eventDetail;

            mutex.WaitOne();
            eventLogs.Add(postArgs);
            mutex.ReleaseMutex();
        }

        public static void LogIMAsync(string eventType, List<string>relatedUsers)
        {
            try
            {
                IMLogModel eventDetail = new IMLogModel();
                eventDetail.CalledUsers = relatedUsers;

                string eventDetailJson = Newtonsoft.Json.JsonConvert.SerializeObject(eventDetail, new JsonSerializerSettings
                {
                    Formatting = Formatting.None,
                    TypeNameHandling = TypeNameHandling.None//TypeNameHandling.None：不进行类型转换，不可用于反序列化
                });
                LogAsync(eventType, eventDetailJson);
            }
            catch (Exception ex)
            {
                // Serialization or queueing failures are only logged; the event is dropped and the
                // caller sees no exception.
                NLog.LogManager.GetCurrentClassLogger().Error(ex);
            }
        }

        private static void PostLogThread()
        {
            while (true)
            {
                mutex.WaitOne();
                if (eventLogs.Count > 0)
                {
                    SaveEventLogModel eventLog = eventLogs[0];
                    eventLogs.RemoveAt(0);
                    // The lock is released before the network post, so LogAsync callers are not
                    // blocked while a request is in flight.
                    mutex.ReleaseMutex();

                    try
                    {                        
                        using (var service = new BaseService<SimpleResult>("appapi/saveEventLog"))
                        {
                            service.PostData(eventLog);
                        }                        
                        NativeMethods.OutputDebugStringW("post op log.");
                    }
                    catch (Exception ex)
                    {
                        // A failed post is logged and the entry is not put back in the list, so
                        // that event is lost.
                        NLog.LogManager.GetCurrentClassLogger().Error(ex);
                    }
                }
                else
                {
                    mutex.ReleaseMutex();
                    // With nothing queued, the thread checks again after one second, so a new
                    // entry can wait up to about a second before it is sent.
                    Thread.Sleep(1000);
                }
            }
        }
    }
}
