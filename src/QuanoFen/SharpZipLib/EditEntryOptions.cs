/*
 * Enumerates edit actions for an entry; Delete is its only value.
 */
namespace SharpZipLib
{
    public enum EditEntryOptions
    {
        Delete
    }
}
