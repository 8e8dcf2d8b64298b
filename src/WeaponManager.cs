/*
 * Keeps ready-made, inactive copies of each weapon prefab and of three explosion effects, hands
 * them out on request, takes them back, and picks a weapon for a player from a bias table.
 * CreatePools runs from Start and instantiates every pool under one parent object. Each Get method
 * then activates a free copy or, when every copy is busy, reuses the one at that pool's rotating
 * index. Objects go back to their pool either at once through RepoolObject or later, when Update
 * finds that their scheduled time has passed. The Fire methods pass the shot to Gameplay and, when
 * a network login exists, report it to the server.
 */
using UnityEngine;
using System.Collections.Generic;

public class WeaponManager : MonoBehaviour
{
    /// <summary>
    /// Max is not a real weapon; ChooseRandomWeapon starts with it as its value for "nothing chosen
    /// yet".
    /// </summary>
    public enum WeaponType
    {
        Missile,
        Mine,
        Stinger,
        Shield,
        Toxic,
        Reverse,
        Nitro,
        Bombhead,
        Portal,
        Bees,
        Shockwave,
        Max
    };

    /// <summary>
    /// Pool sizes. Each Get method scans at most this many slots, and its rotating index wraps
    /// modulo the same constant. MaxImpactEffects sizes all three explosion pools.
    /// </summary>
    private const int MaxMissiles = 10;
    private const int MaxMines = 10;
    private const int MaxStingers = 10;
    private const int MaxToxic = 10;
    private const int MaxShield = 10;
    private const int MaxReverse = 10;
    private const int MaxBombheads = 10;
    private const int MaxNitro = 6;
    private const int MaxPortals = 6;
    private const int MaxBeehives = 6;
    private const int MaxShockwaves = 6;
    private const int MaxImpactEffects = 10;

    /// <summary>
    /// Templates that CreatePools copies into the pools; the templates themselves are never
    /// activated here.
    /// </summary>
    [SerializeField]
    private GameObject MinePrefab = null;
    [SerializeField]
    private GameObject MissilePrefab = null;
    [SerializeField]
    private GameObject StingerPrefab = null;
    [SerializeField]
    private GameObject ToxicPrefab = null;
    [SerializeField]
    private GameObject ShieldPrefab = null;
    [SerializeField]
    private GameObject ReversePrefab = null;
    [SerializeField]
    private GameObject BombheadPrefab = null;
    [SerializeField]
    private GameObject NitroPrefab = null;
    [SerializeField]
    private GameObject PortalPrefab = null;
    [SerializeField]
    private GameObject BeehivePrefab = null;
    [SerializeField]
    private GameObject ShockwavePrefab = null;
    [SerializeField]
    private AudioSource ToxicFireAudio = null;
    
    /// <summary>
    /// Only ExplosionPrefab and AttachToEntity are read from these templates; each pool slot gets
    /// its own instantiated copy of the particle system.
    /// </summary>
    [SerializeField] ImpactData MissileExplosionData;
    [SerializeField] ImpactData MineExplosionData;
    [SerializeField] ImpactData ReverseExplosionData;

    /// <summary>
    /// Parent object for every pooled copy. It is created in CreatePools as a child of Gameplay's
    /// object, and RepoolObject moves returned objects back under it.
    /// </summary>
    private GameObject m_weaponPool = null;

    /// <summary>
    /// These arrays stay null until CreatePools runs, so the Get methods and RepoolAllObjects need
    /// Start to have run first.
    /// </summary>
    private GameObject[] m_missilePool;
    private GameObject[] m_minePool;
    private GameObject[] m_stingerPool;
    private GameObject[] m_toxicPool;
    private GameObject[] m_shieldPool;
    private GameObject[] m_reversePool;
    private GameObject[] m_bombheadPool;
    private GameObject[] m_nitroPool;
    private GameObject[] m_portalPool;
    private GameObject[] m_beesPool;
    private GameObject[] m_shockwavePool;

    /// <summary>
    /// These are arrays of structs, so CreatePools writes each element's fields in place in the
    /// array.
    /// </summary>
    private ImpactData[] m_missileExplosionPool;
    private ImpactData[] m_reverseExplosionPool;
    private ImpactData[] m_mineExplosionPool;
    
