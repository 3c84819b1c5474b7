/*
 * Fades a UI object and all its children in or out, scaling it toward or away from the global UI
 * scale, advanced by per-frame update calls. The constructor activates the object and applies the
 * starting state. Progress then runs from 0 to 1, and when a fade-out finishes the object is
 * destroyed or deactivated.
 */
using UnityEngine;
using UnityEngine.UI;

namespace proc
{
    public class AppearLerp : Processable
    {
        public AppearLerp(GameObject obj, bool appear, bool allowDestroy)
        {
            mObject         = obj;
            mAppear         = appear;
            mProgress       = 0;
            mFinished       = false;
            mAllowDestroy   = allowDestroy;

            mObject.SetActive(true);
            updateObject();
        }

        /// <summary>
        /// On each object an Image takes precedence over a Text. The alpha is applied recursively
        /// to all descendants, so their own alpha values are overwritten.
        /// </summary>
        private void setAlpha(GameObject gameObject, float alpha)
        {
            Image image = gameObject.GetComponent<Image>();
            if (image != null)
                { image.color = new Color(image.color.r, image.color.g, image.color.b, alpha); }
            else
            {
                Text text = gameObject.GetComponent<Text>();
                if (text != null)
                    { text.color = new Color(text.color.r, text.color.g, text.color.b, alpha); }
            }
           
            for(int i=0; i<gameObject.transform.childCount; i++)
            {
                GameObject child = gameObject.transform.GetChild(i).gameObject;
                setAlpha(child, alpha);
            }
        }

        private void updateObject()
        {
            float alpha = mAppear ? mProgress : 1-mProgress;
            setAlpha(mObject, alpha);
            // Scale grows from GlobalScale - 0.25 to GlobalScale as alpha goes from 0 to 1; with
            // GlobalScale 1 and alpha 0.5 it is 0.875.
            float scale = UIWindow.GlobalScale - 0.25f + alpha*0.25f;
            mObject.transform.localScale = new Vector3(scale, scale, 1);
        }

        void Processable.update(float dt) 
        {
            float dp = dt*mSpeed;
            // At speed 6 a full fade takes about a sixth of a second. Each step is capped at 0.2,
            // so a long frame cannot complete the fade in fewer than five updates.
            if (dp > 0.2f) { dp = 0.2f; }
            mProgress += dp;
            if (mProgress >= 1) 
            { 
                mProgress = 1;
                mFinished = true; 
                onFinish();
            }
            // After a destroying fade-out mObject is null, so the final visual update is skipped.
            if (mObject != null)
            {
                updateObject();
            } 
        }

        void Processable.instant() 
        { 
            mProgress = 1;
            mFinished = true; 
            onFinish();
            if (mObject != null)
            {
                updateObject();
            }
        }

        private void onFinish()
        {
            if (!mAppear)
            {
                if (mAllowDestroy) { GameObject.Destroy(mObject); mObject = null;}
                else { mObject.SetActive(false); }
            }
        }

        public GameObject Object { get{ return mObject; } }
        public float Progress { get{ return mProgress; } }
        public bool Finished { get{ return mFinished; } }
    
        private bool        mAppear;
        private GameObject  mObject;
        private float       mProgress;
        private bool        mAllowDestroy;
        private float       mSpeed = 6f;
        private bool        mFinished;
    }
}
