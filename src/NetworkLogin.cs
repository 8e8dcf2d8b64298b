/*
 * Serves as the scene-wide network session object, reached through Instance, which each Awake
 * overwrites. Its session queries return fixed values: not connected, no room joined, zero
 * players, master player, lap -1 and a null ID list, while MaxPlayersInRoom reports 6. The network
 * callbacks route room departures and failures to the frontend or gameplay code. GetClient and
 * GetServer return sibling components on the same GameObject.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Runtime.InteropServices;

public class NetworkLogin : MonoBehaviour
{
    public enum ServerConnectionState
    {
        NotConnected,
        Connecting,
        FinishedConnecting,
        Finished
    }

    public static NetworkLogin Instance = null;
 
    public bool AuthenticatedAndReady { get; private set; }

    /// <summary>
    /// Read by NetworkClient.Start to size its slot table.
    /// </summary>
    public int MaxPlayersInRoom
    {
        get { return MaxPlayers; }
    }

    [DllImport("KERNEL32.DLL")]
    static extern int GetSystemDefaultLCID();

    const string AppID = "YOUR_PHOTON_APP_ID";

    private bool m_connectedToServer = false;
    private bool m_joinedRoom = false;  

    private int m_playerNumInRoom = 0;
    private int MaxPlayers = 6;
    bool m_okToAuthenticate = false;
    private string m_currentPlayerID = string.Empty;

    private bool m_waitForInitialConnection = true;

    bool USEREGIONAL = false;

    private List<int> m_playingPlayers = new List<int>();

    void OnEnable()
    {
        AuthenticatedAndReady = false;
    }

    public ServerConnectionState GetConnectionStatus()
    {
        return ServerConnectionState.NotConnected;
    }

    public void ConnectToServer()
    {

    }


    public bool ConnectedToMaster()
    {
        return false;
    }


    public bool JoinedRoom()
    {
        return false;
    }

    public void LeaveRoom()
    {           
    }

    public int GetPlayerNumber()
    {
        return 0;
    }

    public int GetServerPlayerCount()
    {
        return 0;
    }

    public bool IsMasterPlayer()
    {
        return true;
    }

    public int GetRoomPlayerCount()
    {
        return 0;
    }

    public int GetActualRoomPlayerCount()
    {
        return 0;
    }

    public void ClearAllOnlinePlayers()
    {
    }

    public void IncludeOnlinePlayer(int playerID)
    {
    }

    public void SetCurrentLap(int lapNum)
    {
    }

    public int GetCurrentLap()
    {
        return -1;
    }

    /// <summary>
    /// Returns null when no NetworkClient is on this GameObject.
    /// </summary>
    public NetworkClient GetClient()
    {
        return GetComponent<NetworkClient>();
    }

    public NetworkServer GetServer()
    {
        return GetComponent<NetworkServer>();
    }

    void Awake()
    {
        Instance = this;
    }

    // Use this for initialization
    void Start()
    {
    }

    private void LoginAndAuthenticate()
    {
    }

    // Update is called once per frame
    void Update()
    {
    }

    public void ConnectOnline()
    {
    }

    public void SetRoomInRace(bool openRoom)
    {
    }

    public bool IsRoomInRace()
    {
        return false;
    }

    private void CreateNewRoom()
    {
    }

    public bool IsPlayerLocal(int ID)
    {
        return false;
    }

    void OnConnectedToPhoton()
    {
    }

    void ConnectToNextServer()
    {
    }


    void OnDisconnectedFromPhoton()
    {
    }

    private void ResetConnection()
    {
    }

    class LanguageData
    {
    }

    public void OnConnectedToMaster()
    {
    }

    /// <summary>
    /// When no random room can be joined, a new room is created instead.
    /// </summary>
    public void OnPhotonRandomJoinFailed()
    {
        CreateNewRoom();
    }


    void OnFailedToConnectToPhoton()
    {
        ResetConnection();
    }

    void OnCreatedRoom()
    {

    }

    /// <summary>
    /// Routes the departure to FEMManager while in the frontend state, and otherwise to Gameplay if
    /// it exists.
    /// </summary>
    void OnLeftRoom()
    {
        if (GameEntry.Instance != null && GameEntry.Instance.GetCurrentState() == GameEntry.GameState.Frontend)
        {
            FEMManager.Instance.HumanPlayerLeft();
        }
        else if (Gameplay.Instance != null)
        {
            Gameplay.Instance.HumanPlayerLeft();
        }
    }

    public void OnJoinedRoom()
    {
    }

    public int[] GetPlayerIDList()
    {
        return null;
    }

    void OnReceivedRoomListUpdate()
    {


    }

    /// <summary>
    /// Both room failure callbacks log the failure and reset FEMManager's states.
    /// </summary>
    void OnPhotonCreateRoomFailed()
    {
        Debug.Log("A CreateRoom call failed, most likely the room name is already in use.");
        FEMManager.Instance.ResetStates();
    }

    void OnPhotonJoinRoomFailed()
    {
        Debug.Log("A JoinRoom call failed, most likely the room name does not exist or is full.");
        FEMManager.Instance.ResetStates();
    }

    void OnReceivedRoomList()
    {
    }

    void OnJoinedLobby()
    {

    }

    void OnLeftLobby()
    {
    }
}
