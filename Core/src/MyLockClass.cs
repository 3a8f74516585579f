/*
 * Provides a single shared object for process-wide lock statements.
 */
namespace Core
{
    public static class MyLockClass
    {
        public readonly static object LockObj = new object();
    }
}
