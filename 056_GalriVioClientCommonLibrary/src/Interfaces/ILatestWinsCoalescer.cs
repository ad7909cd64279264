/*
 * Reports whether work is pending or processing, can drop pending work, and can be disposed.
 */
namespace GalriVio.Client.CommonLibrary.Interfaces
{
    public interface ILatestWinsCoalescer
    {
        bool HasPending { get; }
        bool IsProcessing { get; }

        void ClearPending();
        void Dispose();
    }
}

namespace GalriVio.Client.CommonLibrary.Services
{
    /// <summary>
    /// Declared in the Services namespace even though it shares this file.
    /// </summary>
    public enum WorkerPhase
    {
        Idle,
        Building,
        Applying
    }
}
