// Stand-in for the Unity engine: MonoBehaviour, coroutines and the yield instructions.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class MonoBehaviour : Behaviour
    {
        internal bool mAwoken, mStarted;

        public Coroutine StartCoroutine(IEnumerator routine) { return EngineLoop.startCoroutine(this, routine); }
        public void StopCoroutine(Coroutine routine) { if (routine != null) routine.mDone = true; }
        public void StopCoroutine(IEnumerator routine) { EngineLoop.stopCoroutines(this, routine); }
        public void Invoke(string methodName, float time) { EngineLoop.invoke(this, methodName, time); }
    }

    public class YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour mOwner;
        internal IEnumerator mRoutine;
        internal readonly Stack<IEnumerator> mStack = new Stack<IEnumerator>();
        internal object mWait;
        internal float mResumeAt;
        internal int mYieldFrame;
        internal bool mDone;
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal float mSeconds;
        public WaitForSeconds(float seconds) { mSeconds = seconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }

    // Waits while keepWaiting; run as a nested routine that yields null each frame.
    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current { get { return null; } }
        public bool MoveNext() { return keepWaiting; }
        public virtual void Reset() { }
    }
}
