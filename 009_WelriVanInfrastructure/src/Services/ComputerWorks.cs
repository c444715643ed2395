/*
 * Carries out remote commands that arrive as MyQueueLink1 items, and wraps the Windows shutdown
 * tool and a local file folder. DoCommand compares Code with a fixed set of strings. Depending on
 * the code and outcome, the handlers mark the DownCommands row with isFinish='YES' or hand it over
 * with serverorui='UI'. That update is either written at once through SqlJobs.Setsqldata or
 * deferred by enqueuing a MyQueueLink2 on GlobalQueue2. Content codes ask
 * SqlJobs.Getdownfileisexist whether the ids in msg are present; while any is missing, the same
 * item goes back on GlobalQueue1 and the row stays as it is. GlobalStatics.downid is shared static
 * state that these checks overwrite.
 */
using System;
using WelriVan.Infrastructure.Logging;
using System.Linq;
using System.Runtime.Remoting.Messaging;
using System.Threading.Tasks;
using WelriVan.Infrastructure.Models;
using WelriVan.Infrastructure.Services.Queen;
using WelriVan.Infrastructure.Services.Activation;
using System.Windows.Forms;
using System.IO;
using WelriVan.Infrastructure.Utils;

namespace WelriVan.Infrastructure.Services
{
    public class ComputerWorks
    {
        /// <summary>
        /// Passed to every AppLog call in this class to tag its entries.
        /// </summary>
        private const string LogPrefix = "[ComputerWorks]";
        /// <summary>
        /// Starts shutdown.exe with -s -t 30, a power-off after a 30-second delay; the method
        /// returns as soon as the process has been launched.
        /// </summary>
        public static void GuanJi()
        {
            int closetime = 30;
            System.Diagnostics.Process.Start("c:/windows/system32/shutdown.exe", "-s -t " + closetime);
        }
        /// <summary>
        /// Same tool with -f, which forces running applications to close, and -t 0, so there is no
        /// delay.
        /// </summary>
        public static void GuanJiForce()
        {
            System.Diagnostics.Process.Start("c:/windows/system32/shutdown.exe", "-s -f -t " + 0);
        }
        /// <summary>
        /// -r requests a restart instead of a power-off, with the same 30-second delay as GuanJi.
        /// </summary>
        public static void ChongQi()
        {
            int closetime = 30;
            System.Diagnostics.Process.Start("c:/windows/system32/shutdown.exe", "-r -t " + closetime);
        }
        /// <summary>
        /// Forced restart with zero delay, the restart counterpart of GuanJiForce.
        /// </summary>
        public static void ChongQiForce()
        {
            System.Diagnostics.Process.Start("c:/windows/system32/shutdown.exe", "-r -f -t " + 0);
        }

