using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using QuaveTro.Infrastructure.Models;
using QuaveTro.Infrastructure.Services;
using QuaveTro.Shell.Views;
using QuaveTro.Tests.Infrastructure;
using QuaveTro.Tests.ServerCalls;
using WelriVan.Infrastructure.Commons;
using WelriVan.Infrastructure.Utils;
using Xunit;

namespace QuaveTro.Tests.ShellJobs
{
    /// <summary>
    /// The ball's schedule (CalendarDay) and homework windows: the teacher id they read, their requests to the management
    /// server stand-in on 127.0.0.1 and the replies parsed into their models, as the windows send and read them.
    /// </summary>
    public class ScheduleHomeworkTests
    {
        [Fact]
        public async Task ScheduleAndHomework_ForTheStoredTeacher_ParseFromTheServer()
        {
            using (var bench = new ServerBench())
            {
                var lesson = JArray.Parse("[{\"startTime\":\"08:00\",\"endTime\":\"08:45\",\"subject\":\"数学\",\"teacherName\":\"王老师\",\"remark\":\"第一课\"}]");
                var task = JArray.Parse("[{\"title\":\"口算\",\"subject\":\"数学\",\"teacherName\":\"王老师\",\"startDateTime\":\"08:00\",\"endDateTime\":\"18:00\",\"remark\":\"<p>第 12 页</p>\"}]");
                lock (bench.Store)
                {
                    bench.Store.Schedules["77"] = new Dictionary<string, JToken> { ["2026-03-02"] = lesson, ["2026-04-01"] = lesson };
                    bench.Store.Homework["77"] = new Dictionary<string, JToken> { [DateTime.Today.ToString("yyyy-MM-dd")] = task };
                }
                Assert.Null(SQLUIJobs.GetTeacherUserIdFromDb()); // the windows then show their placeholder
                EngineDb.Exec("INSERT INTO TeacherTempInfo (userId) VALUES (77)");
                long? teacher = SQLUIJobs.GetTeacherUserIdFromDb();
                CancellationToken Token() => new CancellationTokenSource(5000).Token;

                // CalendarDay.FetchScheduleFromApiAsync: the displayed month.
                string param = JsonConvert.SerializeObject(new { teacherUserId = teacher, startDate = "2026-03-01", endDate = "2026-03-31" });
                var schedule = JsonConvert.DeserializeObject<ScheduleApiResponse>(
                    await HttpRequest.SendPostAsync(Constant.ApiBaseUrl + "api/v1/teacher-schedule/pc/list", param, Token()));
                Assert.Equal(("00000", "2026-03-02"), (schedule.Code, schedule.Data.Keys.Single()));
                ScheduleItem item = schedule.Data["2026-03-02"].Single();
                Assert.Equal(("08:00", "08:45", "数学", "王老师", "第一课"), (item.StartTime, item.EndTime, item.Subject, item.TeacherName, item.Remark));

                // Homework.FetchHomeworkListFromApiAsync: today's.
                var homework = JsonConvert.DeserializeObject<HomeworkApiResponse>(
                    await HttpRequest.SendPostAsync(Constant.ApiBaseUrl + "api/v1/homework/pc/today" + "/" + teacher, "{}", Token()));
                HomeworkItem work = homework.Data.Single();
                Assert.Equal(("00000", "口算", "数学", "王老师", "<p>第 12 页</p>"), (homework.Code, work.Title, work.Subject, work.TeacherName, work.Remark));

                // A refusal carries its own code, which the windows show with their failure placeholder.
                var refused = JsonConvert.DeserializeObject<ScheduleApiResponse>(
                    await HttpRequest.SendPostAsync(Constant.ApiBaseUrl + "api/v1/teacher-schedule/pc/list", "{}", Token()));
                Assert.Equal("B0001", refused.Code);
            }
        }

        /// <summary>LiveAppointmentWin (the tray): this device's booked live lessons, each with the address that LiveVideo opens.</summary>
        [Fact]
        public async Task LiveAppointments_OfThisDevice_ParseFromTheServer()
        {
            using (var bench = new ServerBench())
            {
                lock (bench.Store)
                    bench.Store.LiveAppointments[ServerBench.Equip] = JArray.Parse("[{title:'公开课',startTime:'2026-03-02 09:00',endTime:'2026-03-02 09:45',liveUrl:'https://live.example/1'}]");

                var response = JsonConvert.DeserializeObject<AppointmentApiResponse>(await HttpRequest.SendGetAsync(
                    Constant.ApiBaseUrl + "api/v1/live-appointment/pc/list", ServerBench.Equip, new CancellationTokenSource(5000).Token));
                AppointmentModel item = response.data.Single();
                Assert.Equal(("00000", "公开课", "2026-03-02 09:00", "https://live.example/1"), (response.code, item.title, item.startTime, item.liveUrl));
            }
        }
    }
}
