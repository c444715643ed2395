namespace QuaveTro.Shell.Views
{
    /// <summary>One booked live lesson of AppointmentApiResponse.data.</summary>
    public class AppointmentModel
    {
        public string title { get; set; }
        public string startTime { get; set; }
        public string endTime { get; set; }
        public string liveUrl { get; set; }
    }
}
