/*
 * Moves the game between splash, frontend and race scenes, each loaded additively behind a fade.
 * LoadSplash, LoadFEM or LoadGame enters the Loading state and records a pending target. Update
 * then waits for the fade and a short frame delay, after which SetGameState removes old roots and
 * LoadLevel starts the load. A second state machine, m_finishStatus, follows that load: once the
 * scene is ready but held, it shows the loading room, waits, fades, lets the scene activate and
 * hides the room. Both machines share m_loadingStatus and m_loadingLevelBegin.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class GameEntry : MonoBehaviour
{
    /// <summary>
    /// Steps of the loading-room sequence, in the order Update advances them. Deactivate is the
    /// idle step, and FinishedLoading counts both it and Finished as done.
    /// </summary>
    private enum FinishedLoadingStatus
    {
        WaitForLoad,
        Loading,
        FalseWait,
        Activation_PreWait,
        Activation,
        WaitForActivationEnd,
        Finished,
        Deactivate
    }

    public enum GameState
    {
        None = -1,
        Splash,
        Frontend,
        Game,
        Loading,
    }

    /// <summary>
    /// m_finishStatus starts at Finished, so the first Update hides this room.
    /// </summary>
    [SerializeField]
    private GameObject LoadingRoom;

    /// <summary>
    /// Roots of additively loaded scenes, found by name and destroyed on transitions, because
    /// additive loads leave earlier scenes in place.
    /// </summary>
    [SerializeField]
    public string FEMRootName = "FEMRoot";
    [SerializeField]
    public string GameRootName = "GameRoot";
    [SerializeField]
    public string SplashRootName = "SplashRoot";

    [SerializeField]
    private int TargetFramerate = 90;

    [SerializeField]
    private float FalseWaitTime = 2.5f;

    /// <summary>
    /// Must be set with SetTrackToLoad before LoadGame, because the Game transition loads its
    /// Scene.
    /// </summary>
    private TrackList.TrackData m_trackToLoad;
    
    private AsyncOperation m_loadingStatus;
    /// <summary>
    /// LoadLevel sets this and the start of a transition clears it, so WaitForLoad does not mistake
    /// the previous, finished m_loadingStatus for the new load.
    /// </summary>
    private bool m_loadingLevelBegin = false;
    private float m_falseWaitTime;

    private GameState m_gameState = GameState.Loading;
    /// <summary>
    /// While this is not None, Load calls are ignored.
    /// </summary>
    private GameState m_pendingState = GameState.None;
    private GameState m_lastState = GameState.None;
    /// <summary>
    /// -1 when idle; otherwise the number of finished-fade frames left before the pending state is
    /// applied.
    /// </summary>
    private int m_loadingDelay = -1;

    private FinishedLoadingStatus m_finishStatus = FinishedLoadingStatus.Finished;

    public static GameEntry Instance = null;

    public bool FinishedLoading()
    {
        return m_finishStatus == FinishedLoadingStatus.Finished || m_finishStatus == FinishedLoadingStatus.Deactivate;
    }

    public bool IsLoading()
    {
        return (m_gameState == GameState.Loading);
    }

    /// <summary>
    /// During a transition this returns the state it started from. For the first load, begun from
    /// the initial Loading value, it returns Loading.
    /// </summary>
    public GameState GetCurrentState()
    {
        if (m_gameState == GameState.Loading)
        {
            return m_lastState;
        }
        else
        {
            return m_gameState;
        }
    }

	void Awake() 
    {
        // Only the first instance registers; later ones do not replace it.
        if (!Instance)
        {
            Instance = this;
        }

	}

    void Start()
    {
        LoadSplash();



        Application.targetFrameRate = TargetFramerate;
        Application.runInBackground = true;

        if (!Application.isEditor)
        {
            Screen.showCursor = false;
            Screen.lockCursor = true;
        }

        // The handler only logs the parameters.
        Merge.MSDK.URLParametersReceived += ActOnURLParameterChange;
    }

    void Update()
    {
        // Each frame, forces the camera that matches the SDK override and disables the other SDK's
        // camera object.
        if (GameSystem.Instance.SDKOverride == GameSystem.SDKType.Cardboard)
        {
            if (CameraManager.Instance.GetCameraByType(CameraManager.CameraType.Merge).gameObject.activeSelf == true)
            {
                CameraManager.Instance.GetCameraByType(CameraManager.CameraType.Merge).gameObject.SetActive(false);
            }

            if (CameraManager.Instance.GetCurrentType() != CameraManager.CameraType.Cardboard)
            {
                CameraManager.Instance.UpdateCameraSelection(CameraManager.CameraType.Cardboard);
            }
        }
        else if (GameSystem.Instance.SDKOverride == GameSystem.SDKType.Merge)
        {
            if (CameraManager.Instance.GetCameraByType(CameraManager.CameraType.Cardboard).gameObject.activeSelf == true)
            {
                CameraManager.Instance.GetCameraByType(CameraManager.CameraType.Cardboard).gameObject.SetActive(false);
            }

            if (CameraManager.Instance.GetCurrentType() != CameraManager.CameraType.Merge)
            {
                CameraManager.Instance.UpdateCameraSelection(CameraManager.CameraType.Merge);
            }
        }

        switch (m_finishStatus)
        {
            case FinishedLoadingStatus.WaitForLoad:
                if (m_loadingStatus != null && m_loadingLevelBegin == true)
                {
                    m_finishStatus = FinishedLoadingStatus.Loading;
                }
                break;
            
            case FinishedLoadingStatus.Loading:
                //Wait until fully loaded, but not active!
                if (m_loadingStatus != null && m_loadingStatus.allowSceneActivation == false && m_loadingStatus.progress >= 0.9f)
                {
                    StartLoadingRoom();

                    m_finishStatus = FinishedLoadingStatus.FalseWait;
                    // The countdown below runs only while no fade is in progress, so the room
                    // stays up at least this long after its fade completes.
                    m_falseWaitTime = FalseWaitTime;
                }
                break;

            case FinishedLoadingStatus.FalseWait:
                if(FadeManager.Instance.FinishedFading() == true)
                {
                    m_falseWaitTime -= Time.deltaTime;
                    //Hold things until we just have the loading room
                    if (m_falseWaitTime <= 0.0f)
                    {
                        // A further 0.5 seconds of finished-fade time follow before activation.
                        FadeManager.Instance.FadeOut();
                        //allow it to fade in
                        m_falseWaitTime = 0.5f;
                        m_finishStatus = FinishedLoadingStatus.Activation_PreWait;
                    }
                }
                break;
            
            case FinishedLoadingStatus.Activation_PreWait:
                //Wait till fade in is done then start switching scene
                if(FadeManager.Instance.FinishedFading() == true)
                {
                    m_falseWaitTime -= Time.deltaTime;
                    if(m_falseWaitTime <= 0.0f)
                    {
                        m_finishStatus = FinishedLoadingStatus.Activation;
                    }
                }
                break;
            
            case FinishedLoadingStatus.Activation:                
                if(FadeManager.Instance.FinishedFading() == true)
                {                    
                    m_loadingStatus.allowSceneActivation = true;
                    m_finishStatus = FinishedLoadingStatus.WaitForActivationEnd;
                }
                break;

            case FinishedLoadingStatus.WaitForActivationEnd:
                // Waits until the load is done and the room is active; if the room is hidden in
                // the meantime, the sequence stays here.
                if (LoadingRoom != null && LoadingRoom.activeSelf == true)
                {
                    if(m_loadingStatus != null && m_loadingStatus.isDone == true)
                    {
                        m_finishStatus = FinishedLoadingStatus.Finished;
                    }
                }
                break;
            
            case FinishedLoadingStatus.Finished:
                //Undo grabbings                
                CameraManager.Instance.GetCurrentCamera().transform.parent = null;
                // Finished lasts one frame before parking in Deactivate.
                this.LoadingRoom.gameObject.SetActive(false);
                m_finishStatus = FinishedLoadingStatus.Deactivate;
                break;

            case FinishedLoadingStatus.Deactivate:
                break;
        }

		switch (m_gameState)
		{
			case GameState.Loading:
				//Fade fully out
				if (FadeManager.Instance.FinishedFading())
				{
                    // The first finished-fade frame arms the delay, and each later one counts it
                    // down. Example: armed at 6, it reaches 0 on the sixth following such frame,
                    // and the pending state is then applied.
                    if (m_loadingDelay == -1)
                    {
                        if (CameraManager.Instance != null)
                        {
                            m_loadingLevelBegin = false;                            

                            m_loadingDelay = 6;
                            CameraManager.Instance.ResetAllCameras();

                            // With nothing pending, the loading-room steps are skipped.
                            if (m_pendingState == GameState.None)
                            {
                                m_finishStatus = FinishedLoadingStatus.Deactivate; //lazy skipping of faded loading room
                            }
                            else
                            {
                                m_finishStatus = FinishedLoadingStatus.WaitForLoad;
                            }
                        }
                    }
                    else
                    {
                        --m_loadingDelay;
                        if (m_loadingDelay == 0)
                        {
                            m_loadingDelay = -1;
                            System.GC.Collect();
                            // Pending is cleared only after the new state starts, so Load calls
                            // stay rejected until then.
                            SetGameState(m_pendingState);
                            SetPendingState(GameState.None);
                        }
                    }                   
				}
				break;
		}
	}

	void SetPendingState(GameState state)
	{
		m_pendingState = state;
	}

	/// <summary>
	/// Saves the outgoing state, then acts on the new one. Loading starts a fade; Splash loads with
	/// activation allowed; Frontend and Game remove old roots and load with activation held for the
	/// loading room.
	/// </summary>
	void SetGameState(GameState state)
	{
        m_lastState = m_gameState;

		m_gameState = state;

		switch (state)
		{
			case GameState.Loading:
				FadeManager.Instance.FadeOut();
				break;

			case GameState.Splash:
				StartCoroutine(LoadLevel("Splash", true));
				break;

			case GameState.Frontend:
                DestroySplash();
                DestroyCurrentScenes();
                StartCoroutine(LoadLevel("FEMMain", false));
                break;
			
			case GameState.Game:
                DestroyCurrentScenes();
                StartCoroutine(LoadLevel(m_trackToLoad.Scene, false));
				break;
		}
	}

    /// <summary>
    /// Ignored while a transition is pending. LoadFEM and LoadGame follow the same check and order.
    /// </summary>
    public void LoadSplash()
    {
        if(m_pendingState != GameState.None)
        {
            return;
        }
        
        SetGameState(GameState.Loading);
        SetPendingState(GameState.Splash);
    }

    public void LoadFEM()
    {
        if(m_pendingState != GameState.None)
        {
            return;
        }

        SetGameState(GameState.Loading);
		SetPendingState(GameState.Frontend);
    }
	
	public void LoadGame()
    {
        if(m_pendingState != GameState.None)
        {
            return;
        }

        SetGameState(GameState.Loading);
        SetPendingState(GameState.Game);
    }

    void DestroySplash()
    {
        GameObject splashRoot = GameObject.Find(SplashRootName);
        if (splashRoot)
        {
            Destroy(splashRoot);
        }
    }
    void DestroyCurrentScenes()
    {
        DestroyFEM();
        DestroyGame();

        //unload all assets
        LightmapSettings.lightmaps = new LightmapData[0];
        Resources.UnloadUnusedAssets();
    }
    void DestroyFEM()
    {
        GameObject femRoot = GameObject.Find(FEMRootName);
        if(femRoot)
        {
            Destroy(femRoot);
        }
    }
    /// <summary>
    /// Shows and prepares the room, hands its transform to the camera manager, and starts the fade
    /// that FalseWait waits on.
    /// </summary>
    void StartLoadingRoom()
    {
        LoadingRoom.gameObject.SetActive(true);
        LoadingRoom.GetComponent<LoadingRoom>().InitialiseLoading();

        CameraManager.Instance.SetNewTransform(LoadingRoom.transform);
        FadeManager.Instance.FadeIn();
    }

    public void SetTrackToLoad(TrackList.TrackData trackData)
    {
        m_trackToLoad = trackData;
    }

    public TrackList.TrackData GetLoadedTrack()
    {
        return m_trackToLoad;
    }

    void DestroyGame()
    {
        GameObject gameRoot = GameObject.Find(GameRootName);
        if(gameRoot)
        {
            Destroy(gameRoot);
        }
    }

    /// <summary>
    /// Sets the flag and replaces m_loadingStatus before yielding, so Update picks up the new
    /// operation; the coroutine ends when the load does.
    /// </summary>
    IEnumerator LoadLevel(string levelName, bool allowActivation)
    {
        m_loadingLevelBegin = true;
        m_loadingStatus = Application.LoadLevelAdditiveAsync(levelName);
        m_loadingStatus.allowSceneActivation = allowActivation;
        yield return m_loadingStatus;
    }

    void ActOnURLParameterChange(List<KeyValuePair<string, string>> urlList)
    {
        Debug.Log("ActOnURLParameterChange urlList = " + string.Join(", ", urlList));
    }
}
