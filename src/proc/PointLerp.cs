/*
 * Moves an object in a straight line between two 2D points over a given time, keeping its z, and
 * can fade a sprite in along the way. The constructor places the object at the start point and
 * enters the Process state, which is the only state update acts in. Reaching progress 1, or
 * calling instant, moves it to Finished.
 */
using UnityEngine;
using UnityEngine.UI;

namespace proc
{
    public class PointLerp : Processable
    {
        private enum AnimState
        {
            None = 0,
            Process,
            Finished
        }

        public PointLerp(GameObject obj, Vector2 from, Vector2 to, float time, bool fast)
        {
            mObject     = obj;
            mFrom       = from;
            mTo         = to;
            // Speed is progress per second: a time of 0.5 gives 2, so the move lasts 0.5 s, or 1 s
            // when fast is false.
            mSpeed      = 1.0f/time;
            if (!fast)
                { mSpeed *= 0.5f; }

            mProgress = 0;
            mAnimState = AnimState.Process;
            updatePosition();
        }

        private void updatePosition()
        {
            float    t = Progress;
            Vector2 pos = Vector2.LerpUnclamped(From, To, t);
            mObject.transform.position = new Vector3(pos.x, pos.y, mObject.transform.position.z);
        }

        private void updateAlpha()
        {
            SpriteRenderer spriteRenderer = AppearAlpha;
            if (spriteRenderer != null)
            {
                // The sprite alpha rises at twice the move rate and reaches 1 at progress 0.5.
                // After that the sprite reference is dropped and no longer touched.
                float val = Progress*2;
                if (val >= 1) { AppearAlpha = null; val = 1;}
                spriteRenderer.color = new Color(spriteRenderer.color.r, spriteRenderer.color.g, spriteRenderer.color.b, val);
            }
        }

        public void update(float dt)
        {
            switch(mAnimState)
            {
            case AnimState.Process:
                {
                    mProgress += dt*mSpeed;
                    if (mProgress >= 1)
                    {
                        mProgress = 1;
                        mAnimState = AnimState.Finished;
                    }
                    updatePosition();
                    updateAlpha();
                }
                break;
            }
        }

        /// <summary>
        /// Jumps to the end position without touching the sprite alpha; a finished instance is left
        /// as it is.
        /// </summary>
        public void instant()
        {
            if (!Finished)
            {
                mProgress = 1;
                mAnimState = AnimState.Finished;
                updatePosition();
            }
        }

        public GameObject Object { get{ return mObject; } }
        public float Progress { get{ return mProgress; } }
        public Vector2 From { get{ return mFrom; } }
        public Vector2 To { get{ return mTo; } }
        public float Speed { get{ return mSpeed; } }
        public bool Finished { get{ return mAnimState == AnimState.Finished; } }
        public SpriteRenderer AppearAlpha
        {
            get { return mAppearAlpha; }
            // Assigning during the move applies the alpha for the current progress at once.
            set { mAppearAlpha = value;  if (mAnimState == AnimState.Process) { updateAlpha(); } }
        }

        private GameObject mObject;
        private float mProgress = 0;
        private Vector2 mFrom;
        private Vector2 mTo;
        private float mSpeed;
        private AnimState mAnimState = AnimState.None;
        private SpriteRenderer mAppearAlpha;
    }
}