    /// <summary>
    /// Per-pool rotating index: the slot a Get method reuses when no copy is inactive. It advances
    /// on every call.
    /// </summary>
    private int m_missileIndex = 0;
    private int m_mineIndex = 0;
    private int m_stingerIndex = 0;
    private int m_toxicIndex = 0;
    private int m_shieldIndex = 0;
    private int m_reverseIndex = 0;
    private int m_bombheadIndex = 0;
    private int m_nitroIndex = 0;
    private int m_portalindex = 0;
    private int m_beesIndex = 0;
    private int m_shockwaveIndex = 0;
    private int m_mineExplosionIndex = 0;
    private int m_missileExplosionIndex = 0;
    private int m_reverseExplosionIndex = 0;

    [SerializeField]
    public bool ShieldActiveForOneHit = true;
    [SerializeField]
    public float ReverseControlsTime = 8.0f;

	/// <summary>
	/// Bias table for ChooseRandomWeapon, which picks a row from the player's race order. Each
	/// row's flags follow the constructor order: Missile, Mine, Stinger, Shield, Toxic, Reverse,
	/// Nitro, Bombhead, Portal, Bees, Shockwave. Row 0 lists only Mine and Stinger. No row sets
	/// Bombhead.
	/// </summary>
	WeaponBiasData[] m_weaponBiasData = new WeaponBiasData[]
	{
		new WeaponBiasData(false, true, true, false, false, false, false, false, false, false, false),
		new WeaponBiasData(true, true, false, false, false, true, false, false, false, true, true),
		new WeaponBiasData(true, false, true, true, false, true, true, false, false, true, true),
		new WeaponBiasData(true, false, false,  true, true, true, true, false, false, true, true),
		new WeaponBiasData(true, true, false, true, true, false, true, false, true, true, true),
		new WeaponBiasData(true, false, false, true, true, true, true, false, true, true, true)
	};

    /// <summary>
    /// Set by the first instance to run Awake.
    /// </summary>
    public static WeaponManager Instance = null;
    
    /// <summary>
    /// Turns eleven flags into a list of the weapons whose flag is true, kept in enum order.
    /// </summary>
    private class WeaponBiasData
    {
        private List<WeaponType> m_biasWeapons = new List<WeaponType>();

        public WeaponBiasData(bool biasMissile, bool biasMine, bool biasStinger, bool biasShield, bool biasToxic, 
                              bool biasReverse, bool biasNitro, bool biasBombhead, bool biasPortal, bool biasBees, bool biasShockwave)
        {
            if (biasMissile)
            {
                m_biasWeapons.Add(WeaponType.Missile);
            }
            
            if (biasMine)
            {
                m_biasWeapons.Add(WeaponType.Mine);
            }
            
            if (biasStinger)
            {
                m_biasWeapons.Add(WeaponType.Stinger);
            }
            
            if (biasShield)
            {
                m_biasWeapons.Add(WeaponType.Shield);    
            }
            
            if (biasToxic)
            {
                m_biasWeapons.Add(WeaponType.Toxic);
            }
            
            if (biasReverse)
            {
                m_biasWeapons.Add(WeaponType.Reverse);
            }
            
            if (biasNitro)
            {
                m_biasWeapons.Add(WeaponType.Nitro);
            }
            
            if (biasBombhead)
            {
                m_biasWeapons.Add(WeaponType.Bombhead);
            }
            
            if (biasPortal)
            {
                m_biasWeapons.Add(WeaponType.Portal);
            }
            
            if (biasBees)
            {
                m_biasWeapons.Add(WeaponType.Bees);
            }
            
            if (biasShockwave)
            {
                m_biasWeapons.Add(WeaponType.Shockwave);
            }
        }

        /// <summary>
        /// The int overload of Random.Range excludes its upper bound, so each listed weapon is
        /// equally likely. An instance with every flag false would leave the list empty and fail on
        /// indexing.
        /// </summary>
        public WeaponType GetRandomBiasWeapon()
        {
            return m_biasWeapons[Random.Range(0, m_biasWeapons.Count)];
        }
    };
    /// <summary>
    /// Returns every weapon copy to the pool at once. The explosion pools and any timed entries
    /// still waiting in m_repoolDataList are not touched.
    /// </summary>
    public void RepoolAllObjects()
    {
        RepoolCollection(m_missilePool);
        RepoolCollection(m_minePool);
        RepoolCollection(m_stingerPool);
        RepoolCollection(m_toxicPool);
        RepoolCollection(m_shieldPool);
        RepoolCollection(m_reversePool);
        RepoolCollection(m_bombheadPool);
        RepoolCollection(m_nitroPool);
        RepoolCollection(m_portalPool);
        RepoolCollection(m_beesPool);
        RepoolCollection(m_shockwavePool);
    }
    void RepoolCollection(GameObject[] collection)
    {
        for (int i = 0; i < collection.Length; i++)
        {
            RepoolObject(collection[i].gameObject);
        }
    }
    /// <summary>
    /// Missile, Reverse and Bombhead also record the target's online index on the shooter after
    /// sending the event. The other Fire methods send no target.
    /// </summary>
    public void FireMissile(Player currentPlayer, Player targetPlayer)
    {
        Gameplay.Instance.FireWeapon(currentPlayer, targetPlayer, WeaponType.Missile);

        if (NetworkLogin.Instance != null)
        {
            NetworkLogin.Instance.GetServer().SetGameplayEvent(currentPlayer.SeatIndex, NetworkClient.GameplayEvent.FireMissile);
            currentPlayer.WeaponTargetIndex = targetPlayer.OnlinePlayerIndex;
        }
    }

