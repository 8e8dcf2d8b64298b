using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Singleton in-race dialog that confirms quitting or retiring, or shows a lost-connection notice,
/// then fades out before leaving.
/// </summary>
public class QuitMenu : MonoBehaviour
{
	public static QuitMenu Instance = null;
	private void Awake()
	{
		// Only the first instance registers; later copies keep running but are not reachable
		// through Instance.
		if (!Instance)
		{
			Instance = this;
		}
	}
	
	public bool InProgress()
	{
		// True while a quit is underway, the dialog is up, or a kickout countdown is running.
		return m_quitState != QuitState.None || m_menuOnscreen || m_kickoutTime > 0.0f;
	}
	public bool QuitInProgress()
	{
		return m_quitState != QuitState.None;
	}

	/// <summary>
	/// Reading clears the flag, so only the first caller after a kickout sees true.
	/// </summary>
	public bool WasKickedOut()
	{
		bool state = m_beingKickedOut;
		m_beingKickedOut = false;
		return state;
	}

	/// <summary>
	/// Reparents the camera to this root so the dialog stays in view, then shows the notice and
	/// starts the countdown to the front end.
	/// </summary>
	public void Kickout()
	{
		if (CameraManager.Instance)
		{
			CameraManager.Instance.SetNewTransform(transform.root);
			CameraManager.Instance.GetCurrentCamera().transform.parent = transform.root;
		}
		// A dialog still up or going away is put away first, with the pause it holds, so the toggle
		// below opens the notice and its countdown runs.
		MenuObject.SetActive(false);
		GameTime.Instance.Pause(false);
		EnableQuitMenu(KickoutTextEnglish);
		
		// Set time out before game exits
		m_kickoutTime = TotalKickoutDialogTime;
		m_beingKickedOut = true;
	}

	// Use this for initialization
	public void Reset()
	{
		m_followPlayerMenu = GetComponent<FollowPlayerMenu>();
		m_quitState = QuitState.None;
		m_menuOnscreen = false;
		m_kickoutTime = 0.0f;
		MenuObject.SetActive(false);
	}

	void Start()
	{
		Reset();
	}
	
