/*
 * Process-wide state kept in public static fields: message fields, download and install flags, and
 * timer counters. A set of properties stores nothing here and reads and writes through
 * ActivationManager.Instance.Current. Timeup advances the counters and raises interval flags, and
 * nothing in this class clears those flags. Num13TimeStamp turns a DateTime into milliseconds
 * since the Unix epoch.
 */
using WelriVan.Infrastructure.Models;
using NAudio.Wave;
using System;
using System.Collections.Generic;


namespace WelriVan.Infrastructure.Models
{
    /// <summary>
    ///主窗体的全局静态变量声明
    /// </summary>
    public class GlobalStatics
    {
        #region 全局变量
        /// <summary>
        /// 命令
        /// </summary>
        public static string code;

        /// <summary>
        /// 消息体
        /// </summary>
        public static string msg;

        /// <summary>
        /// 发送端
        /// </summary>
        public static string sendId;
        /// <summary>
        /// 接收端，默认客户端接收到数据以后接收端赋值为本机
        /// </summary>
        public static string receiveId;
        public static int idnow;
        public static string codenow;
        public static string msgnow;
        public static string sendIdnow;
        public static string receiveIdnow;
        public static string isFinishnow;//是否完成377移除，数据保存在本地，3秒后主机收到回复关闭通知
        public static long anzhuangid;//访问安装视频的默认文件id
        public static string programFileID;//安装程序Id

        public static string installPath;
        public static string installupdataid;
        public static int filedownloadid;
        public static bool isSqlDataCopy = true;
        /// <summary>
        /// Set from Constant.ApiBaseUrl once when the type initializes, then held independently.
        /// </summary>
        public static string Shttp = WelriVan.Infrastructure.Commons.Constant.ApiBaseUrl;
        /// <summary>
        /// Several of these flags hold text values such as "NO" or "YES" rather than bools.
        /// </summary>
        public static string SERVERorUI = "SERVER";
        public static string isDown = "NO";
        public static string isInstall = "NO";
        public static bool isNextOne = true;
        public static string isUpdata = "YES";
        public static bool webDown = true;
        public static bool isGetOmeTime = true;
        public static string downid;
        public static string filename;
        public static string isexist;
        public static DateTime StartTime;
        public static bool isNextDate;
        public static DateTime Nowtime;
        public static long randonkey;
        public static bool Is10s;
        public static bool Is60s;

        public static bool Is1800s;
        public static bool Is3600s;
        public static bool Is7200s;

        public static bool Is9600s;
        public static string todayDate;
        /// <summary>
        /// 当天的0点时间戳
        /// </summary>
        public static long DataTimestampForZero;

        /// <summary>
        /// 当天此刻的时间戳
        /// </summary>
        public static long DataTimestamp;

        /// <summary>
        /// 当天的上午8点30分的时间戳
        /// </summary>
        public static long DataTimestampStart;
        public static List<int> DownCommandsQueueList = new List<int>();//用于执行文件下发命令的队列
        //记录中控返回来需求下载下载的文件列表
        public static List<string> fileIdList = new List<string>();

        public static string fileIdWater = String.Empty;

        /// <summary>
        /// Timeup does not touch this field.
        /// </summary>
        public static int timesecond = 0;//每秒计算一次，用于定时功能的判断
        public static int time10s = 0;//每10秒计算一次，用于定时功能的判断
        public static int time15s = 0;//每15秒计算一次，用于定时功能的判断
        /// <summary>
        /// Starts true, unlike Is10s and Is60s, so the flag is already set before the first 15
        /// ticks pass.
        /// </summary>
        public static bool Is15s = true;//15秒是否开启
        public static int time30s = 0;//每30秒计算一次，用于定时功能的判断
        public static bool Is30s = true;//30秒是否开启
        public static int time60s = 0;//每1分钟计算一次，用于定时功能的判断
        public static int time1800s = 0;//每30分钟一次，用于同步计划任务本地和中控

        public static int time3600s = 0;//每1小时一次，用于同步计划任务本地和中控
        public static int time7200s = 0;//每2小时一次，用于同步计划任务本地和中控

        public static int time9600s = 0;//每9600秒一次，用于同步计划任务本地和中控

        /// <summary>
        /// One Random instance for the whole process, created when the type initializes.
        /// </summary>
        public static Random random = new Random();
        public static string defaultMicrophoneId = "";
        public static bool isStartTranssmion = false;

        public static string codeReceive = "";
        public static string receiveMsg = "";
        public static string receiveSendId305 = "";
        public static string receiveReceiveId305 = "";
        public static bool isVedioStop = false;
        public static int vedioCount = 0;
        public static bool vedioCountChange = false;

        /// <summary>
        /// Any remaining use of this field produces a build warning carrying this message.
        /// </summary>
        [Obsolete("该全局变量已废弃，无需再判断该标志位")]
        public static bool IsStreamingAndScreenshots = true;
        public static bool is60sClearPlanlist = true;

        public static bool IsStopStartupTask = false;

