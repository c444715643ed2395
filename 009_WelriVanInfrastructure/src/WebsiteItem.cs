/// <summary>
/// Declared outside any namespace; a flat record with name, count and date, numeric orgId and
/// equipmentId, and string visit fields.
/// </summary>
public class WebsiteItem
{
    public string Name { get; set; }

    public int Count { get; set; }

    public string Date { get; set; }

    public long orgId { get; set; }

    public long equipmentId { get; set; }

    public string visitUrl { get; set; }

    public string visitFrequency { get; set; }

    public string visitTimeStr { get; set; }
}
