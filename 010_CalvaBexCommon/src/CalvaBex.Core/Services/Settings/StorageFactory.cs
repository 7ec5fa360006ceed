/*
 * Exposes one shared FileStorage instance as the settings storage for every caller.
 */
namespace CalvaBex.Common
{
    public class StorageFactory
    {
        private static ISettingsStorage storage = new FileStorage();

        public static ISettingsStorage DefaultStorage
        {
            get { return storage; }
        }
    }
}