    /// <summary>
    /// Same pattern as FireMissile, including the recorded target index.
    /// </summary>
    public void FireReverse(Player currentPlayer, Player targetPlayer)
    {
        Gameplay.Instance.FireWeapon(currentPlayer, targetPlayer, WeaponType.Reverse);

        if (NetworkLogin.Instance != null)
        {
            NetworkLogin.Instance.GetServer().SetGameplayEvent(currentPlayer.SeatIndex, NetworkClient.GameplayEvent.FireReverse);
            currentPlayer.WeaponTargetIndex = targetPlayer.OnlinePlayerIndex;
        }
    }
    /// <summary>
    /// Fires the Bombhead type and records the target index the same way.
    /// </summary>
    public void Firebomb(Player currentPlayer, Player targetPlayer) 
    {
        Gameplay.Instance.FireWeapon(currentPlayer, targetPlayer, WeaponType.Bombhead);

        if (NetworkLogin.Instance != null)
        {
            NetworkLogin.Instance.GetServer().SetGameplayEvent(currentPlayer.SeatIndex, NetworkClient.GameplayEvent.Bombhead);
            currentPlayer.WeaponTargetIndex = targetPlayer.OnlinePlayerIndex;
        }
    }

    /// <summary>
    /// Sends the event but records no target index.
    /// </summary>
    public void FireMine(Player currentPlayer, Player targetPlayer)
    {
        Gameplay.Instance.FireWeapon(currentPlayer, targetPlayer, WeaponType.Mine);

        if (NetworkLogin.Instance != null)
        {
            NetworkLogin.Instance.GetServer().SetGameplayEvent(currentPlayer.SeatIndex, NetworkClient.GameplayEvent.FireMine);
        }
    }

    public void FireStinger(Player currentPlayer, Player targetPlayer)
    {
        Gameplay.Instance.FireWeapon(currentPlayer, targetPlayer, WeaponType.Stinger);

        if (NetworkLogin.Instance != null)
        {
            NetworkLogin.Instance.GetServer().SetGameplayEvent(currentPlayer.SeatIndex, NetworkClient.GameplayEvent.FireStinger);
        }
    }

    public void FireToxic(Player currentPlayer, Player targetPlayer)
    {
        Gameplay.Instance.FireWeapon(currentPlayer, targetPlayer, WeaponType.Toxic);

        if (NetworkLogin.Instance != null)
        {
            NetworkLogin.Instance.GetServer().SetGameplayEvent(currentPlayer.SeatIndex, NetworkClient.GameplayEvent.Toxic);
        }
    }

    public void FireShield(Player currentPlayer, Player targetPlayer)
    {
        Gameplay.Instance.FireWeapon(currentPlayer, targetPlayer, WeaponType.Shield);

        if (NetworkLogin.Instance != null)
        {
            NetworkLogin.Instance.GetServer().SetGameplayEvent(currentPlayer.SeatIndex, NetworkClient.GameplayEvent.Shield);
        }
    }

    /// <summary>
    /// Unlike most Fire methods, it sends no server event, even online.
    /// </summary>
    public void FireNitro(Player currentPlayer, Player targetPlayer)
    {
        Gameplay.Instance.FireWeapon(currentPlayer, targetPlayer, WeaponType.Nitro);
    }

    public void FirePortal(Player currentPlayer, Player targetPlayer)
    {
        Gameplay.Instance.FireWeapon(currentPlayer, targetPlayer, WeaponType.Portal);

        if (NetworkLogin.Instance != null)
        {
            NetworkLogin.Instance.GetServer().SetGameplayEvent(currentPlayer.SeatIndex, NetworkClient.GameplayEvent.Portal);
        } 
    }

