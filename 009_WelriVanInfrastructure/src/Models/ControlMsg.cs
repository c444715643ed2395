/*
 * Plain data bag: a string screen and four ints, eventType, x, y and delta, set with no checks.
 */
namespace WelriVan.Infrastructure.Models
{
    public class ControlMsg
    {
        public string screen { get; set; }

        public int eventType { get; set; }

        public int x { get; set; }

        public int y { get; set; }

        public int delta { get; set; }
    }
}
