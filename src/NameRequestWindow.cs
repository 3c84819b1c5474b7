/*
 * Shows a name-entry dialog prefilled with the given name, validates edits, and closes once the
 * name is acceptable. handleEndEdit trims spaces from both ends and reports an empty name. Unless
 * SingleNameMode is set, it also reports a name that matches an existing profile. It keeps
 * ErrorEnabled in step with the visible error, and the OK button and tryEndEdit act on that flag.
 * With joystick input enabled, a valid end of edit closes the window directly. NameText keeps the
 * last trimmed result for the caller.
 */
using UnityEngine;
using UnityEngine.UI;

public class NameRequestWindow : UIWindow
{
	private GameScript GameScript;
	private InputField InputField;
	private SimpleButtonScript OkButton;
	/// <summary>
	/// True while an error message is visible. It blocks handleOkClick and makes tryEndEdit refocus
	/// the field instead of validating.
	/// </summary>
	private bool ErrorEnabled = false;
	private string InitialPlayerName = string.Empty;
	private bool SingleNameMode;

	public string NameText = string.Empty;
	
	public NameRequestWindow(string initialPlayerName, bool singleNameMode)
	{
		InitialPlayerName = initialPlayerName;
		SingleNameMode = singleNameMode;
		NameText = InitialPlayerName;
	}

	public void show()
	{
		GameObject canvas = GameObject.Find("Canvas");
		GameObject prefab = (GameObject)Resources.Load("prefabs/ui/dialog_namerequest_pref", typeof(GameObject));
		CurrentPanel = GameObject.Instantiate(prefab);
		CurrentPanel.transform.SetParent(canvas.transform, false);

		GameScript = GameObject.Find("game").GetComponent<GameScript>();

		CurrentPanel.transform.Find("caption").GetComponent<Text>().text = GameScript.Localization.getString("enter_name");
		CurrentPanel.transform.Find("InputField").Find("Placeholder").GetComponent<Text>().text = GameScript.Localization.getString("type_name");
		
		InputField = CurrentPanel.transform.Find("InputField").GetComponent<InputField>();
		InputField.text = InitialPlayerName;
		InputField.onEndEdit.AddListener(handleEndEdit);

		OkButton = CurrentPanel.transform.Find("ok_button").GetComponent<SimpleButtonScript>();
		
		OkButton.setText(GameScript.Localization.getString("ok"));
		OkButton.addListener(handleOkClick);
		
		// Runs after CurrentPanel is assigned; earlier calls would return without touching
		// anything.
		hideError();
		
		applyAppear(true, false);

		InputField.ActivateInputField();
	}

	public void forceBeginEdit()
	{
		InputField.ActivateInputField();

		// Clearing the flag lets the next tryEndEdit validate again instead of only refocusing the
		// field.
		if (Joystick.Impl.Enabled)
		{
			ErrorEnabled = false;
		}
	}
	
	public void tryEndEdit()
	{
		if (!ErrorEnabled)
			handleEndEdit(InputField.text);
		else
			forceBeginEdit();
	}

	private void showError(string errorStr)
	{
		Text errorTextComponent = CurrentPanel.transform.Find("error").GetComponent<Text>();
		errorTextComponent.enabled = true;
		errorTextComponent.text = errorStr;
		ErrorEnabled = true;
	}

	private void hideError()
	{
		if (CurrentPanel == null)
			return;

		Text errorTextComponent = CurrentPanel.transform.Find("error").GetComponent<Text>();
		errorTextComponent.enabled = false;
		ErrorEnabled = false;
	}
	
	private void handleEndEdit(string text)
	{
		NameText = text;

		// Removes one space per pass, from the front first. Example: "  Ann " becomes "Ann".
		while (NameText.Length > 0)
		{
			if (NameText[0] == ' ')
				NameText = NameText.Remove(0, 1);
			else if (NameText[NameText.Length-1] == ' ')
				NameText = NameText.Remove(NameText.Length-1);
			else
				break;
		}

		bool valid = true;

		// If trimming changed the text, the field is updated and refocused, and the window stays
		// open even when the trimmed name passes the checks.
		if (text != NameText)
		{
			InputField.text = NameText;
			InputField.ActivateInputField();
			valid = false;
		}

		if (NameText == string.Empty)
		{
			showError(GameScript.Localization.getString("error_name.empty"));
			valid = false;
		}
		else if (!SingleNameMode && GameScript.ProfileMgr.getProfileByName(NameText) != null)
		{
			showError(GameScript.Localization.getString("error_name.exist"));
			valid = false;
		}
		else
		{
			hideError();
		}

		// Without joystick input, the window closes through the OK button instead.
		if (valid && Joystick.Impl.Enabled)
		{
			hide(true);
		}
	}

	private void handleOkClick()
	{
		// Closes only when the last validation left no error and a panel exists.
		if (!ErrorEnabled && CurrentPanel != null)
			hide(true);
	}

    public Joystick.ButtonType JoystickDoneButton
    {
        get { return OkButton.JoystickButton; }
    }
}
