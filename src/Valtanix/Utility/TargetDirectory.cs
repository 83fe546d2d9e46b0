/*
 * Five named directory choices, whose underlying values run from 0 to 4 in declaration order.
 */
namespace Valtanix.Utility {
    public enum TargetDirectory {
        Global,
        DataPath,
        PersistentDataPath,
        Cache,
        StreamingAssets
    }
}
