/*
 * Holds a parsed API reply: a result code, a message and a list of appointment records.
 */
using System.Collections.Generic;
namespace QuaveTro.Shell.Views
{
    public class AppointmentApiResponse
    {
        public string code { get; set; }        // 接口码，如"00000"
        public string msg { get; set; }
        public List<AppointmentModel> data { get; set; }
    }
}
