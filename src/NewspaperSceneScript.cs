/*
 * Plays a three-page newspaper sequence. Each page is built from a numbered prefab with three
 * localized strings. The coroutine then waits half a second, shows a click-to-continue prompt and
 * waits for skip. After the third page, all pages fade out together over about a second and are
 * destroyed, and Done is set for the caller to poll. Final selects the "final" or "init" string
 * keys and, where a matching sprite resource exists, replaces the page art. MahjongUI may be null,
 * in which case no prompt is shown.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class NewspaperSceneScript : MonoBehaviour
{
	public bool Done = false;
	public MahjongUI MahjongUI;
	public GameScript GameScript;
	public bool Final;
	
	/// <summary>
	/// Set by skip and reset just before each wait, so a skip during the half-second delay is
	/// discarded.
	/// </summary>
	private bool Skip = false;

	private class Newspaper
	{
		GameObject NewspaperObject;
		public SpriteRenderer SpriteRenderer;
		public TextMesh Text1;
		public TextMesh Text2;
		public TextMesh Text3;
		
		public Newspaper(int prefIndex, int index, bool final, string str1, string str2, string str3)
		{
			// Each page takes two sorting slots, art then text, so later pages draw above earlier
			// ones. Example: index 1 gives 6022 for the art and 6023 for its text.
			int orderBase = 6020 + index*2;
			
			GameObject prefab = Resources.Load("prefabs/scene/newspaper" + prefIndex.ToString() + "_pref", typeof(GameObject)) as GameObject;
			NewspaperObject = GameObject.Instantiate(prefab);

			Transform newspaperRoot = NewspaperObject.transform.Find("newspaper");
			
			SpriteRenderer = newspaperRoot.GetComponent<SpriteRenderer>();
			SpriteRenderer.sortingOrder = orderBase;
			
			if (final)
			{
				// Sprite resource names count from 1 while index counts from 0.
				Sprite finalSprite = Resources.Load("gfx/ui/newspaper_final_" + (index+1).ToString(), typeof(Sprite)) as Sprite;
				// When no such sprite exists, the prefab's own sprite stays.
				if (finalSprite != null)
					SpriteRenderer.sprite = finalSprite;
			}

			MeshRenderer mr = newspaperRoot.Find("text1").GetComponent<MeshRenderer>();
			mr.sortingOrder = orderBase + 1;
			Text1 = mr.GetComponent<TextMesh>();
			Text1.text = str1;

			mr = newspaperRoot.Find("text2").GetComponent<MeshRenderer>();
			mr.sortingOrder = orderBase + 1;
			Text2 = mr.GetComponent<TextMesh>();
			Text2.text = str2;

			mr = newspaperRoot.Find("text3").GetComponent<MeshRenderer>();
			mr.sortingOrder = orderBase + 1;
			Text3 = mr.GetComponent<TextMesh>();
			Text3.text = str3;
		}
		
		public void setAlpha(float alpha)
		{
			// Only the alpha changes; each renderer keeps its own colour.
			SpriteRenderer.color = new Color(SpriteRenderer.color.r, SpriteRenderer.color.g, SpriteRenderer.color.b, alpha);
			Text1.color = new Color(Text1.color.r, Text1.color.g, Text1.color.b, alpha);
			Text2.color = new Color(Text2.color.r, Text2.color.g, Text2.color.b, alpha);
			Text3.color = new Color(Text3.color.r, Text3.color.g, Text3.color.b, alpha);
		}
		
		public void hideText()
		{
			Text1.GetComponent<MeshRenderer>().enabled = false;
			Text2.GetComponent<MeshRenderer>().enabled = false;
			Text3.GetComponent<MeshRenderer>().enabled = false;
		}
		
		public void destroy()
		{
			GameObject.Destroy(NewspaperObject);
		}
	}
	
	// Use this for initialization
	void Start()
	{
		StartCoroutine(newspapersCoroutine());
	}
	
	// Update is called once per frame
	void Update()
	{

	}

	IEnumerator newspapersCoroutine()
	{
		List<Newspaper> newspapers = new List<Newspaper>();
		
		string substr = Final ? "final" : "init";
		
		newspapers.Add(new Newspaper(1, 0, Final, GameScript.Localization.getString("newspaper." + substr + ".11"), GameScript.Localization.getString("newspaper." + substr + ".12"), GameScript.Localization.getString("newspaper." + substr + ".13")));
		
		yield return new WaitForSeconds(0.5f);
		
		if (MahjongUI != null)
			MahjongUI.ClickToContinue.show(true);
		
		Skip = false;
		while (!Skip)
			yield return null;
		
		if (MahjongUI != null)
			MahjongUI.ClickToContinue.show(false);

		newspapers.Add(new Newspaper(2, 1, Final, GameScript.Localization.getString("newspaper." + substr + ".21"), GameScript.Localization.getString("newspaper." + substr + ".22"), GameScript.Localization.getString("newspaper." + substr + ".23")));
		
		yield return new WaitForSeconds(0.5f);
		
		if (MahjongUI != null)
			MahjongUI.ClickToContinue.show(true);
		
		Skip = false;
		while (!Skip)
			yield return null;
		
		if (MahjongUI != null)
			MahjongUI.ClickToContinue.show(false);

		newspapers.Add(new Newspaper(3, 2, Final, GameScript.Localization.getString("newspaper." + substr + ".31"), GameScript.Localization.getString("newspaper." + substr + ".32"), GameScript.Localization.getString("newspaper." + substr + ".33")));
		
		yield return new WaitForSeconds(0.5f);

		if (MahjongUI != null)
			MahjongUI.ClickToContinue.show(true);
		
		Skip = false;
		while (!Skip)
			yield return null;
		
		if (MahjongUI != null)
			MahjongUI.ClickToContinue.show(false);

		float alpha = 1.0f;
		bool finished = false;
		
		while (!finished)
		{
			// Alpha drops by 1 per second of frame time, so the fade lasts about one second.
			alpha -= Time.deltaTime;

			if (alpha <= 0)
			{
				finished = true;
				
				// Pages are destroyed on the frame alpha reaches zero, without a last alpha
				// update.
				foreach (Newspaper newspaper in newspapers)
					newspaper.destroy();
			}
			else
			{
				foreach (Newspaper newspaper in newspapers)
					newspaper.setAlpha(alpha);
				
				yield return null;
			}
		}
		
		// Only the flag is set here; this object is not removed.
		Done = true;
	}
	
	public void skip()
	{
		Skip = true;
	}	
}
