/*
 * Stores a login lock as a round-trip ("o") timestamp in lock.txt, relative to the current
 * directory; a missing or unparseable file counts as unlocked.
 */
namespace RentalApp.Helpers
{
    public static class LockHelper
    {
        private static readonly string Path = "lock.txt";

        public static void SetLock(DateTime until)
        {
            File.WriteAllText(Path, until.ToString("o"));
        }

        public static DateTime? GetLock()
        {
            if (File.Exists(Path) && DateTime.TryParse(File.ReadAllText(Path), out DateTime dt))
                return dt;
            return null;
        }

        public static bool IsLocked()
        {
            var lockTime = GetLock();
            return lockTime.HasValue && lockTime.Value > DateTime.Now;
        }
    }
}
