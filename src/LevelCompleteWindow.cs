/*
 * Shows a level-complete dialog under the Canvas, using the Caption and TextData set before show,
 * and closes it with hide(true) when OK is clicked.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.SceneManagement;

public class LevelCompleteWindow : UIWindow {

    /// <summary>
    /// Caption and TextData are copied into the panel only in show, so changing them later does not
    /// update an open dialog.
    /// </summary>
    public string Caption = "caption";
    public string TextData = "text data";

	public LevelCompleteWindow() 
    {
		
	}

    public void show()
    {
        GameObject canvas = GameObject.Find("Canvas");
        GameObject dialog_res = Resources.Load("prefabs/ui/dialog_levelcomplete_pref", typeof(GameObject)) as GameObject;
        
        CurrentPanel = GameObject.Instantiate(dialog_res);
        CurrentPanel.transform.SetParent(canvas.transform, false);
		
        CurrentPanel.transform.Find("ok_button").GetComponent<SimpleButtonScript>().addListener(handleOkClick);
		CurrentPanel.transform.Find("comment").GetComponent<Text>().text = TextData;
        CurrentPanel.transform.Find("caption").GetComponent<Text>().text = Caption;
    
        applyAppear();
    }
    
    private void handleOkClick()
    {
        hide(true);
    }
}