    public void FireBeehiveWeapon(Player currentPlayer, Player targetPlayer)
    {
        Gameplay.Instance.FireWeapon(currentPlayer, targetPlayer, WeaponType.Bees);

        if (NetworkLogin.Instance != null)
        {
            NetworkLogin.Instance.GetServer().SetGameplayEvent(currentPlayer.SeatIndex, NetworkClient.GameplayEvent.Bees);
        }
    }
    /// <summary>
    /// Like FireNitro, it sends no server event.
    /// </summary>
    public void FireShockwave(Player currentPlayer, Player targetPlayer)
    {
        Gameplay.Instance.FireWeapon(currentPlayer, targetPlayer, WeaponType.Shockwave);
        
    }
    /// <summary>
    /// The isPlaying check keeps repeated calls from restarting a clip that is already playing.
    /// </summary>
    public void PlayToxicFireAudio()
    {
        if (!ToxicFireAudio.isPlaying)
        {
            ToxicFireAudio.Play();
        }
    }

    /// <summary>
    /// A later instance does not replace the one already stored in Instance, and it is not
    /// destroyed here either.
    /// </summary>
    void Awake()
    {
        if (!Instance)
        {
            Instance = this;
        }
    }

	/// <summary>
	/// Pools are built in Start rather than Awake. CreatePools reads Gameplay.Instance.
	/// </summary>
	void Start()
	{
        CreatePools();
	}


    /// <summary>
    /// Each entry whose scheduled time has passed is returned to the pool and removed from the
    /// list.
    /// </summary>
    void Update()
    {
        if(m_repoolDataList.Count > 0)
        {
            for (int i = 0; i < m_repoolDataList.Count; ++i)
            {
                if(Time.time > m_repoolDataList[i].time)
                {
                    RepoolObject(m_repoolDataList[i].obj);
                    m_repoolDataList.Remove(m_repoolDataList[i]);
                }
            }
        }
    }

