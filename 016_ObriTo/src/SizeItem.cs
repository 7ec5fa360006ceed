/// <summary>
/// A plain data holder with three settable integer properties and no behavior.
/// </summary>
public class SizeItem
{
    public int diameter { get; set; }

    public int margin { get; set; }

    public int value { get; set; }

    public SizeItem()
    {
    }
}
