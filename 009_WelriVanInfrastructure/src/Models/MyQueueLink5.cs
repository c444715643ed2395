/*
 * Entry with InstallID and Name; its static list and IsNextOne flag are shared by all instances
 * process-wide.
 */
using System.Collections.Generic;

namespace WelriVan.Infrastructure.Models
{
    public class MyQueueLink5
    {
        public static List<string> myQueueLink5List = new List<string>();
        public static bool IsNextOne = true;
        public string InstallID { get; set; }
        public string Name { get; set; }
    }
}