    /// <summary>
    /// Builds every weapon pool and all three explosion pools, each copy parented under
    /// m_weaponPool and left inactive.
    /// </summary>
    void CreatePools()
    {
        m_weaponPool = new GameObject();
        // This line needs Gameplay.Instance to be set already.
        m_weaponPool.transform.parent = Gameplay.Instance.gameObject.transform;
        m_weaponPool.name = "Weapon Pool";

        m_missilePool = new GameObject[MaxMissiles];
        m_minePool = new GameObject[MaxMines];
        m_stingerPool = new GameObject[MaxStingers];
        m_toxicPool = new GameObject[MaxToxic];
        m_shieldPool = new GameObject[MaxShield];
        m_reversePool = new GameObject[MaxReverse];
        m_bombheadPool = new GameObject[MaxBombheads];
        m_nitroPool = new GameObject[MaxNitro];
        m_portalPool = new GameObject[MaxPortals];
        m_beesPool = new GameObject[MaxBeehives];
        m_shockwavePool = new GameObject[MaxShockwaves];

        m_missileExplosionPool = new ImpactData[MaxImpactEffects];
        m_reverseExplosionPool = new ImpactData[MaxImpactEffects];
        m_mineExplosionPool = new ImpactData[MaxImpactEffects];

        for (int i=0; i<MaxMissiles; i++)
		{
			// Deactivating each copy right away is what lets the first Get call find it as free.
			m_missilePool[i] = Instantiate(MissilePrefab) as GameObject;
			m_missilePool[i].transform.parent = m_weaponPool.transform;
			m_missilePool[i].SetActive(false);
		}

		for (int i=0; i<MaxMines; i++)
		{
			m_minePool[i] = Instantiate(MinePrefab) as GameObject;
			m_minePool[i].transform.parent = m_weaponPool.transform;
			m_minePool[i].SetActive(false);
		}
		
		for (int i=0; i<MaxStingers; i++)
		{
			m_stingerPool[i] = Instantiate(StingerPrefab) as GameObject;
			m_stingerPool[i].transform.parent = m_weaponPool.transform;
			m_stingerPool[i].SetActive(false);
		}

		for (int i=0; i<MaxToxic; i++)
		{
			m_toxicPool[i] = Instantiate(ToxicPrefab) as GameObject;
			m_toxicPool[i].transform.parent = m_weaponPool.transform;
			m_toxicPool[i].SetActive(false);
		}

		for (int i=0; i<MaxShield; i++)
		{
			m_shieldPool[i] = Instantiate(ShieldPrefab) as GameObject;
			m_shieldPool[i].transform.parent = m_weaponPool.transform;
			m_shieldPool[i].SetActive(false);
		}

		for (int i=0; i<MaxReverse; i++)
		{
			m_reversePool[i] = Instantiate(ReversePrefab) as GameObject;
			m_reversePool[i].transform.parent = m_weaponPool.transform;
			m_reversePool[i].SetActive(false);
		}
		
		for (int i=0; i<MaxBombheads; i++)
		{
			m_bombheadPool[i] = Instantiate(BombheadPrefab) as GameObject;
			m_bombheadPool[i].transform.parent = m_weaponPool.transform;
			m_bombheadPool[i].SetActive(false);
		}

        for (int i = 0; i < MaxNitro; i++)
        {
            m_nitroPool[i] = Instantiate(NitroPrefab) as GameObject;
            m_nitroPool[i].transform.parent = m_weaponPool.transform;
            m_nitroPool[i].SetActive(false);
        }

        for (int i = 0; i < MaxPortals; i++)
        {
            m_portalPool[i] = Instantiate(PortalPrefab) as GameObject;
            m_portalPool[i].transform.parent = m_weaponPool.transform;
            m_portalPool[i].SetActive(false);
        }

        for (int i = 0; i < MaxBeehives; i++)
        {
            m_beesPool[i] = Instantiate(BeehivePrefab) as GameObject;
            m_beesPool[i].transform.parent = m_weaponPool.transform;
            m_beesPool[i].SetActive(false);
        }
        
        for (int i = 0; i < MaxShockwaves; i++)
        {
            m_shockwavePool[i] = Instantiate(ShockwavePrefab) as GameObject;
            m_shockwavePool[i].transform.parent = m_weaponPool.transform;
            m_shockwavePool[i].SetActive(false);
        }

        // Create the impact objects
        for (int i = 0; i < MaxImpactEffects; i++)
        {
            // The particle system is instantiated from the template, and the AttachToEntity flag
            // is copied beside it.
            m_mineExplosionPool[i].ExplosionPrefab = Instantiate(MineExplosionData.ExplosionPrefab) as ParticleSystem;
            m_mineExplosionPool[i].AttachToEntity = MineExplosionData.AttachToEntity;
            m_mineExplosionPool[i].ExplosionPrefab.gameObject.transform.parent = m_weaponPool.transform;
            m_mineExplosionPool[i].ExplosionPrefab.gameObject.SetActive(false);
        }
        for (int i = 0; i < MaxImpactEffects; i++)
        {
            m_missileExplosionPool[i].ExplosionPrefab = Instantiate(MissileExplosionData.ExplosionPrefab) as ParticleSystem;
            m_missileExplosionPool[i].AttachToEntity = MissileExplosionData.AttachToEntity;
            m_missileExplosionPool[i].ExplosionPrefab.gameObject.transform.parent = m_weaponPool.transform;
            m_missileExplosionPool[i].ExplosionPrefab.gameObject.SetActive(false);
        }
        for (int i = 0; i < MaxImpactEffects; i++)
        {
            m_reverseExplosionPool[i].ExplosionPrefab = Instantiate(ReverseExplosionData.ExplosionPrefab) as ParticleSystem;
            m_reverseExplosionPool[i].AttachToEntity = ReverseExplosionData.AttachToEntity;
            m_reverseExplosionPool[i].ExplosionPrefab.gameObject.transform.parent = m_weaponPool.transform;
            m_reverseExplosionPool[i].ExplosionPrefab.gameObject.SetActive(false);
        }
    }

	/// <summary>
	/// Returns the first inactive missile, scanning from slot 0. If all ten are active, it returns
	/// the slot at m_missileIndex even though that copy is still in use. In that case
	/// SetActive(true) changes nothing, and the caller gets the live object back.
	/// </summary>
	public GameObject GetMissile()
	{
		GameObject obj = null;

		for (int i=0; i<MaxMissiles; i++)
		{
			if (!m_missilePool[i].activeSelf)
			{
				obj = m_missilePool[i];
				break;
			}
		}

		if (!obj)
		{
			obj = m_missilePool[m_missileIndex];
		}

		obj.SetActive(true);
		// The index advances even when a free slot was found. Example: three calls on an empty
		// pool take slots 0, 1 and 2 and leave the index at 3, so if the pool later fills, slot 3
		// is the first to be reused.
		m_missileIndex = (m_missileIndex+1) % MaxMissiles;

		return obj;
	}

