/*
 * Runs appear and disappear lerps for UI panels through a Processor, which Update advances by
 * frame time. appearWindow queues an AppearLerp and returns it, isFinished asks the Processor
 * about one object, and OnFinished is called when the queue empties.
 */
using UnityEngine;
using proc;
public class UIAffector : MonoBehaviour {
    public delegate void FuncOnFinished();
    private FuncOnFinished funcOnFinished = null;
    private Processor mShowHideObjects = new Processor();

    public AppearLerp appearWindow(GameObject currentPanel, bool appear, bool allowDestroy)
    {
        AppearLerp lerp = new AppearLerp(currentPanel, appear, allowDestroy);
        mShowHideObjects.add(lerp);

        return lerp;
    }

    void Start () {
	
	}
    void Update()
    {
        int countBefore = mShowHideObjects.Processables.Count;
        mShowHideObjects.update(Time.deltaTime);
        int countAfter = mShowHideObjects.Processables.Count;
        // The callback fires only on the frame the Processables count drops from above zero to
        // zero, so it runs once per batch and not on idle frames.
        if (countBefore > 0 && countAfter == 0 && funcOnFinished != null)
        {
            funcOnFinished();
        }
    }

    public bool isFinished(GameObject obj)
    {
        return mShowHideObjects.isFinished(obj);
    }

    public FuncOnFinished OnFinished
    {
        get
        {
            return funcOnFinished;
        }
        set
        {
            funcOnFinished = value;
        }
    }
}
