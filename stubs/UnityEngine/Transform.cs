// Stand-in for the Unity engine: Transform hierarchy (no rotation in position maths) and RectTransform.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Transform : Component, IEnumerable
    {
        internal Transform mParent;
        internal readonly List<Transform> mChildren = new List<Transform>();
        internal Vector3 mLocalPosition;
        internal Vector3 mLocalScale = new Vector3(1f, 1f, 1f);
        internal Quaternion mRotation = Quaternion.Euler(0f, 0f, 0f);
        internal Vector3 mEuler;

        static Vector3 mul(Vector3 a, Vector3 b) { return new Vector3(a.x * b.x, a.y * b.y, a.z * b.z); }
        static float div(float a, float b) { return b == 0f ? 0f : a / b; }

        public Transform parent { get { return mParent; } set { SetParent(value, true); } }
        public int childCount { get { return mChildren.Count; } }
        public Transform GetChild(int index) { return mChildren[index]; }
        public IEnumerator GetEnumerator() { return mChildren.ToArray().GetEnumerator(); }

        public Vector3 localPosition { get { return mLocalPosition; } set { mLocalPosition = value; } }
        public Vector3 localScale { get { return mLocalScale; } set { mLocalScale = value; } }
        public Vector3 lossyScale { get { return mParent == null ? mLocalScale : mul(mParent.lossyScale, mLocalScale); } }
        public Vector3 position
        {
            get
            {
                if (mParent == null) return mLocalPosition;
                Vector3 p = mParent.position, l = mul(mParent.lossyScale, mLocalPosition);
                return new Vector3(p.x + l.x, p.y + l.y, p.z + l.z);
            }
            set
            {
                if (mParent == null) { mLocalPosition = value; return; }
                Vector3 p = mParent.position, s = mParent.lossyScale;
                mLocalPosition = new Vector3(div(value.x - p.x, s.x), div(value.y - p.y, s.y), div(value.z - p.z, s.z));
            }
        }
        public Quaternion rotation { get { return mRotation; } set { mRotation = value; } }
        /// <summary>
        /// Adds the angles to the stored Euler sum and rebuilds the rotation from it, so a rotation
        /// assigned through the rotation property is dropped; Unity's Rotate turns from the current
        /// rotation.
        /// </summary>
        public void Rotate(float xAngle, float yAngle, float zAngle)
        {
            mEuler = new Vector3(mEuler.x + xAngle, mEuler.y + yAngle, mEuler.z + zAngle);
            mRotation = Quaternion.Euler(mEuler.x, mEuler.y, mEuler.z);
        }
        public Matrix4x4 localToWorldMatrix { get { return Matrix4x4.TRS(position, mRotation, lossyScale); } }

        public void SetParent(Transform p) { SetParent(p, true); }
        public void SetParent(Transform p, bool worldPositionStays)
        {
            Vector3 pos = position, scale = lossyScale;
            if ((object)mParent != null) mParent.mChildren.Remove(this); else EngineLoop.sRoots.Remove(gameObject);
            mParent = p;
            if ((object)p != null) p.mChildren.Add(this);
            else if (gameObject.mInScene && !gameObject.mDestroyed) EngineLoop.sRoots.Add(gameObject);
            if (worldPositionStays)
            {
                position = pos;
                Vector3 ps = p == null ? new Vector3(1f, 1f, 1f) : p.lossyScale;
                mLocalScale = new Vector3(div(scale.x, ps.x), div(scale.y, ps.y), div(scale.z, ps.z));
            }
        }

        public void SetAsLastSibling()
        {
            if (mParent != null) { mParent.mChildren.Remove(this); mParent.mChildren.Add(this); }
            else if (EngineLoop.sRoots.Remove(gameObject)) EngineLoop.sRoots.Add(gameObject);
        }

        // Child by name or "a/b" path; a missing one is made as a blank placeholder child.
        public Transform Find(string n)
        {
            Transform cur = this;
            foreach (string part in n.Split('/'))
            {
                Transform next = null;
                foreach (Transform c in cur.mChildren)
                    if (c.name == part) { next = c; break; }
                // Where Unity's Find returns null, this creates the missing child under cur and
                // carries on down the path.
                if (next == null)
                {
                    next = new GameObject(part, true, false).transform;
                    next.gameObject.mInScene = cur.gameObject.mInScene;
                    next.SetParent(cur, false);
                }
                cur = next;
            }
            return cur;
        }
    }

    public class RectTransform : Transform
    {
        public enum Axis { Horizontal, Vertical }
        internal float mWidth = 100f, mHeight = 100f;

        /// <summary>
        /// Assumes a centred pivot: width 200 and height 100 give a rect starting at (-100, -50);
        /// Unity places it by the pivot.
        /// </summary>
        public Rect rect { get { return new Rect(-mWidth / 2f, -mHeight / 2f, mWidth, mHeight); } }
        public void SetSizeWithCurrentAnchors(Axis axis, float size)
        {
            if (axis == Axis.Horizontal) mWidth = size; else mHeight = size;
        }
    }
}
