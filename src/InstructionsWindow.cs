/*
 * Shows an instructions dialog. Set Caption and TextData before calling show, which instantiates
 * the prefab under the Canvas and fills in its texts; the close button hides it again.
 */
using UnityEngine;
using UnityEngine.UI;

public class InstructionsWindow : UIWindow
{
	public string Caption = string.Empty;
	public string TextData = string.Empty;

	public InstructionsWindow()
	{
	}
	
	public void show()
	{
		GameObject canvas = GameObject.Find("Canvas");
		GameObject prefab = Resources.Load("prefabs/ui/dialog_instructions_pref", typeof(GameObject)) as GameObject;
		CurrentPanel = GameObject.Instantiate(prefab);
		CurrentPanel.transform.SetParent(canvas.transform, false);
    	CurrentPanel.transform.Find("close_button").GetComponent<SimpleButtonScript>().addListener(handleCloseClick);
		
		CurrentPanel.transform.Find("caption").GetComponent<Text>().text = Caption;
		CurrentPanel.transform.Find("comment").GetComponent<Text>().text = TextData;

		applyAppear(true, false);
	}

	private void handleCloseClick()
	{
		hide(false);
	}
}
