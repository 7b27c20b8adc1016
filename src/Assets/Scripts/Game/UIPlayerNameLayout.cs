/*
 * Runs the player name flow through three containers: entering a name, confirming it, and waiting
 * for the server. The input field starts with a localized prompt, which ContinueClicked treats as
 * no name. A confirmed name is sent with GameSetNameCommand, and the answer comes back through
 * OnPlayerNameChange. A null answer means success and closes the popup after a second. A non-null
 * answer is a suggested name, which is put back into the field with a not-available note.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIPlayerNameLayout : MonoBehaviour
{
	[SerializeField] private GameObject m_enterNameContainer;
	[SerializeField] private GameObject m_confirmationContainer;
	[SerializeField] private GameObject m_waitContainer;

	[SerializeField] private Text m_notificationText;
	[SerializeField] private InputField m_playerName;
	[SerializeField] private Text m_confirmationName;
	[SerializeField] private Button m_continueButton;
	
	[SerializeField] private Text m_waitText;
	
	Transform m_caret;

	/// <summary>
	/// Set only after a successful name change; until then FakeCloseClicked only logs.
	/// </summary>
	bool m_allowFakeClose = false;
	
	/// <summary>
	/// The localized prompt with colons removed, used both as the field's starting text and as the
	/// marker of an untouched field.
	/// </summary>
	private string m_enterNameText;

	protected void Awake()
	{
		DebugUtils.Assert(m_enterNameContainer != null, "m_enterNameContainer");
		DebugUtils.Assert(m_confirmationContainer != null, "m_confirmationContainer");
		DebugUtils.Assert(m_waitContainer != null, "m_waitContainer");
		
		DebugUtils.Assert(m_notificationText != null, "m_notificationText");
		DebugUtils.Assert(m_playerName != null, "m_playerName");
		DebugUtils.Assert(m_confirmationName != null, "m_confirmationName");
		DebugUtils.Assert(m_continueButton != null, "m_continueButton");
		
		DebugUtils.Assert(m_waitText != null, "m_waitText");
		
		m_continueButton.gameObject.SetActive(false);
	}

	void OnEnable()
	{
		if (!SingletonMonoPersistent<GameApplication>.Created)
		{
			return;
		}
		
		m_enterNameText = LS.Get("tr.ui.player_name_enter_name").Replace(":", string.Empty);
		m_playerName.text = m_enterNameText;
		// ValidateInput filters every typed character; OnDisable removes it along with the event
		// handler and any pending ClosePopup.
		m_playerName.onValidateInput += ValidateInput;
		UIMapEvents.OnPlayerNameChange += new UIMapEvents.PlayerNameChangeDelegate(OnPlayerNameChange);
		
		Init();
	}
		
	void OnDisable()
	{
		UIMapEvents.OnPlayerNameChange -= new UIMapEvents.PlayerNameChangeDelegate(OnPlayerNameChange);
		m_playerName.onValidateInput -= ValidateInput;
		CancelInvoke("ClosePopup");
	}
	
	private void Init(bool suggestion = false)
	{
		// analytics
		AnalyticsHub.LogTutorialCompleted("track.player_name.ask:" + suggestion.ToString());	

		m_enterNameContainer.SetActive(true);
		m_confirmationContainer.SetActive(false);
		m_waitContainer.SetActive(false);
		m_notificationText.text = LS.Get(suggestion ? "tr.ui.player_name_not_available" : "tr.ui.player_name_only_once");
		m_playerName.ActivateInputField();
	}
	
	void Update()
	{
		// fight against unity
		if (m_enterNameContainer.activeSelf)
		{
			m_playerName.ActivateInputField();
			
			// The prompt text has a length above zero, so the button shows even before typing;
			// ContinueClicked then resets the field instead of confirming.
			m_continueButton.gameObject.SetActive(m_playerName.text.Length > 0);
		}
		else
		{
			m_continueButton.gameObject.SetActive(false);
		}
	}

	public void ContinueClicked()
	{
		bool showConfirmation = true;

		SingletonMono<MapMain>.Instance.ClickSound();
		// A field that still starts with the prompt, or is empty after trimming, is reset to the
		// prompt instead of going to confirmation.
		if (m_playerName.text.StartsWith(m_enterNameText))
		{
			showConfirmation = false;
		}
		m_playerName.text = m_playerName.text.Trim();
		if (showConfirmation && !m_playerName.text.Equals(string.Empty))
		{
			// analytics
			AnalyticsHub.LogTutorialCompleted("track.player_name.continue");	

			m_enterNameContainer.SetActive(false);
			m_confirmationContainer.SetActive(true);
			m_waitContainer.SetActive(false);
			m_confirmationName.text = m_playerName.text;
		}
		else
		{
			m_playerName.text = m_enterNameText;
		}
	}

	public void OnEndEdit()
	{
		ContinueClicked();
	}
	
	public void ConfirmClicked()
	{
		// analytics
		AnalyticsHub.LogTutorialCompleted("track.player_name.confirm");	

		SingletonMono<MapMain>.Instance.ClickSound();

		m_enterNameContainer.SetActive(false);
		m_confirmationContainer.SetActive(false);
		m_waitContainer.SetActive(true);
		m_waitText.text = LS.Get("tr.ui.player_name_validating");
		GameSetNameCommand.DoIt(m_playerName.text);
	}
	
	private void OnPlayerNameChange(string suggestion)
	{
		// A null answer means the name was accepted; any other value is a suggestion shown for a
		// new try.
		if (suggestion == null)
		{
			m_allowFakeClose = true;
			
			m_waitText.text = LS.Format("tr.ui.player_name_thanks_0", m_playerName.text);
			// ClosePopup retries every second until "playerName" is the current layout, then goes
			// back.
			Invoke("ClosePopup", 1);
		}
		else 
		{
			m_playerName.text = suggestion;
			Init(true);
		}
	}

	private void ClosePopup()
	{
		if (UIShowHide.CurrentLayout == "playerName")
		{			
			UIShowHide.AuxChangeLayout("back");
		}
		else
		{
			Invoke("ClosePopup", 1);
		}
	}
	
	public void CancelClicked()
	{
		SingletonMono<MapMain>.Instance.ClickSound();
		Init();
	}
	
	/// <summary>
	/// Accepts ASCII letters and digits plus + - . _ ' space and !; returning '\0' makes the
	/// InputField drop the character, so 'é' or '@' never appear.
	/// </summary>
	public char ValidateInput(string text, int charIndex, char addedChar)
	{
		if (IsAsciiLetterOrDigit(addedChar) ||
			addedChar == '+' ||
			addedChar == '-' ||
			addedChar == '.' ||
			addedChar == '_' ||
			addedChar == '\'' ||
			addedChar == ' ' ||
			addedChar == '!')
		{
			return addedChar;
		}
		return '\0';
	}
	
	private bool IsAsciiLetterOrDigit(char c)
	{
		return (c >= 'A' && c <= 'Z') || (c >= 'a' && c <= 'z') || (c >= '0' && c <= '9');
	}
	
	void LateUpdate()
	{
		if (m_caret == null)
		{
			// Searched for by name every frame until found, then kept.
			m_caret = Utilities.FindNamedChildObject(transform, "InputField Input Caret");
		}
		// Once found, the caret is moved offscreen, scaled to zero and deactivated every frame.
		if (m_caret != null)
		{
			// oh, zombie unity bugs ...
			m_caret.position = new Vector3(-10000, 0, 0);
			m_caret.localScale = Vector3.zero;
			m_caret.gameObject.SetActive(false);
		}
	}

	public void FakeCloseClicked()
	{
		// analytics
		AnalyticsHub.LogTutorialCompleted("track.player_name.fakeclose");	

		if (m_allowFakeClose)
		{
			UIShowHide.AuxChangeLayout("map");
		}
	}
}
