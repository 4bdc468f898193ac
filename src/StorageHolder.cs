/// <summary>
/// Holds one static Storage, replaced with a new instance on each Init call.
/// </summary>
public class StorageHolder
{
    public static Storage Storage { get; private set; }
    public static void Init()
    {
        Storage = new Storage();
    }
}
