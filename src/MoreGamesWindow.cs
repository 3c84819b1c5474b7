/*
 * Builds a dialog from a prefab under the scene's Canvas and fills its grid cells with banner
 * textures from the promo service. Clicking a banner opens the link that matches it. show maps
 * each grid child's name to a link, and bannerClick finds the clicked object through the event
 * system's current selection and looks up that map. Grid cells beyond the number of definitions
 * are hidden.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System.Collections.Generic;

public class MoreGamesWindow : UIWindow
{
	Dictionary<string, string> Links = new Dictionary<string, string>();
	
	public MoreGamesWindow()
	{
		
	}
	
	public void show()
	{
		// A second show while the panel is still open returns early, so the dialog is never
		// duplicated.
		if (CurrentPanel != null)
			return;
		
		GameObject canvas = GameObject.Find("Canvas");
		GameScript gameScript = GameObject.Find("game").GetComponent<GameScript>();
		
		GameObject prefab = (GameObject)Resources.Load("prefabs/ui/dialog_moregames_pref", typeof(GameObject));
		CurrentPanel = GameObject.Instantiate(prefab);
		CurrentPanel.transform.SetParent(canvas.transform, false);

		CurrentPanel.transform.Find("text").GetComponent<Text>().text = gameScript.Localization.getString("moregames");
		CurrentPanel.transform.Find("close_button").GetComponent<SimpleButtonScript>().addListener(handleCloseClick);

		PromoServiceScript.GameDefinition[] defs = PromoServiceScript.Instance.GameDefinitions;
		
		Transform gridTransform = CurrentPanel.transform.Find("grid");
		
		// The map is emptied because show can run again on the same window, and Add would throw on
		// a name already present.
		Links.Clear();
		
		for (int i = 0; i < gridTransform.childCount; i++)
		{
			Transform child = gridTransform.GetChild(i);
			if (i < defs.Length)
			{
				Texture2D tex = defs[i].LoadedTexture;
				
				// The sprite covers the whole texture, with its pivot at the bottom-left corner
				// (Vector2.zero).
				Sprite sprite = Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), Vector2.zero);
				
				Button button = child.GetComponent<Button>();
				Image image = button.GetComponent<Image>();

				button.onClick.AddListener(bannerClick);
				// Entries are keyed by child name, so two grid cells with the same name would make
				// Add throw.
				Links.Add(child.name, defs[i].Link);
				
				image.sprite = sprite;
			}
			else
			{
				child.gameObject.SetActive(false);
			}
			
		}
		
		
		appear();
	}
	
	void appear()
	{
		applyAppear(true, false);
	}
	
	void bannerClick()
	{
		// The clicked banner is taken from the current selection, so this relies on the button
		// becoming selected when clicked.
		GameObject go = EventSystem.current.currentSelectedGameObject;
		
		if (go != null && Links.ContainsKey(go.name))
			Application.OpenURL(Links[go.name]);
	}
	
	
	void handleCloseClick()
	{
		hide(false);
	}
}