        // 新获取身份信息code
        public static bool islive
        {
            // Each get and set goes to the current activation object, so the value is whatever
            // ActivationManager holds at the moment of the call.
            get => WelriVan.Infrastructure.Services.Activation.ActivationManager.Instance.Current.IsLive;
            set => WelriVan.Infrastructure.Services.Activation.ActivationManager.Instance.Current.IsLive = value;
        }
        /// <summary>
        /// Read-only text form of the numeric Status; a Status of 0 reads as "0".
        /// </summary>
        public static string status => WelriVan.Infrastructure.Services.Activation.ActivationManager.Instance.Current.Status.ToString();
        public static string equipmentId
        {
            get => WelriVan.Infrastructure.Services.Activation.ActivationManager.Instance.Current.EquipmentId;
            set => WelriVan.Infrastructure.Services.Activation.ActivationManager.Instance.Current.EquipmentId = value;
        }
        public static string orgCode
        {
            get => WelriVan.Infrastructure.Services.Activation.ActivationManager.Instance.Current.OrgCode;
            set => WelriVan.Infrastructure.Services.Activation.ActivationManager.Instance.Current.OrgCode = value;
        }
        public static string orgId
        {
            get => WelriVan.Infrastructure.Services.Activation.ActivationManager.Instance.Current.OrgId;
            set => WelriVan.Infrastructure.Services.Activation.ActivationManager.Instance.Current.OrgId = value;
        }
        public static string orgIdArr
        {
            get => WelriVan.Infrastructure.Services.Activation.ActivationManager.Instance.Current.OrgIdArr;
            set => WelriVan.Infrastructure.Services.Activation.ActivationManager.Instance.Current.OrgIdArr = value;
        }
        public static string equipmentName
        {
            get => WelriVan.Infrastructure.Services.Activation.ActivationManager.Instance.Current.EquipmentName;
            set => WelriVan.Infrastructure.Services.Activation.ActivationManager.Instance.Current.EquipmentName = value;
        }


        #endregion

        #region 全局函数
        /// <summary>
        /// 计时，用于定时判断
        /// </summary>
        public static void Timeup()
        {
            // Each call counts one tick. A counter that reaches its limit goes back to 0 and sets
            // its flag: with time10s at 9, the next call makes it 10, resets it and sets Is10s.
            time10s++;
            time15s++;
            // Since Is30s starts true, time30s stays at 0 until some other code sets Is30s to
            // false; the next 30 calls then set it again.
            if (Is30s == false)//控制次数（为False的情况下才增加次数，整点计数）
            { time30s++; }
            time60s++;

            time1800s++;
            time3600s++;
            time7200s++;
            time9600s++;
            if (time10s >= 10)//10秒的倍数
            { time10s = 0; Is10s = true; }
            if (time15s >= 15)//15秒的倍数
            { time15s = 0; Is15s = true; }
            if (time30s >= 30)//30秒的倍数
            { time30s = 0; Is30s = true; }//每30秒获取一次编辑文件信息

            if (time60s >= 60)//60秒的倍数
            { time60s = 0; Is60s = true; }

            if (time1800s >= 1800)//
            { time1800s = 0; Is1800s = true; }

            if (time3600s >= 3600)//
            { time3600s = 0; Is3600s = true; }//每小时同步数据

            if (time7200s >= 7200)//
            { time7200s = 0; Is7200s = true; }
            if (time9600s >= 9600)//
            { time9600s = 0; Is9600s = true; }
        }

        public static string GetisLive()
        {
            // Returns the activation Status as text, not the IsLive value that islive exposes.
            return status;
        }

        public static void CheckBenji()
        {
        }
        #endregion

        /// <summary>
        /// 将DateTime时间格式转换为Unix时间戳
        /// </summary>
        /// <param name="time">DateTime时间格式</param>
        public static long Num13TimeStamp(DateTime time)
        {
            DateTime dt = time;
            // Uses the Windows zone id; FindSystemTimeZoneById throws when the machine does not
            // know that zone.
            TimeZoneInfo beijingZone = TimeZoneInfo.FindSystemTimeZoneById("China Standard Time");
            // ConvertTime treats an Unspecified input as local time and returns the same instant
            // as wall-clock time in that zone.
            DateTime beijingTime = TimeZoneInfo.ConvertTime(dt, beijingZone);
            // The wall-clock value is marked Unspecified and converted back to UTC from the same
            // zone, so the instant is unchanged.
            return ConvertToTimestamp(TimeZoneInfo.ConvertTimeToUtc(DateTime.SpecifyKind(beijingTime, DateTimeKind.Unspecified), beijingZone));
        }

        private static long ConvertToTimestamp(DateTime date)
        {
            DateTime Jan1st1970 = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            // The date is already UTC here, so ToUniversalTime leaves it unchanged; the cast drops
            // fractional milliseconds, giving a 13-digit value for current times.
            return (long)(date.ToUniversalTime() - Jan1st1970).TotalMilliseconds;
        }
    }


}