        /// <summary>
        /// The folder searched by Findfile and FindfileSize; each of them creates it first when it
        /// is missing.
        /// </summary>
        public const string folderPath = @"C:\MG\MG文件下载";
        public static bool Findfile(string fileName)
        {
            // 检查文件夹是否存在，如果不存在则创建它
            if (!Directory.Exists(folderPath))
                Directory.CreateDirectory(folderPath);
            // fileName is used as a search pattern, so wildcards such as *.mp4 match; only the top
            // level of the folder is searched, and any match gives true.
            string[] files = Directory.GetFiles(folderPath, fileName);

            if (files.Length != 0)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        public static long FindfileSize(string fileName)
        {
            if (!Directory.Exists(folderPath))
                Directory.CreateDirectory(folderPath);

            // The name is joined to the folder here, so unlike Findfile no wildcards apply.
            string filePath = Path.Combine(folderPath, fileName);

            if (File.Exists(filePath))
            {
                FileInfo fileInfo = new FileInfo(filePath);
                return fileInfo.Length;
            }
            else
            {
                AppLog.Error($"查找mg文件, 但不存在: {filePath}", null, LogPrefix);
                // An existing empty file also has length 0, so the result alone cannot tell a
                // missing file from an empty one.
                return 0;
            }
        }
        /// <summary>
        /// Retries DeleteFile on a pool thread up to 30 times, waiting 2 s after each failure. Each
        /// try first waits 10 s inside DeleteFile, so success on the first try takes about 10 s and
        /// 30 failures take about 30 × 12 = 360 s. Giving up is only printed to the console; the
        /// awaiting caller gets no error.
        /// </summary>
        public static async Task DoSometing(string path)
        {
            await Task.Run(() =>
            {
                int attempt = 0;
                int maxAttempts = 30;
                while (attempt < maxAttempts)
                {
                    if (DeleteFile(path))
                    {
                        return; // 删除成功退出循环
                    }
                    attempt++;
                    Console.WriteLine($"删除失败，等待重试 {attempt}/{maxAttempts}...");
                    System.Threading.Thread.Sleep(2000); // 等 2 秒再试
                }
                Console.WriteLine("删除安装包尝试多次仍失败，终止。");
            });
        }
        /// <summary>
        /// Blocks the calling thread for 10 s before every delete attempt, also when called
        /// directly rather than through DoSometing; any exception is logged and turned into false.
        /// </summary>
        public static bool DeleteFile(string fullpath)
        {
            try
            {
                System.Threading.Thread.Sleep(10000);
                // File.Delete does not throw for a file that is already gone, so a file that no
                // longer exists counts as deleted.
                File.Delete(fullpath);
                Console.WriteLine("删除本地安装包" + fullpath);
                return true;
            }
            catch (Exception ex)
            {
                AppLog.Error("永久删除安装包失败,可能是用户正在安装中无法删除", ex, LogPrefix);
                return false;
            }
        }
        /// <summary>
        /// Each block below tests Code on its own rather than through else. Since Code holds one
        /// string, at most one block acts, and an unlisted code or a null item changes nothing.
        /// Being async void, the method cannot be awaited. It runs synchronously on the caller's
        /// thread, including the Thread.Sleep calls, until it reaches the await in code 210 or 502;
        /// it then returns to the caller while the rest continues.
        /// </summary>
        public static async void DoCommand(MyQueueLink1 myQueueLink1)
        {
            if (myQueueLink1 == null) return;
            // 关机的所有操作
            if (myQueueLink1.Code == "202")
            {
                try
                {
                    // The update is written directly instead of queued and is followed by a
                    // one-second pause, so the row is updated before shutdown.exe starts; if
                    // Setsqldata throws, the shutdown is skipped and the error is logged.
                    string sql = $"update DownCommands set isFinish='YES' where id={myQueueLink1.id};";
                    SqlJobs.Setsqldata(sql);
                    System.Threading.Thread.Sleep(1000);
                    // Only the exact text "enforce" selects the forced, zero-delay variant; any
                    // other msg, null included, gives the 30-second one.
                    if (myQueueLink1.msg == "enforce")
                    {
                        GuanJiForce();
                    }
                    else
                    {
                        GuanJi();
                    }

                }
                catch (Exception ex)
                {
                    AppLog.Error("DoCommand+202", ex, LogPrefix);
                }
            }
            // Code 203 follows the same order as 202 but calls the restart helpers.
            if (myQueueLink1.Code == "203")
            {
                try
                {
                    string sql = $"update DownCommands set isFinish='YES' where id={myQueueLink1.id};";
                    SqlJobs.Setsqldata(sql);
                    System.Threading.Thread.Sleep(1000);
                    if (myQueueLink1.msg == "enforce")
                    {
                        ChongQiForce();
                    }
                    else
                    {
                        ChongQi();
                    }
                }
                catch (Exception ex)
                {
                    AppLog.Error("DoCommand+203", ex, LogPrefix);
                }
            }

            if (myQueueLink1.Code == "204")
            {
                // 检查文件是否已存在
                if (!myQueueLink1.msg.Contains("-") || myQueueLink1.msg.Length < 20)
                {
                    // 指令出现差错，直接销毁指令
                    string sql = $"update DownCommands set isFinish='YES' where id={myQueueLink1.id};";
                    GlobalQueue2.Enqueue(new MyQueueLink2
                    {
                        sql = sql,
                        sqljobnumber = "Setsqldata"
                    });
                }

                var doesFileExist = false;
                // This test is the exact complement of the one above, because Length > 19 means at
                // least 20 characters; every non-null msg takes exactly one of the two paths.
                if (myQueueLink1.msg.Contains("-") && myQueueLink1.msg.Length > 19)
                {
                    string[] split = myQueueLink1.msg.Split('-');
                    // Example: "1234567890123456789-x" has a first segment of 19 characters and is
                    // checked. If the text before the first "-" has any other length, neither
                    // branch runs: the row is not updated and the item is not requeued.
                    if (split[0].Length == 19)
                    {
                        //检查文件是否存在？
                        GlobalStatics.downid = split[0];
                        // GlobalStatics.downid is static and shared; this assignment replaces its
                        // previous value.
                        doesFileExist = SqlJobs.Getdownfileisexist(GlobalStatics.downid);
                        if (!doesFileExist)
                        {
                            // The item goes back on GlobalQueue1 unchanged and its row is left as
                            // is; this method sets no limit on how often that happens.
                            GlobalQueue1.Enqueue(myQueueLink1);// 若不存在，重新放入队列
                        }
                        else
                        {
                            // 文件存在则直接交由UI层播放（文件就绪状态同步，无需额外日志）
                            string sql = $"update DownCommands set serverorui='UI' where id={myQueueLink1.id};";
                            // Only serverorui is set to 'UI' here; isFinish is not touched.
                            GlobalQueue2.Enqueue(new MyQueueLink2
                            {
                                sql = sql,
                                sqljobnumber = "Setsqldata"
                            });
                        }

                    }
                }
            }
            if (myQueueLink1.Code == "209")
            {
                // The finish update is queued before the unlock, so it is sent even if the unlock
                // throws. SetLocked(false) and the CloseExe call for "LockScreen" share one catch,
                // so a failure in SetLocked also skips CloseExe.
                string sql = $"update DownCommands set isFinish='YES' where id={myQueueLink1.id};";
                GlobalQueue2.Enqueue(new MyQueueLink2
                {
                    sql = sql,
                    sqljobnumber = "Setsqldata"
                });
                //解锁电脑
                try
                {
                    LockConfigManager.SetLocked(false);
                    Exework.CloseExe("LockScreen");
                }
                catch (Exception ex)
                {
                    AppLog.Error("DoCommand+209", ex, LogPrefix);
                }
            }
            if (myQueueLink1.Code == "210")
            {
                // Code 210 prints the whole msg and then handles an embedded base64 MP3.
                Console.WriteLine(myQueueLink1.msg);
                // 检查文件是否已存在
                if (!myQueueLink1.msg.Contains("audio/mp3;base64,") || myQueueLink1.msg.Length < 20)
                {
                    // 指令出现差错，直接销毁指令
                    string sql = $"update DownCommands set isFinish='YES' where id={myQueueLink1.id};";
                    GlobalQueue2.Enqueue(new MyQueueLink2
                    {
                        sql = sql,
                        sqljobnumber = "Setsqldata"
                    });
                }
                if (myQueueLink1.msg.Contains("audio/mp3;base64,"))
                {

                    try
                    {
                        // Takes everything after the first comma; for "audio/mp3;base64,abcd" that
                        // is "abcd". If msg has a comma before the prefix, the cut is made at that
                        // earlier comma instead.
                        string base64Audio = myQueueLink1.msg.Substring(myQueueLink1.msg.IndexOf(',') + 1);
                        // Every code 210 uses this same file name in the same folder.
                        string fileName = "shout.mp3";
                        string targetFolder = Commons.Constant.ShoutFileStorageDir;

                        if (!Directory.Exists(targetFolder))
                        {
                            Directory.CreateDirectory(targetFolder);
                        }
                        RemoteShout.Base64ToMP3(base64Audio, fileName, targetFolder);
                        // The finish is queued only after Base64ToMP3 returns, so if decoding or
                        // writing throws, the catch logs it and the row stays unfinished.
                        string sql = $"update DownCommands set isFinish='YES' where id={myQueueLink1.id};";
                        GlobalQueue2.Enqueue(new MyQueueLink2
                        {
                            sql = sql,
                            sqljobnumber = "Setsqldata"
                        });
                        // Playback is awaited, so DoCommand returns to its caller here. The
                        // console line below runs after PlayShoutMP3 completes, and playback
                        // errors reach the same catch.
                        await Mp3Play.PlayShoutMP3(fileName);
                        Console.WriteLine("播放喊话MP3完毕：{0}", fileName);
                    }
                    catch (Exception ex)
                    {
                        AppLog.Error("喊话210异常！", ex, LogPrefix);
                    }
                }
            }
            // Code 211 repeats the 204 checks and adds a console line once the file is present.
            if (myQueueLink1.Code == "211")
            {
                // 检查文件是否已存在
                if (!myQueueLink1.msg.Contains("-") || myQueueLink1.msg.Length < 20)
                {
                    // 指令出现差错，直接销毁指令
                    string sql = $"update DownCommands set isFinish='YES' where id={myQueueLink1.id};";
                    GlobalQueue2.Enqueue(new MyQueueLink2
                    {
                        sql = sql,
                        sqljobnumber = "Setsqldata"
                    });
                }

                var doesFileExist = false;
                if (myQueueLink1.msg.Contains("-") && myQueueLink1.msg.Length > 19)
                {
                    string[] split = myQueueLink1.msg.Split('-');
                    if (split[0].Length == 19)
                    {
                        //检查文件是否存在？
                        GlobalStatics.downid = split[0];
                        doesFileExist = SqlJobs.Getdownfileisexist(GlobalStatics.downid);
                        if (!doesFileExist)
                        {
                            GlobalQueue1.Enqueue(myQueueLink1);// 若不存在，重新放入队列
                        }
                        else
                        {
                            // 文件存在则直接交由UI层播放（文件就绪状态同步，无需额外日志）
                            string sql = $"update DownCommands set serverorui='UI' where id={myQueueLink1.id};";
                            GlobalQueue2.Enqueue(new MyQueueLink2
                            {
                                sql = sql,
                                sqljobnumber = "Setsqldata"
                            });
                            // GlobalStatics.filename is read but never set in this method, so the
                            // line shows whatever value it already holds.
                            Console.WriteLine("单个视频下载完毕转UI：{0}", GlobalStatics.filename);
                        }

                    }
                }
            }
            // Code 212 repeats the 211 flow with a different console message.
            if (myQueueLink1.Code == "212")
            {
                // 检查文件是否已存在
                if (!myQueueLink1.msg.Contains("-") || myQueueLink1.msg.Length < 20)
                {
                    // 指令出现差错，直接销毁指令
                    string sql = $"update DownCommands set isFinish='YES' where id={myQueueLink1.id};";
                    GlobalQueue2.Enqueue(new MyQueueLink2
                    {
                        sql = sql,
                        sqljobnumber = "Setsqldata"
                    });
                }

                var doesFileExist = false;
                if (myQueueLink1.msg.Contains("-") && myQueueLink1.msg.Length > 19)
                {
                    string[] split = myQueueLink1.msg.Split('-');
                    if (split[0].Length == 19)
                    {
                        //检查文件是否存在？
                        GlobalStatics.downid = split[0];
                        doesFileExist = SqlJobs.Getdownfileisexist(GlobalStatics.downid);
                        if (!doesFileExist)
                        {
                            GlobalQueue1.Enqueue(myQueueLink1);// 若不存在，重新放入队列
                        }
                        else
                        {
                            // 文件存在则直接交由UI层播放
                            string sql = $"update DownCommands set serverorui='UI' where id={myQueueLink1.id};";
                            GlobalQueue2.Enqueue(new MyQueueLink2
                            {
                                sql = sql,
                                sqljobnumber = "Setsqldata"
                            });
                            Console.WriteLine("单个音频下载完毕转UI：{0}", GlobalStatics.filename);
                        }

                    }
                }
            }
            // Code 213 checks a single id as 204 does when the text before the first "-" is 19
            // characters; otherwise it treats that text as a comma-separated list of ids.
            if (myQueueLink1.Code == "213")
            {
                // 检查文件是否已存在
                if (!myQueueLink1.msg.Contains("-") || myQueueLink1.msg.Length < 20)
                {
                    // 指令出现差错，直接销毁指令
                    string sql = $"update DownCommands set isFinish='YES' where id={myQueueLink1.id};";
                    GlobalQueue2.Enqueue(new MyQueueLink2
                    {
                        sql = sql,
                        sqljobnumber = "Setsqldata"
                    });
                }
                if (myQueueLink1.msg.Contains("-") && myQueueLink1.msg.Length > 19)
                {
                    string[] split = myQueueLink1.msg.Split('-');
                    if (split[0].Length == 19)
                    {
                        //检查文件是否存在？
                        GlobalStatics.downid = split[0];
                        var doesFileExist = SqlJobs.Getdownfileisexist(GlobalStatics.downid);
                        if (!doesFileExist)
                        {
                            GlobalQueue1.Enqueue(myQueueLink1);// 若不存在，重新放入队列
                        }
                        else
                        {
                            // 文件存在则直接交由UI层播放
                            string sql = $"update DownCommands set serverorui='UI' where id={myQueueLink1.id};";
                            GlobalQueue2.Enqueue(new MyQueueLink2
                            {
                                sql = sql,
                                sqljobnumber = "Setsqldata"
                            });
                            Console.WriteLine("单张图片下载完毕转UI：{0}", GlobalStatics.filename);
                        }
                    }
                    else
                    {
                        // 多张图片播放
                        int fileDownIsOk = 0;
                        string[] filesId = split[0].Split(',');
                        foreach (var fileid in filesId)
                        {
                            // Example: msg "A,B,C-x" yields ids A, B and C. If only two of them
                            // exist, fileDownIsOk ends at 2, not 3, and the item is requeued.
                            // Every id is checked even after one is missing, and
                            // GlobalStatics.downid ends up holding the last id.
                            GlobalStatics.downid = fileid;
                            var doesFileExist = SqlJobs.Getdownfileisexist(fileid);
                            if (!doesFileExist)
                            {
                                continue;
                            } 
                            fileDownIsOk += 1;
                        }
                        // The row moves to UI only when every id exists; there is no partial
                        // hand-over.
                        if (fileDownIsOk == filesId.Count())
                        {
                            string sql = $"update DownCommands set serverorui='UI' where id={myQueueLink1.id};";
                            GlobalQueue2.Enqueue(new MyQueueLink2
                            {
                                sql = sql,
                                sqljobnumber = "Setsqldata"
                            });
                            Console.WriteLine("多张图片下载完毕转UI：{0}", GlobalStatics.filename);
                        }
                        else
                        {
                            GlobalQueue1.Enqueue(myQueueLink1);
                        }
                    }
                }
            }
            // 单层连续显示（单张图片，单个视频，多图是一个视频的分解）
            if (myQueueLink1.Code == "215")
            {
                // 检查文件是否已存在
                if (!myQueueLink1.msg.Contains("/") || myQueueLink1.msg.Length < 20)
                {
                    // 指令出现差错，直接销毁指令
                    string sql = $"update DownCommands set isFinish='YES' where id={myQueueLink1.id};";
                    GlobalQueue2.Enqueue(new MyQueueLink2
                    {
                        sql = sql,
                        sqljobnumber = "Setsqldata"
                    });
                }
                // Code 215 uses "/" as its separator instead of "-", with the same complementary
                // length and separator checks as 204.
                if (myQueueLink1.msg.Contains("/") && myQueueLink1.msg.Length > 19)
                {
                    string[] split = myQueueLink1.msg.Split('/');

                    // 多图处理
                    if (myQueueLink1.msg.Contains(","))
                    {
                        var FileCountAll = 0;
                        string[] splitManyFiles = split[0].Split(',');
                        for (int i = 0; i < splitManyFiles.Count(); i++)
                        {
                            GlobalStatics.downid = splitManyFiles[i];
                            var doesFileExist = SqlJobs.Getdownfileisexist(GlobalStatics.downid);
                            if (!doesFileExist)
                            {
                                Console.WriteLine(GlobalStatics.downid + "文件未下载，已放入下载队列");
                            }
                            else
                            {
                                FileCountAll += 1;
                            }
                        }
                        // Any missing id requeues the whole item; the row moves to UI only when
                        // all of them exist.
                        if (FileCountAll == splitManyFiles.Count())
                        {
                            string sql = $"update DownCommands set serverorui='UI' where id={myQueueLink1.id};";
                            GlobalQueue2.Enqueue(new MyQueueLink2
                            {
                                sql = sql,
                                sqljobnumber = "Setsqldata"
                            });
                        }
                        else
                        {
                            GlobalQueue1.Enqueue(myQueueLink1);
                            // GlobalStatics.downid here holds the last id checked, which need not
                            // be one of the missing ones.
                            Console.WriteLine(GlobalStatics.downid + "多个文件未下载完整，重新入队列");
                        }
                    }
                    else
                    {
                        // With a single id, a first segment of any length other than 19 leaves the
                        // row untouched and the item out of the queue, as in 204.
                        if (split[0].Length == 19)
                        {
                            //检查文件是否存在？
                            GlobalStatics.downid = split[0];
                            var doesFileExist = SqlJobs.Getdownfileisexist(GlobalStatics.downid);
                            if (!doesFileExist)
                            {
                                GlobalQueue1.Enqueue(myQueueLink1);// 若不存在，重新放入队列
                            }
                            else
                            {
                                // 文件存在则直接交由UI层播放
                                string sql = $"update DownCommands set serverorui='UI' where id={myQueueLink1.id};";
                                GlobalQueue2.Enqueue(new MyQueueLink2
                                {
                                    sql = sql,
                                    sqljobnumber = "Setsqldata"
                                });
                            }

                        }
                    }

                }
            }

            if (myQueueLink1.Code == "216")
            {
                try
                {
                    // Code 216 writes the finish directly, then changes IsUse under the MGusb
                    // service key on a background task. msg "1" writes "0" and clears
                    // BlueTooth.openUSB; any other value writes "1", sets openUSB and calls usb()
                    // on a new BlueTooth.
                    string sql = $"update DownCommands set isFinish='YES' where id={myQueueLink1.id};";
                    SqlJobs.Setsqldata(sql);
                    // USB开机自启
                    if (myQueueLink1.msg == "1")
                    {
                        // These tasks are not awaited, so an exception thrown inside them is not
                        // caught below; the catch covers only the update and the starting of the
                        // task.
                        Task.Run(() =>
                        {
                            BlueTooth.openUSB = false;
                            DiskMsgHelp.InsertRegedit(@"SYSTEM\ControlSet001\Services\MGusb", "IsUse", "0");
                        });
                    }
                    else
                    {
                        Task.Run(() =>
                        {
                            DiskMsgHelp.InsertRegedit(@"SYSTEM\ControlSet001\Services\MGusb", "IsUse", "1");
                            Console.WriteLine(BlueTooth.USBstart);

                            BlueTooth blueTooth = new BlueTooth();
                            Console.WriteLine(BlueTooth.USBstart);
                            BlueTooth.openUSB = true;
                            blueTooth.usb();
                        });
                    }
                }
                catch (Exception ex)
                {
                    AppLog.Error("DoCommand+216USB", ex, LogPrefix);
                }
            }

            // 立即通知
            if (myQueueLink1.Code == "218")
            {
                // Code 218 hands the row to the UI at once, with no file check and no isFinish
                // update.
                string sql = $"update DownCommands set serverorui='UI' where id={myQueueLink1.id};";
                GlobalQueue2.Enqueue(new MyQueueLink2
                {
                    sql = sql,
                    sqljobnumber = "Setsqldata"
                });
                Console.WriteLine("时事新闻转播 -> 数据表修改为UI，交由UI处理：" + myQueueLink1.msg);
            }

            // Code 219 repeats the 204 flow with its own console message.
            if (myQueueLink1.Code == "219")
            {
                // 检查文件是否已存在
                if (!myQueueLink1.msg.Contains("-") || myQueueLink1.msg.Length < 20)
                {
                    // 指令出现差错，直接销毁指令
                    string sql = $"update DownCommands set isFinish='YES' where id={myQueueLink1.id};";
                    GlobalQueue2.Enqueue(new MyQueueLink2
                    {
                        sql = sql,
                        sqljobnumber = "Setsqldata"
                    });
                }

                var doesFileExist = false;
                if (myQueueLink1.msg.Contains("-") && myQueueLink1.msg.Length > 19)
                {
                    string[] split = myQueueLink1.msg.Split('-');
                    if (split[0].Length == 19)
                    {
                        //检查文件是否存在？
                        GlobalStatics.downid = split[0];
                        doesFileExist = SqlJobs.Getdownfileisexist(GlobalStatics.downid);
                        if (!doesFileExist)
                        {
                            GlobalQueue1.Enqueue(myQueueLink1);// 若不存在，重新放入队列
                        }
                        else
                        {
                            // 文件存在则直接交由UI层播放
                            string sql = $"update DownCommands set serverorui='UI' where id={myQueueLink1.id};";
                            GlobalQueue2.Enqueue(new MyQueueLink2
                            {
                                sql = sql,
                                sqljobnumber = "Setsqldata"
                            });
                            Console.WriteLine("时事视频转播 -> 数据表修改为UI, 同时视频文件下载完毕转UI，交由UI处理：{0}", GlobalStatics.filename);

                        }

                    }
                }
            }

            // Code 223 repeats the 213 flow, comma-separated id list included, with different
            // messages.
            if (myQueueLink1.Code == "223")
            {
                // 检查文件是否已存在
                if (!myQueueLink1.msg.Contains("-") || myQueueLink1.msg.Length < 20)
                {
                    // 指令出现差错，直接销毁指令
                    string sql = $"update DownCommands set isFinish='YES' where id={myQueueLink1.id};";
                    GlobalQueue2.Enqueue(new MyQueueLink2
                    {
                        sql = sql,
                        sqljobnumber = "Setsqldata"
                    });
                }
                if (myQueueLink1.msg.Contains("-") && myQueueLink1.msg.Length > 19)
                {
                    string[] split = myQueueLink1.msg.Split('-');
                    if (split[0].Length == 19)
                    {
                        //检查文件是否存在？
                        GlobalStatics.downid = split[0];
                        var doesFileExist = SqlJobs.Getdownfileisexist(GlobalStatics.downid);
                        if (!doesFileExist)
                        {
                            GlobalQueue1.Enqueue(myQueueLink1);// 若不存在，重新放入队列
                        }
                        else
                        {
                            // 文件存在则直接交由UI层播放
                            string sql = $"update DownCommands set serverorui='UI' where id={myQueueLink1.id};";
                            GlobalQueue2.Enqueue(new MyQueueLink2
                            {
                                sql = sql,
                                sqljobnumber = "Setsqldata"
                            });
                            Console.WriteLine("（课间文化）单张图片下载完毕转UI：{0}", GlobalStatics.filename);
                        }
                    }
                    else
                    {
                        // 多张图片播放
                        int fileDownIsOk = 0;
                        string[] filesId = split[0].Split(',');
                        foreach (var fileid in filesId)
                        {
                            GlobalStatics.downid = fileid;
                            var doesFileExist = SqlJobs.Getdownfileisexist(fileid);
                            if (!doesFileExist)
                            {
                                continue;
                            }
                            fileDownIsOk += 1;
                        }
                        if (fileDownIsOk == filesId.Count())
                        {
                            string sql = $"update DownCommands set serverorui='UI' where id={myQueueLink1.id};";
                            GlobalQueue2.Enqueue(new MyQueueLink2
                            {
                                sql = sql,
                                sqljobnumber = "Setsqldata"
                            });
                            Console.WriteLine("（课间文化）多张图片下载完毕转UI：{0}", GlobalStatics.filename);
                        }
                        else
                        {
                            GlobalQueue1.Enqueue(myQueueLink1);
                        }
                    }
                }
            }

            if (myQueueLink1.Code == "501")
            {
                string sql = $"update DownCommands set isFinish='YES' where id={myQueueLink1.id};";
                // The finish is written directly rather than queued, so it completes before
                // ResetAndRestartApp is called.
                SqlJobs.Setsqldata(sql);

                AppLog.Warn("[501指令] 收到服务端设备已被删除指令 (501)，执行本地重置与全进程重启！", LogPrefix);
                // 触发本地自动重置并平滑重启所有终端与后台线程
                ActivationManager.Instance.ResetAndRestartApp("收到服务端 501 设备删除指令");
            }


            if (myQueueLink1.Code == "502")
            {
                // Code 502 queues the finish before any validation, so the row is marked even when
                // deployment is skipped or fails.
                string sql = $"update DownCommands set isFinish='YES' where id={myQueueLink1.id};";
                GlobalQueue2.Enqueue(new MyQueueLink2
                {
                    sql = sql,
                    sqljobnumber = "Setsqldata"
                });
                try
                {
                    string equipmentId = GlobalStatics.equipmentId;
                    // A null, blank or literal "NO" id stops here, and the return leaves DoCommand
                    // entirely.
                    if (string.IsNullOrWhiteSpace(equipmentId) || equipmentId == "NO")
                    {
                        AppLog.Error("[软件安装-启动] 拦截：设备尚未激活或未获取到有效的 EquipmentId，放弃本次部署任务。", null, LogPrefix);
                        return;
                    }

                    // DoCommand returns to its caller at this await; a deployment exception is
                    // logged together with its message.
                    await Services.SoftwareInstaller.SoftwareDeploymentFacade.StartDeploymentAsync(equipmentId);
                }
                catch (Exception ex)
                {
                    AppLog.Error($"[软件安装-启动] 发生不可控异常: {ex.Message}", ex, LogPrefix);
                }
            }

            if (myQueueLink1.Code == "503")
            {
                string sql = $"update DownCommands set isFinish='YES' where id={myQueueLink1.id};";
                GlobalQueue2.Enqueue(new MyQueueLink2
                {
                    sql = sql,
                    sqljobnumber = "Setsqldata"
                });

                // Code 503 empties CheckCron.commandPlanListModels after queuing the finish, then
                // queues a request on GlobalQueue3 with empty data and the job name below.
                CheckCron.commandPlanListModels.Clear();
                // 投递获取设备配置信息请求
                GlobalQueue3.Enqueue(new MyQueueLink3
                {
                    data = "",
                    webnumber = "GetEquipmentConfigurationInformationVORes"
                });
            }

        }
    }
}
