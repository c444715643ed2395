/*
 * Command plan whose property names equal its JSON keys, so no attributes are needed. Every value,
 * including commandType and loopType, is kept as an unparsed string.
 */
namespace WelriVan.Infrastructure.Models
{
    public class CommandPlanListModel
    {
        public string id { get; set; }

        public string planStatus { get; set; }

        public string commandType { get; set; }

        public string enforce { get; set; }

        public string loopType { get; set; }

        public string loopCron { get; set; }

        public string taskTime { get; set; }

        public string orgId { get; set; }

        public string msgContent { get; set; }

        public string msgPlayModel { get; set; }

        public string msgPlayTimes { get; set; }

        public string fileIds { get; set; }
    }
}
