// Stand-in for the locking part of the CSharpTest.Net.BPlusTree library (Apache-2.0), which no
// package registry here serves.
namespace CSharpTest.Net.Synchronization
{
    public interface ILockFactory
    {
    }

    /// <summary>
    /// Asks the tree to take no locks of its own; the caller locks.
    /// </summary>
    public class IgnoreLockFactory : ILockFactory
    {
    }
}
