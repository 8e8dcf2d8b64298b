/*
 * Loads kart prefabs from Resources by kart type, caches them, and spawns and sets up Player karts
 * from them. PreCacheKart fills the cache ahead of time. CreateKart reuses a cached prefab or
 * loads and caches it, then places the instance, sets its player type and seat, builds its
 * geometry and enables local-player controls before activating it. In a joined network room the
 * seat comes from the online connection for that player index.
 */
using UnityEngine;

public class KartManager : MonoBehaviour {
	public enum KartType
	{
		AIKart = 0,
        FEM = 1,
		MainKart = 2,
		/// <summary>
		/// Max is not a kart but the count of types, used to size the prefab cache.
		/// </summary>
		Max = 3
	};

    /// <summary>
    /// Indexed by (int)KartType; an entry stays null until PreCacheKart or CreateKart loads it.
    /// </summary>
    GameObject[] KartObjects = new GameObject[(int)KartType.Max];

	/// <summary>
	/// Static instance of KartManager which allows it to be accessed by any other script.
	/// </summary>
	public static KartManager Instance = null;

	void Awake () {
		// Only the first instance to wake becomes Instance; later ones leave it unchanged.
		if (Instance == null) {
			Instance = this;
		}
	}

    public void PreCacheKart(KartType type) {
        string resourcePath = string.Empty;

        switch( type ) {
            case KartType.AIKart: {
                resourcePath = "Karts/AIKart";
                break;
            }
            case KartType.FEM: {
                resourcePath = "Karts/FEMKart";
                break;
            }
            case KartType.MainKart: {
                resourcePath = "Karts/PlayerKart";
                break;
            }
            default: {
                Debug.LogError("Unsupported kart type");
                break;
            }
        }
        
        // Resources.Load returns null when no prefab exists at the path, and that null is stored
        // too, so CreateKart will try loading again.
        GameObject newItem = (GameObject)Resources.Load(resourcePath, typeof(GameObject));
        KartObjects[(int)type] = newItem;
    }

    public Player CreateKart(KartType type, Player.PlayerType playerType, int playerIndex, int seatIndex, string playerName, Vector3 position, Quaternion rotation)
	{
        GameObject kartToSpawn = null;
 
        int onlinePlayer = 0;        
        
        string resourcePath = string.Empty;
        
        switch( type ) {
            case KartType.AIKart: {
                resourcePath = "Karts/AIKart";
                break;
            }
            case KartType.FEM: {
                resourcePath = "Karts/FEMKart";
                break;
            }
            case KartType.MainKart: {
                resourcePath = "Karts/PlayerKart";
                break;
            }
            default: {
                Debug.LogError("Unsupported kart type");
                break;
            }
        }

        // A playerIndex of -1 marks a kart with no network connection, and onlinePlayer then stays
        // 0.
        if (playerIndex != -1 && NetworkLogin.Instance && NetworkLogin.Instance.JoinedRoom()) {
            onlinePlayer = NetworkLogin.Instance.GetServer().GetPlayerConnectionByIndex(playerIndex).OnlinePlayer;
        }

        //it's a bit odd listing our error states first and doing nothing, but if the preprocessor
        //messes up its really hard to tell, this is much nicer
        if( type == KartType.MainKart && GameEntry.Instance && GameEntry.Instance.GetCurrentState() == GameEntry.GameState.Game
           && NetworkLogin.Instance && NetworkLogin.Instance.JoinedRoom())
        {
            //karts should be spawned by server
        } else {
            // Every other case spawns locally, loading the prefab only when its cache slot is
            // empty.
            GameObject newItem;

            if (KartObjects[(int)type] != null) {
                newItem = KartObjects[(int)type];
            } else {
                newItem = (GameObject)Resources.Load(resourcePath, typeof(GameObject));
                KartObjects[(int)type] = newItem;
            }
            
            if( newItem ) {  
                kartToSpawn = Instantiate(newItem) as GameObject;
            }
        }

		kartToSpawn.transform.position = position;
		kartToSpawn.transform.rotation = rotation;
		
		Player newPlayer = kartToSpawn.GetComponent<Player>();
		newPlayer.SetPlayerType(playerType);
        newPlayer.SeatIndex = seatIndex;

        if (playerIndex != -1 && NetworkLogin.Instance && NetworkLogin.Instance.JoinedRoom()) {
            newPlayer.OnlinePlayerIndex = onlinePlayer;
            // In a room the seat passed in is replaced by the seat the position chooser gives for
            // the online player.
            newPlayer.SeatIndex = GameSystem.Instance.GetPositionChooser().FindSeatPosition(newPlayer.OnlinePlayerIndex);
        }
        
		newPlayer.SetupKartGeometry();
				
		if (newPlayer.GetPlayerType() == Player.PlayerType.Human)
		{
			KartDashboard playerDash = newPlayer.GetComponent<KartDashboard>();
			
			// Only human karts get the dashboard and weapon control enabled; other types keep them
			// as the prefab has them.
			playerDash.enabled = true;            

			if (newPlayer.WeaponControlObject)
			{
				newPlayer.WeaponControlObject.enabled = true;
			}
		}

		// Activated last, after all the setup above is done.
		kartToSpawn.gameObject.SetActive (true);        

		return newPlayer;
	}
	
	// Use this for initialization
	void Start () {
      
	}
	
	// Update is called once per frame
	void Update () {
      
	}
}