	// Update is called once per frame
	void Update()
	{
		if (m_kickoutTime > 0.0f)
		{
			// When the countdown drops below zero the quit proceeds without any fade request; the
			// state machine below then waits for FinishedFading.
			m_kickoutTime -= GameTime.Instance.DeltaTime();
			// If kickout time has run out then quit to FEM
			if (m_kickoutTime < 0.0f)
			{
				m_quitState = QuitState.QuitToFEM;
			}
		}

		if (m_waitForNoInput)
		{
			// The held quit button must be released before it can toggle the dialog again, so one
			// press never opens and closes it.
			if (!InputRemapper.Instance.GetButtonDown("Quit Menu"))
			{
				m_waitForNoInput = false;
			}
		}

		// Handle menu fade outs
		if (m_quitState != QuitState.None)
		{
			// Once a quit is chosen the dialog stays hidden, and nothing below runs until the fade
			// completes.
			MenuObject.SetActive(false);

			// If the FadeManager lets other objects know we are completely faded out then 
			// we can quit all menus
			if (FadeManager.Instance.FinishedFading())
			{
				if (m_quitState == QuitState.QuittingInProgress)
				{
					// m_waitState holds the chosen destination; it only takes effect after the
					// fade, on the next frame.
					m_quitState = m_waitState;

					CameraManager.Instance.SetNearClip(0.05F);
					CameraManager.Instance.SetFarClip(1.0F);
					CameraManager.Instance.SetNewTransform(transform.root);
				}
				else if (m_quitState == QuitState.QuitToFEM)
				{
					if (NetworkLogin.Instance != null && NetworkLogin.Instance.JoinedRoom())
					{
						NetworkLogin.Instance.LeaveRoom();
					}

					if (PlayerManager.Instance != null)
					{
						// Leaves a single replay kart so the front end has something to display;
						// state moves to InProgress, which no branch leaves, so this block runs
						// only once.
						PlayerManager.Instance.DestroyNonHumanPlayers();
						Player replayPlayer = PlayerManager.Instance.AddReplayKart();
						Gameplay.Instance.EnableReplay(replayPlayer);

						m_quitState = QuitState.InProgress;
					}
					else
					{
						m_quitState = QuitState.None;
					}

					if (FEMManager.Instance)
					{
						FEMManager.Instance.ResetStates();
					}

					GameSystem.Instance.GetChampionshipMode().EndChampionshipMode();
					if (ProfileManager.Instance.FTUE == 1)
					{
						FTUE.Instance.State = FTUE.FTUEState.End_Practice;
					}
					GameEntry.Instance.LoadFEM();
				}
				else if (m_quitState == QuitState.QuitGame)
				{
					Application.Quit();
				}
			}

			return;
		}

		// No dialog during loading, startup, or while a kickout is already counting down.
		if ((GameEntry.Instance != null && (!GameEntry.Instance.FinishedLoading() || GameEntry.Instance.GetCurrentState() == GameEntry.GameState.Splash)) || m_kickoutTime > 0.0f)
		{
			return;
		}

		// Check to see if the player wants to access the quit menu
		if (!m_waitForNoInput)
		{
			if (FEMManager.Instance == null || !FEMManager.Instance.ConfigureDialogEnabled())
			{
				if (InputRemapper.Instance.GetButtonDown("Quit Menu"))
				{
					m_waitForNoInput = true;
					if (GameEntry.Instance == null || GameEntry.Instance.GetCurrentState() == GameEntry.GameState.Game)
					{
						// Index 1 reads "Retire" during a race and index 0 reads "Quit" elsewhere;
						// the array order must match.
						EnableQuitMenu(QuitTextEnglish[1]);
					}
					else
					{
						EnableQuitMenu(QuitTextEnglish[0]);
					}
					
					return;
				}
			}
		}

		// If the quit dialog is available to show...
		if (MenuObject.gameObject.activeInHierarchy)
		{
			// If the dialog is going somewhere then just wait for the transition to complete
			if (!m_menuOnscreen)
			{
				// A dismissed dialog is deactivated only after its move-away transition has
				// finished.
				if (!m_followPlayerMenu.InTransition())
				{
					MenuObject.SetActive(false);
				}
			}
			else if (InputRemapper.Instance.GetButtonDown("Button A"))
			{
				AudioSource.PlayClipAtPoint(SelectOptionClip, Vector3.zero);
				// In a race or a joined room, confirming returns to the front end; otherwise it
				// exits the application.
				if (GameEntry.Instance == null || GameEntry.Instance.GetCurrentState() == GameEntry.GameState.Game || (NetworkLogin.Instance != null && NetworkLogin.Instance.JoinedRoom()))
				{
					m_waitState = QuitState.QuitToFEM;
					m_quitState = QuitState.QuittingInProgress;
				}
				else
				{
					m_waitState = QuitState.QuitGame;
					m_quitState = QuitState.QuittingInProgress;
				}
				GameTime.Instance.Pause(false);
				// Tell the fade manager to fade out so other objects know we can quit 
				FadeManager.Instance.FadeOut();
			}
			else if (!m_followPlayerMenu.InTransition())
			{
				// Once the dialog has grown in, the game waits under it
				GameTime.Instance.Pause(true);
			}
		}
	}

	/// <summary>
	/// Toggles the dialog: opens it with the given text if hidden, or sends it away if shown. The
	/// object itself is deactivated later in Update.
	/// </summary>
	void EnableQuitMenu(string dialogText)
	{
		if (!MenuObject.gameObject.activeInHierarchy)
		{
			AudioSource.PlayClipAtPoint(OpenDialogClip, Vector3.zero);
			m_menuOnscreen = true;
			QuitText.text = dialogText;
			MenuObject.SetActive(true);
			m_followPlayerMenu.ForceUpdatePosition();
		}
		else
		{
			AudioSource.PlayClipAtPoint(CloseDialogClip, Vector3.zero);
			GameTime.Instance.Pause(false);
			m_followPlayerMenu.ForceNewPosition(Vector3.zero);
			m_menuOnscreen = false;
		}
	}

	enum QuitState
	{
		None,
		QuitToFEM,
		QuitGame,
		QuittingInProgress,
		InProgress
	}

	[SerializeField] GameObject MenuObject = null;
	[SerializeField] TextMesh QuitText = null;
	[SerializeField] AudioClip OpenDialogClip = null;
	[SerializeField] AudioClip CloseDialogClip = null;
	[SerializeField] AudioClip SelectOptionClip = null;

	/// <summary>
	/// Seconds the lost-connection notice stays up before returning to the front end.
	/// </summary>
	private const float TotalKickoutDialogTime = 1.0f; // Time before boot from game 

	string[] QuitTextEnglish = new string[]{"Confirm to Quit", "Confirm to Retire"};
	string KickoutTextEnglish = "Connection Lost";
	float m_kickoutTime;
	bool m_menuOnscreen;
	bool m_beingKickedOut;
	bool m_waitForNoInput;

	FollowPlayerMenu m_followPlayerMenu;
	QuitState m_quitState, m_waitState;
}
