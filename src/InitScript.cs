/*
 * Boot scene script: it loads the "splash" scene and applies the profile's fullscreen setting
 * through the persistent GameScript on the "game" object.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using System.Collections;

public class InitScript : MonoBehaviour
{
	void Start()
    {
        StartCoroutine(loadCoroutine());

        GameScript gameScript = GameObject.Find("game").GetComponent<GameScript>();
        RenderHelper.refreshResolution(gameScript.ProfileMgr.getBool("fullscreen"));
	}
	
	void Update()
    {
	
	}

    IEnumerator loadCoroutine()
    {
        SceneManager.LoadScene("splash");
		yield break;
    }
}
