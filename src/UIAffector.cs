using UnityEngine;
using proc;
public class UIAffector : MonoBehaviour {
    public delegate void FuncOnFinished();
    private FuncOnFinished funcOnFinished = null;
    private Processor mShowHideObjects = new Processor();

    /// <summary>
    /// Queues a show or hide transition for the panel; the returned object lets the caller follow
    /// it.
    /// </summary>
    public AppearLerp appearWindow(GameObject currentPanel, bool appear, bool allowDestroy)
    {
        AppearLerp a1 = new AppearLerp(currentPanel, appear, allowDestroy);
        mShowHideObjects.add(a1);

        return a1;
    }

    void Start () {
	
	}
    void Update()
    {
        int a = mShowHideObjects.Processables.Count;
        mShowHideObjects.update(Time.deltaTime);
        int b = mShowHideObjects.Processables.Count;
        if (a > 0 && b == 0 && funcOnFinished != null)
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
