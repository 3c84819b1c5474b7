using UnityEngine;

namespace proc
{
    /// <summary>
    /// An animation the Processor runs each frame until Finished.
    /// </summary>
    public interface Processable
    {
        void update(float dt);
        void instant();
        GameObject Object { get; }
        bool Finished { get; }
    }
}