	/// <summary>
	/// Same free-slot scan and rotating fallback as GetMissile, over the mine pool.
	/// </summary>
	public GameObject GetMine()
	{
		GameObject obj = null;

		for (int i=0; i<MaxMines; i++)
		{
			if (!m_minePool[i].activeSelf)
			{
				obj = m_minePool[i];
				break;
			}
		}
		
		if (!obj)
		{
			obj = m_minePool[m_mineIndex];
		}
		
		obj.SetActive(true);
		m_mineIndex = (m_mineIndex+1) % MaxMines;

		return obj;
	}

    /// <summary>
    /// Same scan and fallback, over the stinger pool.
    /// </summary>
    public GameObject GetStinger()
	{
		GameObject obj = null;

		for (int i=0; i<MaxStingers; i++)
		{
			if (!m_stingerPool[i].activeSelf)
			{
				obj = m_stingerPool[i];
				break;
			}
		}
		
		if (!obj)
		{
			obj = m_stingerPool[m_stingerIndex];
		}
		
		obj.SetActive(true);
		m_stingerIndex = (m_stingerIndex+1) % MaxStingers;

		return obj;
	}

	/// <summary>
	/// Same scan and fallback, over the toxic pool.
	/// </summary>
	public GameObject GetToxic()
	{
		GameObject obj = null;

		for (int i=0; i<MaxToxic; i++)
		{
			if (!m_toxicPool[i].activeSelf)
			{
				obj = m_toxicPool[i];
				break;
			}
		}
		
		if (!obj)
		{
			obj = m_toxicPool[m_toxicIndex];
		}
		
		obj.SetActive(true);
		m_toxicIndex = (m_toxicIndex+1) % MaxToxic;

		return obj;
	}

	/// <summary>
	/// Same scan and fallback, over the shield pool.
	/// </summary>
	public GameObject GetShield()
	{
		GameObject obj = null;

		for (int i=0; i<MaxShield; i++)
		{
			if (!m_shieldPool[i].activeSelf)
			{
				obj = m_shieldPool[i];
				break;
			}
		}
		
		if (!obj)
		{
			obj = m_shieldPool[m_shieldIndex];
		}
		
		obj.SetActive(true);
		m_shieldIndex = (m_shieldIndex+1) % MaxShield;

		return obj;
	}

	/// <summary>
	/// Same scan and fallback, over the reverse pool.
	/// </summary>
	public GameObject GetReverse()
	{
		GameObject obj = null;

		for (int i=0; i<MaxReverse; i++)
		{
			if (!m_reversePool[i].activeSelf)
			{
				obj = m_reversePool[i];
				break;
			}
		}
		
		if (!obj)
		{
			obj = m_reversePool[m_reverseIndex];
		}
		
		obj.SetActive(true);
		m_reverseIndex = (m_reverseIndex+1) % MaxReverse;

		return obj;
	}
    
    /// <summary>
    /// Same scan and fallback, over the bombhead pool.
    /// </summary>
    public GameObject GetBombhead()
	{
		GameObject obj = null;

		for (int i=0; i<MaxBombheads; i++)
		{
			if (!m_bombheadPool[i].activeSelf)
			{
				obj = m_bombheadPool[i];
				break;
			}
		}
		
		if (!obj)
		{
			obj = m_bombheadPool[m_bombheadIndex];
		}
		
		obj.SetActive(true);
		m_bombheadIndex = (m_bombheadIndex+1) % MaxBombheads;

		return obj;
	}

    /// <summary>
    /// Same scan and fallback, over the six-slot nitro pool, so the index wraps at 6.
    /// </summary>
    public GameObject GetNitro()
    {
        GameObject obj = null;

        for (int i = 0; i < MaxNitro; i++)
        {
            if (!m_nitroPool[i].activeSelf)
            {
                obj = m_nitroPool[i];
                break;
            }
        }

        if (!obj)
        {
            obj = m_nitroPool[m_nitroIndex];
        }

        obj.SetActive(true);
        m_nitroIndex = (m_nitroIndex + 1) % MaxNitro;

        return obj;
    }

    /// <summary>
    /// Same scan and fallback, over the six-slot portal pool.
    /// </summary>
    public GameObject GetPortal()
    {
        GameObject obj = null;

        for (int i = 0; i < MaxPortals; i++)
        {
            if (!m_portalPool[i].activeSelf)
            {
                obj = m_portalPool[i];
                break;
            }
        }

        if (!obj)
        {
            obj = m_portalPool[m_portalindex];
        }

        obj.SetActive(true);
        m_portalindex = (m_portalindex + 1) % MaxPortals;

        return obj;
    }
    
