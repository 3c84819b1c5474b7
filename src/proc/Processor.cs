using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

namespace proc
{
    /// <summary>
    /// Runs a list of Processable animations each frame and drops those that report Finished.
    /// Adding one replaces an earlier one of the same concrete type on the same object, so
    /// different kinds can run on one object together. While paused, update does nothing.
    /// </summary>
    internal class Processor
    {
        private bool                mPaused = false;
        private List<Processable>   mProcessables = new List<Processable>();

        public void add(Processable processable)
        {
            // Processables with no object are never treated as duplicates, and only the first
            // match is removed.
            if (processable.Object != null)
            {
                foreach(Processable p in mProcessables)
                {
                    if ((p.GetType() == processable.GetType()) && (p.Object == processable.Object))
                    {
                        mProcessables.Remove(p);
                        break;
                    }
                }
            }
            mProcessables.Add(processable);
        }

        public void update(float dt)
        {
            if (mPaused) { return; }
            // Walks backwards so that RemoveAt does not shift entries not yet visited.
            for(int i=mProcessables.Count-1; i>=0; i--)
            {
                Processable processable = mProcessables[i];
                processable.update(dt);
                if (processable.Finished) { mProcessables.RemoveAt(i); }
            }
        }

        public void cancel(Processable processable)
        {
            mProcessables.Remove(processable);
        }
        
        public void instant(Processable processable)
        {
            // instant runs only if the processable was still queued.
            if (mProcessables.Remove(processable))
            { processable.instant(); }
        }

        public bool isFinished(GameObject obj)
        {
            foreach(Processable processable in mProcessables)
            {
                // Reports on the first queued processable for the object; an object with none
                // counts as finished.
                if (processable.Object == obj) { return processable.Finished; }
            }
            return true;
        }

        public Processable getProcessable(GameObject gameObject)
        {
            foreach(Processable processable in mProcessables)
            {
                if (processable.Object == gameObject) { return processable; }
            }
            return null;
        }

        public List<Processable> Processables { get{ return mProcessables; } }
        public bool Paused { get{ return mPaused; } set{ mPaused = value; } }
        public bool Busy { get{ return mProcessables.Count > 0;} }
    }
}
