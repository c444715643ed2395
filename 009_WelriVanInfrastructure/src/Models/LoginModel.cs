/*
 * Every member is static although the class is not, so instances carry nothing and each field is
 * one process-wide value. isLive, status, isBenJi and the machine codes are plain strings, and
 * nothing here ties them to the activation values that GlobalStatics forwards.
 */
namespace WelriVan.Infrastructure.Models
{
    public class LoginModel
    {
        public static int Id { get; set; }

        public static string username { get; set; }

        public static string password { get; set; }

        public static string orgCode { get; set; }

        public static string machineCode0 { get; set; }

        public static string macAddress { get; set; }

        public static string equipmentId { get; set; }

        public static string isLive { get; set; }

        public static string isShengHe { get; set; }

        public static string isBenJi { get; set; }

        public static string machineCode1 { get; set; }

        public static string machineCode2 { get; set; }

        public static string machineCode3 { get; set; }

        public static string isShiXiao { get; set; }

        public static string status { get; set; }

        public static string orgId { get; set; }
    }
}