    /// <summary>
    /// Same scan and fallback, over the six-slot beehive pool.
    /// </summary>
    public GameObject GetBeehive()
    {
        GameObject obj = null;

        for (int i = 0; i < MaxBeehives; i++)
        {
            if (!m_beesPool[i].activeSelf)
            {
                obj = m_beesPool[i];
                break;
            }
        }

        if (!obj)
        {
            obj = m_beesPool[m_beesIndex];
        }

        obj.SetActive(true);
        m_beesIndex = (m_beesIndex + 1) % MaxBeehives;

        return obj;
    }
    /// <summary>
    /// Same scan and fallback, over the six-slot shockwave pool.
    /// </summary>
    public GameObject GetShockwave()
    {
        GameObject obj = null;

        for (int i = 0; i < MaxShockwaves; i++)
        {
            if (!m_shockwavePool[i].activeSelf)
            {
                obj = m_shockwavePool[i];
                break;
            }
        }

        if (!obj)
        {
            obj = m_shockwavePool[m_shockwaveIndex];
        }

        obj.SetActive(true);
        m_shockwaveIndex = (m_shockwaveIndex + 1) % MaxShockwaves;

        return obj;
    }

    /// <summary>
    /// Serializable, so the three template fields can be set in the inspector. A pool slot holds
    /// its own copy of the particle system.
    /// </summary>
    [System.Serializable]
    public struct ImpactData
    {
        public ParticleSystem ExplosionPrefab;
        public bool AttachToEntity;
    }
    /// <summary>
    /// One delayed return: the object and the Time.time after which Update sends it back.
    /// </summary>
    public struct RepoolData
    {
        public GameObject obj;
        public float time;
    }
    /// <summary>
    /// Mines and Bombheads share the mine explosion pool. Types without a pool of their own leave
    /// explosion null and show no effect.
    /// </summary>
    public void CreateImpactEffect(GameObject obj, Vector3 position, WeaponType type)
    {
        ParticleSystem explosion = null;
        bool attachToEntity = false;

        // The loop stops as soon as an explosion is found. For a type with no branch, it runs all
        // ten passes without picking anything.
        for(int i = 0; explosion == null && i < MaxImpactEffects; i++)
        {
            if (type == WeaponType.Mine || type == WeaponType.Bombhead)
            {
                // The i < MaxImpactEffects - 1 test means the last slot is never skipped. Example:
                // if slots 0 to 8 are playing and slot 9 is free, slot 9 is used.
                if (m_mineExplosionPool[i].ExplosionPrefab.gameObject.activeSelf && i < MaxImpactEffects - 1)
                {
                    continue;
                }
                explosion = m_mineExplosionPool[i].ExplosionPrefab;
                attachToEntity = m_mineExplosionPool[i].AttachToEntity;

                // This branch runs only on the last slot, when it is also busy. The effect then
                // falls back to the slot at the rotating index.
                if (explosion.gameObject.activeSelf)
                {
                    explosion = m_mineExplosionPool[m_mineExplosionIndex].ExplosionPrefab;
                    attachToEntity = m_mineExplosionPool[m_mineExplosionIndex].AttachToEntity;
                }
                
                // Slots still playing are passed over. Only when all ten are playing is the slot at
                // the rotating index taken again, although it still plays.
                m_mineExplosionIndex = (m_mineExplosionIndex + 1) % MaxImpactEffects;
                break;
            }
            else if(type == WeaponType.Missile)
            {
                if (m_missileExplosionPool[i].ExplosionPrefab.gameObject.activeSelf && i < MaxImpactEffects - 1)
                {
                    continue;
                }
                explosion = m_missileExplosionPool[i].ExplosionPrefab;
                attachToEntity = m_missileExplosionPool[i].AttachToEntity;

                if (explosion.gameObject.activeSelf)
                { 
                    explosion = m_missileExplosionPool[m_missileExplosionIndex].ExplosionPrefab;
                    attachToEntity = m_missileExplosionPool[m_missileExplosionIndex].AttachToEntity;
                }
                
                m_missileExplosionIndex = (m_missileExplosionIndex + 1) % MaxImpactEffects;
                break;
            }
            else if(type == WeaponType.Reverse)
            {
                if (m_reverseExplosionPool[i].ExplosionPrefab.gameObject.activeSelf && i < MaxImpactEffects - 1)
                {
                    continue;
                }
                explosion = m_reverseExplosionPool[i].ExplosionPrefab;
                attachToEntity = m_reverseExplosionPool[i].AttachToEntity;

                if (explosion.gameObject.activeSelf)
                {
                    explosion = m_reverseExplosionPool[m_reverseExplosionIndex].ExplosionPrefab;
                    attachToEntity = m_reverseExplosionPool[m_reverseExplosionIndex].AttachToEntity;
                }
                m_reverseExplosionIndex = (m_reverseExplosionIndex + 1) % MaxImpactEffects;
                break;
            }
        }

        // Weapon types with no explosion branch end up here with no effect.
        if (explosion == null)
        {
            return;
        }

        // Parenting to the hit object makes the effect follow it until Update moves it back under
        // m_weaponPool.
        if(attachToEntity && obj != null)
        {
            explosion.transform.parent = obj.transform;
        }
        
        explosion.gameObject.SetActive(true);
        // Position and rotation are set in world space after parenting, so the effect starts
        // exactly at the given point.
        explosion.transform.position = position;
        explosion.transform.rotation = Quaternion.identity;
        explosion.Play();

        // The effect is handed back once its system duration has elapsed, measured from now.
        RepoolObject(explosion.gameObject, Time.time + explosion.duration);
    }
    /// <summary>
    /// Moving the object back under the pool and deactivating it is what lets the Get scans and
    /// CreateImpactEffect choose it again.
    /// </summary>
    public void RepoolObject(GameObject obj)
    {
        obj.transform.parent = m_weaponPool.transform;
        obj.SetActive(false);
    }
    /// <summary>
    /// Entries waiting for Update to return them. They are added by the timed RepoolObject
    /// overload.
    /// </summary>
    private List<RepoolData> m_repoolDataList = new List<RepoolData>();
    public void RepoolObject(GameObject obj, float timeToRepool)
    {
        RepoolData repoolData = new RepoolData();
        repoolData.obj = obj;
        repoolData.time = timeToRepool;
        m_repoolDataList.Add(repoolData);
    }

