using System.Threading;
using GalraZo.Definition;

namespace GalraZo.Utilities
{
    /// <summary>
    /// Runs each work item's ThreadProc on a background thread of its own, since the data access
    /// workers loop until they exit.
    /// </summary>
    public class ThreadPoolManager
    {
        private static readonly ThreadPoolManager _instrance = new ThreadPoolManager();

        public static ThreadPoolManager GetInstance()
        {
            return _instrance;
        }

        public void AddWorkItem(IThreadWorkItem item)
        {
            Thread thread = new Thread(item.ThreadProc);
            thread.IsBackground = true;
            thread.Start();
        }
    }
}
