namespace GalraZo.Definition
{
    /// <summary>
    /// Work that ThreadPoolManager runs on a background thread.
    /// </summary>
    public interface IThreadWorkItem
    {
        void ThreadProc(object state);
    }
}