	/// <summary>
	/// Picks a weapon from the bias row for the player's race order. It then rejects disallowed
	/// picks and redraws from the same row until one passes, so the result is uniform over the
	/// allowed entries of that row.
	/// </summary>
	public WeaponType ChooseRandomWeapon(Player player)
	{
        WeaponType choosenWeapon = WeaponType.Max;
        bool validWeapon = true;
        // When FTUE is 1, the method always gives a Missile and leaves LastWeaponType unchanged.
        if(ProfileManager.Instance.FTUE == 1)
        {
            return WeaponType.Missile;
        }

        // Order 0 uses row 0. Any other order maps to 5 - ((MaxPlayers - 1) - order). With
        // MaxPlayers of 4, order 3 gives row 5 and order 1 gives row 3. With MaxPlayers of 8,
        // order 1 gives -1, which the clamp raises to row 0.
        int access = player.CurrentRaceOrder;

        if(access > 0)
        {
            access = m_weaponBiasData.Length - 1;
            access -= (PlayerManager.Instance.MaxPlayers - 1) - player.CurrentRaceOrder;
        }

        access = Mathf.Clamp(access, 0, m_weaponBiasData.Length - 1);

		do 
		{
            validWeapon = true;
            choosenWeapon = m_weaponBiasData[access].GetRandomBiasWeapon();
            // The Toxic check runs both when no NetworkLogin exists and when one exists but has
            // not joined a room.
            if (!NetworkLogin.Instance || !NetworkLogin.Instance.JoinedRoom())
            {
                if (choosenWeapon == WeaponType.Toxic)
                {
                    // Toxic is only available in online rooms
                    validWeapon = false;
                }
            }
            // The same weapon is never handed out twice in a row to one player. Row 0 still
            // terminates, because it always has the other of Mine and Stinger.
            if (choosenWeapon == player.LastWeaponType)
            {
                validWeapon = false;
            }
            // The Bombhead, Bees and Portal weapons are never chosen
            if (choosenWeapon == WeaponType.Bombhead ||
                      choosenWeapon == WeaponType.Bees ||
                      choosenWeapon == WeaponType.Portal)
            {
                validWeapon = false;
            }
            // Shockwave is rejected as well.
            if(choosenWeapon == WeaponType.Shockwave)
            {
                validWeapon = false;
            }

		} while(!validWeapon);

		// Stored so that the next call can reject the same weapon.
		player.LastWeaponType = choosenWeapon;
		return choosenWeapon;
	}
}
