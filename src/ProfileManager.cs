/*
 * Keeps the game's profile: settings such as volumes, speed and lap count, plus eight slots of
 * per-racer data, of which slot 0 is the local player. Colours come from one fixed palette; slot 0
 * holds a palette index per part in m_colourIndex, which the increment and decrement methods wrap
 * and UpdateColourIndex turns into the actual colour, while other racers take a whole preset from
 * PlayerColourData through ChooseRandomColours. Awake makes the first instance the static
 * Instance, fills defaults and calls LoadProfileData, which overwrites them from PlayerPrefs when
 * a saved name exists. StoreProfileData writes the same keys back and SaveProfileData flushes them
 * to disk.
 */
using UnityEngine;
using System.Xml.Serialization;

public class ProfileManager : MonoBehaviour 
{
	/// <summary>
	/// Values double as indices into PlayerColour, so the enum order and the array order must stay
	/// the same; Max equals the number of colours, 15.
	/// </summary>
	enum PlayerColourType
	{
		Gold,					//Gold Custom Helmet Colour 2
		Silver,					//Silver Custom Helmet Colour 2					
		BabyBlue,				//Baby Blue Custom Helmet Colour 1				
		ElectricYellow,			//Electric Yellow Custom Helmet Colour 2		
		RacingGreen,			//Racing Green Custom Helmet Colour 1
		DarkBlue,				//Dark Blue Custom Helmet Colour 1
		Black,					//Black Custom Helmet Colour 2
		White,					//White Custom Helmet Colour 2
		Violet,					//Violet Custom Helmet Colour 2
		Red,					//Red Custom Helmet Colour 2
		Pink,					//Pink Custom Helmet Colour 1
		AmericanBlue,			//Custom Helmet Colour 1
		FinnishBlue,			//Custom Helmet Colour 1
		Orange,					//Custom Helmet Colour 2
		Turquoise,				//Custom Helmet Colour 2
		Max	
	}

	/// <summary>
	/// One full colour scheme for a racer; Used marks a preset already handed out by
	/// ChooseRandomColours until ResetColours clears it.
	/// </summary>
	public struct PlayerColours
	{
		public PlayerColours(Color kp, Color ks, Color rp, Color rs, Color hp, Color hs, Color ex, bool used)
		{
			KartPrimary = kp;
			KartSecondary = ks;
			RacerPrimary = rp;
			RacerSecondary = rs;
			HelmetPrimary = hp;
			HelmetSecondary = hs;
			Exhaust = ex;
			Used = used;
		}

        public Color HelmetPrimary;
        public Color HelmetSecondary;
        public Color RacerPrimary;
        public Color RacerSecondary;
        public Color KartPrimary;
        public Color KartSecondary;
        public Color Exhaust;
		public bool Used;
	}

	/// <summary>
	/// Per-racer slot. m_colourIndex holds seven palette indices in part order: 0 helmet primary, 1
	/// helmet secondary, 2 racer primary, 3 racer secondary, 4 kart primary, 5 kart secondary, 6
	/// exhaust, matching the cases of UpdateColourIndex and the key groups in StoreProfileData.
	/// Awake allocates it only for slot 0.
	/// </summary>
	public struct PlayerData
	{
		public string       		m_profileName;
		public int					m_enteredName;
		public int					m_aiColourIndex;
		public PlayerColours 		m_playerColours;
		public int[]				m_colourIndex;
		public int					m_hornIndex;
		public int					m_championPoints;
		public Color				OriginalExhaustColour;
	}
	
	/// <summary>
	/// Colours are written as 0 to 255 byte values divided by 255 into Unity's 0 to 1 range, all
	/// fully opaque.
	/// </summary>
	private static Color[] PlayerColour = new Color[] 
	{
		new Color(204.0f / 255.0f, 153.0f / 255.0f, 34.0f / 255.0f, 255.0f / 255.0f),		//Gold
        new Color(154.0f / 255.0f, 165.0f / 255.0f, 165.0f / 255.0f, 255.0f / 255.0f),		//Silver
		new Color(82.0f / 255.0f, 182.0f / 255.0f, 214.0f / 255.0f, 255.0f / 255.0f),		//Baby Blue
		new Color(236.0f / 255.0f, 236.0f / 255.0f, 16.0f / 255.0f, 255.0f / 255.0f),       //Electric Yellow
		new Color(0.0f / 255.0f, 64.0f / 255.0f, 32.0f / 255.0f, 255.0f / 255.0f),          //Racing Green
		new Color(30.0f / 255.0f, 38.0f / 255.0f, 51.0f / 255.0f, 255.0f / 255.0f),         //Dark Blue
		new Color(10.0f / 255.0f, 10.0f / 255.0f, 10.0f / 255.0f, 255.0f / 255.0f),			//Black
		new Color(245.0f / 255.0f, 245.0f / 255.0f, 245.0f / 255.0f, 255.0f / 255.0f),      //White
		new Color(185.0f / 255.0f, 163.0f / 255.0f, 222.0f / 255.0f, 255.0f / 255.0f),      //Violet
		new Color(255.0f / 255.0f, 20.0f / 255.0f, 25.0f / 255.0f, 255.0f / 255.0f),        //Red
		new Color(173.0f / 255.0f, 35.0f / 255.0f, 94.0f / 255.0f, 255.0f / 255.0f),        //Pink
		new Color(0.0f / 255.0f, 32.0f / 255.0f, 96.0f / 255.0f, 255.0f / 255.0f),          //American Blue
		new Color(0.0f / 255.0f, 112.0f / 255.0f, 192.0f / 255.0f, 255.0f / 255.0f),        //Finnish Blue
		new Color(255.0f / 255.0f, 102.0f / 255.0f, 0.0f / 255.0f, 255.0f / 255.0f),        //Orange
		new Color(56.0f / 255.0f, 176.0f / 255.0f, 157.0f / 255.0f, 255.0f / 255.0f)		//Turquoise
	};

    public enum PlayerSpeed
    {
        Slow,
        Medium,
        Fast
    }

    /// <summary>
    /// Twelve presets built from palette entries; ChooseRandomColours stores the position of the
    /// chosen one in m_aiColourIndex, so reordering them changes what those stored positions mean.
    /// </summary>
    public PlayerColours[] PlayerColourData = new PlayerColours[]
    {
        new PlayerColours(PlayerColour[(int)PlayerColourType.FinnishBlue],    PlayerColour[(int)PlayerColourType.White],   PlayerColour[(int)PlayerColourType.Orange],      PlayerColour[(int)PlayerColourType.White],     PlayerColour[(int)PlayerColourType.FinnishBlue],    PlayerColour[(int)PlayerColourType.White],   PlayerColour[(int)PlayerColourType.Orange], false),
        new PlayerColours(PlayerColour[(int)PlayerColourType.Black],          PlayerColour[(int)PlayerColourType.Gold],    PlayerColour[(int)PlayerColourType.Black],          PlayerColour[(int)PlayerColourType.Gold],      PlayerColour[(int)PlayerColourType.Black],          PlayerColour[(int)PlayerColourType.Gold],    PlayerColour[(int)PlayerColourType.White], false),
        new PlayerColours(PlayerColour[(int)PlayerColourType.White],          PlayerColour[(int)PlayerColourType.White],   PlayerColour[(int)PlayerColourType.White],      PlayerColour[(int)PlayerColourType.Red],   PlayerColour[(int)PlayerColourType.White],  PlayerColour[(int)PlayerColourType.Red],   PlayerColour[(int)PlayerColourType.FinnishBlue], false),
        new PlayerColours(PlayerColour[(int)PlayerColourType.Violet],            PlayerColour[(int)PlayerColourType.White],   PlayerColour[(int)PlayerColourType.Violet],            PlayerColour[(int)PlayerColourType.Pink],      PlayerColour[(int)PlayerColourType.Violet],            PlayerColour[(int)PlayerColourType.White],   PlayerColour[(int)PlayerColourType.Pink], false),
        new PlayerColours(PlayerColour[(int)PlayerColourType.ElectricYellow],         PlayerColour[(int)PlayerColourType.Black],    PlayerColour[(int)PlayerColourType.Black],      PlayerColour[(int)PlayerColourType.ElectricYellow],     PlayerColour[(int)PlayerColourType.ElectricYellow],        PlayerColour[(int)PlayerColourType.Black],    PlayerColour[(int)PlayerColourType.AmericanBlue], false),
        new PlayerColours(PlayerColour[(int)PlayerColourType.RacingGreen],    PlayerColour[(int)PlayerColourType.ElectricYellow],    PlayerColour[(int)PlayerColourType.RacingGreen],    PlayerColour[(int)PlayerColourType.ElectricYellow],    PlayerColour[(int)PlayerColourType.RacingGreen],    PlayerColour[(int)PlayerColourType.ElectricYellow],    PlayerColour[(int)PlayerColourType.RacingGreen], false),
        new PlayerColours(PlayerColour[(int)PlayerColourType.DarkBlue],         PlayerColour[(int)PlayerColourType.White],   PlayerColour[(int)PlayerColourType.White],         PlayerColour[(int)PlayerColourType.DarkBlue],       PlayerColour[(int)PlayerColourType.White],         PlayerColour[(int)PlayerColourType.DarkBlue],  PlayerColour[(int)PlayerColourType.White], false),
        new PlayerColours(PlayerColour[(int)PlayerColourType.BabyBlue],     PlayerColour[(int)PlayerColourType.Orange],   PlayerColour[(int)PlayerColourType.Orange],   PlayerColour[(int)PlayerColourType.BabyBlue],       PlayerColour[(int)PlayerColourType.BabyBlue],       PlayerColour[(int)PlayerColourType.Orange],  PlayerColour[(int)PlayerColourType.White], false),
        new PlayerColours(PlayerColour[(int)PlayerColourType.Pink],           PlayerColour[(int)PlayerColourType.White],   PlayerColour[(int)PlayerColourType.White],      PlayerColour[(int)PlayerColourType.Violet],       PlayerColour[(int)PlayerColourType.White],          PlayerColour[(int)PlayerColourType.Pink],     PlayerColour[(int)PlayerColourType.Pink], false),
        new PlayerColours(PlayerColour[(int)PlayerColourType.White],          PlayerColour[(int)PlayerColourType.Red],  PlayerColour[(int)PlayerColourType.White],        PlayerColour[(int)PlayerColourType.AmericanBlue],     PlayerColour[(int)PlayerColourType.White],       PlayerColour[(int)PlayerColourType.AmericanBlue],  PlayerColour[(int)PlayerColourType.Red], false),
		new PlayerColours(PlayerColour[(int)PlayerColourType.Black],          PlayerColour[(int)PlayerColourType.White],   PlayerColour[(int)PlayerColourType.Black],          PlayerColour[(int)PlayerColourType.White],      PlayerColour[(int)PlayerColourType.Black],          PlayerColour[(int)PlayerColourType.White],   PlayerColour[(int)PlayerColourType.White], false),
		new PlayerColours(PlayerColour[(int)PlayerColourType.White],          PlayerColour[(int)PlayerColourType.White],   PlayerColour[(int)PlayerColourType.White],          PlayerColour[(int)PlayerColourType.White],     PlayerColour[(int)PlayerColourType.White],          PlayerColour[(int)PlayerColourType.White],   PlayerColour[(int)PlayerColourType.White], false)
    };

	/// <summary>
	/// Same order as PlayerColourType, so an index kept in m_colourIndex is also the enum value of
	/// that colour; increment and decrement wrap within these 15 entries.
	/// </summary>
	Color[] CustomisationColours = new Color[]
	{
		PlayerColour[(int)PlayerColourType.Gold],
		PlayerColour[(int)PlayerColourType.Silver],
		PlayerColour[(int)PlayerColourType.BabyBlue],
		PlayerColour[(int)PlayerColourType.ElectricYellow],
		PlayerColour[(int)PlayerColourType.RacingGreen],
		PlayerColour[(int)PlayerColourType.DarkBlue],
		PlayerColour[(int)PlayerColourType.Black],
		PlayerColour[(int)PlayerColourType.White],
		PlayerColour[(int)PlayerColourType.Violet],
		PlayerColour[(int)PlayerColourType.Red],
		PlayerColour[(int)PlayerColourType.Pink],
		PlayerColour[(int)PlayerColourType.AmericanBlue],
		PlayerColour[(int)PlayerColourType.FinnishBlue],
		PlayerColour[(int)PlayerColourType.Orange],
		PlayerColour[(int)PlayerColourType.Turquoise]
	};
	
	/// <summary>
	/// Eight racer slots. Slot 0 is the profile that is loaded, stored and customised; the others
	/// are only reset by ClearProfileData and set through SetPlayerData, SetPlayerName,
	/// SetHornIndex or ChooseRandomColours.
	/// </summary>
	private PlayerData[] 		m_playerData = new PlayerData[8];
	
	public float MusicVolume
	{
		get; set;
	}
	public float SFXVolume
	{
		get; set;
	}
	/// <summary>
	/// Saved in PlayerPrefs as the enum's int value, so reordering PlayerSpeed changes what older
	/// saves load as.
	/// </summary>
	public PlayerSpeed Speed
	{
		get; set;
	}
	public float Version
	{
		get; set;
	}
    public int FTUE
    {
        get; set;
    }
    public int NumLaps
    {
        get; set;
    }
	/// <summary>
	/// Set to false by Awake and to true at the end of LoadProfileData, whether or not saved data
	/// was found.
	/// </summary>
	public bool Loaded
	{
		get; set;
	}
	/// <summary>
	/// Starts at 1 so the local profile in slot 0 is kept; colours in m_playerColours are left as
	/// they are, and index arrays are zeroed only where one exists.
	/// </summary>
	public void ClearProfileData()
	{
		for (int i = 1; i < m_playerData.Length; ++i)
		{
			m_playerData[i].m_profileName = string.Empty;
			m_playerData[i].m_enteredName = 0;
			m_playerData[i].m_aiColourIndex = 0;
			m_playerData[i].m_championPoints = 0;
			m_playerData[i].m_hornIndex = 0;
			
			
			if (m_playerData[i].m_colourIndex != null)
			{
				for (int j = 0; j < m_playerData[i].m_colourIndex.Length; ++j)
				{
					m_playerData[i].m_colourIndex[j] = 0;
				}
			}
		}
	}	
	
	/// <summary>
	/// Returns a copy of the struct, so edits to it need SetPlayerData to take effect; the
	/// m_colourIndex array inside is still the same array as the slot's.
	/// </summary>
	public PlayerData GetPlayerData(int index)
	{
		return m_playerData[index];
	}
	
	/// <summary>
	/// The struct is copied into the slot along with its m_colourIndex array reference, so caller
	/// and slot then share one array.
	/// </summary>
	public void SetPlayerData(int index, ref PlayerData data)
	{
		m_playerData[index] = data;
	}
	
	public void SetPlayerName(int index, string name)
	{
		m_playerData[index].m_profileName = name;
	}
	
	/// <summary>
	/// Works on slot 0 only; the index may step past the end here, and UpdateColours wraps it
	/// before use.
	/// </summary>
	public Color IncrementColourOption(int index)
	{
		m_playerData[0].m_colourIndex[index]++;
		
		return UpdateColours(0, index);
	}
	
	/// <summary>
	/// Counterpart of IncrementColourOption; stepping below 0 wraps to the last palette colour.
	/// </summary>
	public Color DecrementColourOptions(int index)
	{
		m_playerData[0].m_colourIndex[index]--;
		
		return UpdateColours(0, index);
	}
	
	/// <summary>
	/// Writes the palette colour at colourValue into the part named by colourIndex and returns it,
	/// e.g. colourIndex 4 with colourValue 9 sets KartPrimary to Red. A colourIndex outside 0 to 6
	/// changes nothing and yields white; colourValue is not range-checked here.
	/// </summary>
	public Color UpdateColourIndex(int playerIndex, int colourIndex, int colourValue)
	{
		switch (colourIndex)
		{
			//helmet primary
			case 0:
				m_playerData[playerIndex].m_playerColours.HelmetPrimary = CustomisationColours[colourValue];
				return CustomisationColours[colourValue];
			//helmet secondary
			case 1:
				m_playerData[playerIndex].m_playerColours.HelmetSecondary = CustomisationColours[colourValue];
				return CustomisationColours[colourValue];
			//racer primary
			case 2:
				m_playerData[playerIndex].m_playerColours.RacerPrimary = CustomisationColours[colourValue];
				return CustomisationColours[colourValue];
			//racer secondary
			case 3:
				m_playerData[playerIndex].m_playerColours.RacerSecondary = CustomisationColours[colourValue];
				return CustomisationColours[colourValue];
			//kart primary
			case 4:
				m_playerData[playerIndex].m_playerColours.KartPrimary = CustomisationColours[colourValue];
				return CustomisationColours[colourValue];
			//kart secondary
			case 5:
				m_playerData[playerIndex].m_playerColours.KartSecondary = CustomisationColours[colourValue];
				return CustomisationColours[colourValue];
			//exhaust
			case 6:
				m_playerData[playerIndex].m_playerColours.Exhaust = CustomisationColours[colourValue];
				// Keeps OriginalExhaustColour equal to the newly chosen exhaust.
				m_playerData[playerIndex].OriginalExhaustColour = m_playerData[playerIndex].m_playerColours.Exhaust;
				return CustomisationColours[colourValue];
			default:
				break;
		}
		return Color.white;
	}
	
	/// <summary>
	/// Wraps the stored index into the palette: with 15 colours, 15 becomes 0 and -1 becomes 14, so
	/// stepping through the options cycles.
	/// </summary>
	private Color UpdateColours(int playerIndex, int index)
	{
		if (m_playerData[playerIndex].m_colourIndex[index] >= CustomisationColours.Length)
		{
			m_playerData[playerIndex].m_colourIndex[index] = 0;
		}
		else if (m_playerData[playerIndex].m_colourIndex[index] < 0)
		{
			m_playerData[playerIndex].m_colourIndex[index] = CustomisationColours.Length - 1;
		}
		
		//make sure players do not pick black for exhaust
		if (index == 6 && CustomisationColours[m_playerData[playerIndex].m_colourIndex[index]] == Color.black)
		{
			// Re-enters UpdateColours through IncrementColourOption, which moves the stored index
			// on and applies that colour; the last line then applies the moved index again.
			IncrementColourOption(6);
		}
		
		return UpdateColourIndex(playerIndex, index, m_playerData[playerIndex].m_colourIndex[index]);
	}
	
	public void ResetChampionPoints(int index)
	{
		m_playerData[index].m_championPoints = 0;
	}
	
	/// <summary>
	/// Draws random presets until it lands on one whose Used flag is clear, copies all seven
	/// colours into slot index and marks the preset used. Random.Range with integer bounds excludes
	/// the upper bound, so with 12 presets only positions 0 to 10 can come out. ResetColours clears
	/// every flag so presets can be drawn again.
	/// </summary>
	public void ChooseRandomColours(int index)
	{
		int colourIndex = 0;
		
		//Keep selecting until we find one that hasn't been used.
		do
		{
			colourIndex = Random.Range(0, PlayerColourData.Length - 1);
		}
		while (PlayerColourData[colourIndex].Used == true);
		
		m_playerData[index].m_aiColourIndex = colourIndex;
		
		m_playerData[index].m_playerColours.RacerPrimary = PlayerColourData[colourIndex].RacerPrimary;
		m_playerData[index].m_playerColours.RacerSecondary = PlayerColourData[colourIndex].RacerSecondary;
		
		m_playerData[index].m_playerColours.HelmetPrimary = PlayerColourData[colourIndex].HelmetPrimary;
		m_playerData[index].m_playerColours.HelmetSecondary = PlayerColourData[colourIndex].HelmetSecondary;
		
		m_playerData[index].m_playerColours.KartPrimary = PlayerColourData[colourIndex].KartPrimary;
		m_playerData[index].m_playerColours.KartSecondary = PlayerColourData[colourIndex].KartSecondary;
		
		m_playerData[index].m_playerColours.Exhaust = PlayerColourData[colourIndex].Exhaust;
		m_playerData[index].OriginalExhaustColour = PlayerColourData[colourIndex].Exhaust;
		
		// Marked after copying, so no other racer can draw this preset until ResetColours runs.
		PlayerColourData[colourIndex].Used = true;
	}

	/// <summary>
	/// Pushes the colours of slot playerColourIndex into the shader properties _Color1 and _Color2
	/// of each renderer the kart geometry has; the Unity object checks skip missing ones. The
	/// helmet gets the racer colours, not the stored helmet colours. Reading .material gives each
	/// renderer its own material instance, so other objects sharing the asset are not recoloured.
	/// </summary>
	public void SetColoursOnPlayer(ref Player player, int playerColourIndex) 
	{
		if (player.GetKartGeometry().RacerRenderer)
		{
			Color racerPrimary = m_playerData[playerColourIndex].m_playerColours.RacerPrimary;
			player.GetKartGeometry().RacerRenderer.material.SetColor("_Color1", racerPrimary );
			
			Color racerSecondary = m_playerData[playerColourIndex].m_playerColours.RacerSecondary;
			player.GetKartGeometry().RacerRenderer.material.SetColor("_Color2", racerSecondary );
		}
		
		if (player.GetKartGeometry().RacerRendererAlt)
		{
			Color racerPrimary = m_playerData[playerColourIndex].m_playerColours.RacerPrimary;
			player.GetKartGeometry().RacerRendererAlt.material.SetColor("_Color1", racerPrimary );
			
			Color racerSecondary = m_playerData[playerColourIndex].m_playerColours.RacerSecondary;
			player.GetKartGeometry().RacerRendererAlt.material.SetColor("_Color2", racerSecondary );
		}
		
		if (player.GetKartGeometry().KartRenderer)
		{
			Color kartPrimary = m_playerData[playerColourIndex].m_playerColours.KartPrimary;
			player.GetKartGeometry().KartRenderer.material.SetColor("_Color1", kartPrimary );
			
			Color kartSecondary = m_playerData[playerColourIndex].m_playerColours.KartSecondary;
			player.GetKartGeometry().KartRenderer.material.SetColor("_Color2", kartSecondary );
		}
		
		if (player.GetKartGeometry().HelmetRenderer)
		{
			Color racerPrimary = m_playerData[playerColourIndex].m_playerColours.RacerPrimary;
			player.GetKartGeometry().HelmetRenderer.material.SetColor("_Color1", racerPrimary );
			
			Color racerSecondary = m_playerData[playerColourIndex].m_playerColours.RacerSecondary;
			player.GetKartGeometry().HelmetRenderer.material.SetColor("_Color2", racerSecondary );
		}
		
		if (player.NameColours)
		{
			// Human and network racers show their racer colours on the name, all other types their
			// kart colours.
			Color colour1 = ((player.GetPlayerType() == Player.PlayerType.Human) || (player.GetPlayerType() == Player.PlayerType.Network)) ? m_playerData[playerColourIndex].m_playerColours.RacerPrimary : m_playerData[playerColourIndex].m_playerColours.KartPrimary;
			player.NameColours.material.SetColor("_Color1", colour1);
			
			Color colour2 = ((player.GetPlayerType() == Player.PlayerType.Human) || (player.GetPlayerType() == Player.PlayerType.Network)) ? m_playerData[playerColourIndex].m_playerColours.RacerSecondary : m_playerData[playerColourIndex].m_playerColours.KartSecondary;
			player.NameColours.material.SetColor("_Color2", colour2);
		}

        //Kind of hack to get the lobby to happy. Works for configure and AI kart select. Problem occurs in cache of helmet colours if the player doesnt customise.
        m_playerData[playerColourIndex].m_playerColours.HelmetPrimary = m_playerData[playerColourIndex].m_playerColours.RacerPrimary;
        // Afterwards the stored helmet colours equal the racer colours, matching what was just
        // drawn on the helmet.
        m_playerData[playerColourIndex].m_playerColours.HelmetSecondary = m_playerData[playerColourIndex].m_playerColours.RacerSecondary;
	}
	
	/// <summary>
	/// Returns early when the player reference is null or its object destroyed; otherwise hands set
	/// and hitType to the exhaust's bad-smoke effect.
	/// </summary>
	public void SetImmobolizeExhaust(ref Player player, bool set, Gameplay.HitByType hitType)
	{
		if (!player)
		{
			return;
		}
		
		player.KartExhaust.EnableBadSmoke(set, hitType);
	}	
	
	/// <summary>
	/// Every read depends on the Name key, which StoreProfileData always writes; without it the
	/// Awake defaults stay. PlayerPrefs getters return 0 or an empty string for absent keys, so any
	/// other key missing from a save loads as zero or empty.
	/// </summary>
	public void LoadProfileData()
	{
		Color col = new Color();
		
		if (PlayerPrefs.HasKey("Name"))
		{
			MusicVolume = PlayerPrefs.GetFloat("MusicVolume");
			SFXVolume = PlayerPrefs.GetFloat("SFXVolume");
			Speed = (PlayerSpeed)PlayerPrefs.GetInt("Speed");
			Version = PlayerPrefs.GetFloat("Version");
            FTUE = PlayerPrefs.GetInt("FTUE");
			// NumLaps alone is guarded, so it keeps its default of 3 when the key is absent.
			if(PlayerPrefs.HasKey("NumLaps"))
			NumLaps = PlayerPrefs.GetInt("NumLaps");
			
			// Only slot 0 is loaded; the other slots keep whatever they hold.
			m_playerData[0].m_profileName = PlayerPrefs.GetString("Name");
			m_playerData[0].m_enteredName = PlayerPrefs.GetInt("EnteredName");
			m_playerData[0].m_hornIndex = PlayerPrefs.GetInt("HornIndex");
			
			// Each colour is rebuilt from three floats with alpha forced to 1, matched back to a
			// palette index for its part, then stored; the seven blocks use part numbers 0 to 6.
			col.r = PlayerPrefs.GetFloat("HelmetPrimary_R");
			col.g =	PlayerPrefs.GetFloat("HelmetPrimary_G");
			col.b =	PlayerPrefs.GetFloat("HelmetPrimary_B");
			col.a = 1.0f;
			SetPlayerColourIndex(col, 0, 0);
			m_playerData[0].m_playerColours.HelmetPrimary = col;
			
			col.r = PlayerPrefs.GetFloat("HelmetSecondary_R");
			col.g =	PlayerPrefs.GetFloat("HelmetSecondary_G");
			col.b =	PlayerPrefs.GetFloat("HelmetSecondary_B");		
			col.a = 1.0f;
			SetPlayerColourIndex(col, 0, 1);
			m_playerData[0].m_playerColours.HelmetSecondary = col;
			
			col.r = PlayerPrefs.GetFloat("RacerPrimary_R");
			col.g =	PlayerPrefs.GetFloat("RacerPrimary_G");
			col.b =	PlayerPrefs.GetFloat("RacerPrimary_B");
			col.a = 1.0f;
			SetPlayerColourIndex(col, 0, 2);
			m_playerData[0].m_playerColours.RacerPrimary = col;
			
			col.r = PlayerPrefs.GetFloat("RacerSecondary_R");
			col.g =	PlayerPrefs.GetFloat("RacerSecondary_G");
			col.b =	PlayerPrefs.GetFloat("RacerSecondary_B");
			col.a = 1.0f;
			SetPlayerColourIndex(col, 0, 3);
			m_playerData[0].m_playerColours.RacerSecondary = col;
			
			col.r = PlayerPrefs.GetFloat("KartPrimary_R");
			col.g =	PlayerPrefs.GetFloat("KartPrimary_G");
			col.b =	PlayerPrefs.GetFloat("KartPrimary_B");
			col.a = 1.0f;
			SetPlayerColourIndex(col, 0, 4);
			m_playerData[0].m_playerColours.KartPrimary = col;
			
			col.r = PlayerPrefs.GetFloat("KartSecondary_R");
			col.g =	PlayerPrefs.GetFloat("KartSecondary_G");
			col.b =	PlayerPrefs.GetFloat("KartSecondary_B");
			col.a = 1.0f;
			SetPlayerColourIndex(col, 0, 5);
			m_playerData[0].m_playerColours.KartSecondary = col;
			
			col.r = PlayerPrefs.GetFloat("Exhaust_R");
			col.g =	PlayerPrefs.GetFloat("Exhaust_G");
			col.b =	PlayerPrefs.GetFloat("Exhaust_B");
			col.a = 1.0f;
			SetPlayerColourIndex(col, 0, 6);
			m_playerData[0].m_playerColours.Exhaust = col;
			// The loaded exhaust is also kept as OriginalExhaustColour, as UpdateColourIndex does.
			m_playerData[0].OriginalExhaustColour = col;
				
			if (InputRemapper.Instance != null)
			{
				bool setNewInput = false;
				
				// One key pair per configurable input, named by position, e.g. InputName2 and
				// Negative2; an empty name means nothing was saved for that input and its current
				// mapping stays.
				for (int inputNumber = 0; inputNumber < InputRemapper.Instance.ConfigureControllerText.Length; ++inputNumber)
				{
					string inputName = PlayerPrefs.GetString("InputName" + inputNumber.ToString());
					bool negativeInput = (PlayerPrefs.GetInt("Negative" + inputNumber.ToString()) == 1) ? true : false;
					
					if (inputName != string.Empty)
					{
						InputRemapper.Instance.SetMappedInputSetup(InputRemapper.Instance.ConfigureControllerText[inputNumber], inputName, negativeInput);
						setNewInput = true;
					}
				}
				
				// The game input is rebuilt once after all mappings are set, and only if at least
				// one was loaded.
				if (setNewInput)
				{
					InputRemapper.Instance.SetMappedGameInput();
				}
				
			}
		}
		
		// Called whether or not a saved profile was found.
		if (FEMManager.Instance != null)
		{
			FEMManager.Instance.UpdateCustomisationData();
		}
		
		Loaded = true;
	}
	
	/// <summary>
	/// Writes slot 0 and the settings into PlayerPrefs without flushing to disk. Colours come from
	/// the palette entry at each m_colourIndex, not from m_playerColours, so a colour set directly
	/// on the struct is saved only if its index was updated too.
	/// </summary>
	public void StoreProfileData()
	{
		PlayerPrefs.SetString("Name", m_playerData[0].m_profileName);
		PlayerPrefs.SetInt("EnteredName", m_playerData[0].m_enteredName);
		PlayerPrefs.SetInt("HornIndex", m_playerData[0].m_hornIndex);
		
		// m_colourIndex entries 0 to 6 feed the helmet, racer, kart and exhaust keys in the same
		// order LoadProfileData reads them.
		PlayerPrefs.SetFloat("HelmetPrimary_R", CustomisationColours[m_playerData[0].m_colourIndex[0]].r);
		PlayerPrefs.SetFloat("HelmetPrimary_G", CustomisationColours[m_playerData[0].m_colourIndex[0]].g);
		PlayerPrefs.SetFloat("HelmetPrimary_B", CustomisationColours[m_playerData[0].m_colourIndex[0]].b);
		
		PlayerPrefs.SetFloat("HelmetSecondary_R", CustomisationColours[m_playerData[0].m_colourIndex[1]].r);
		PlayerPrefs.SetFloat("HelmetSecondary_G", CustomisationColours[m_playerData[0].m_colourIndex[1]].g);
		PlayerPrefs.SetFloat("HelmetSecondary_B", CustomisationColours[m_playerData[0].m_colourIndex[1]].b);
		
		PlayerPrefs.SetFloat("RacerPrimary_R", CustomisationColours[m_playerData[0].m_colourIndex[2]].r);
		PlayerPrefs.SetFloat("RacerPrimary_G", CustomisationColours[m_playerData[0].m_colourIndex[2]].g); 
		PlayerPrefs.SetFloat("RacerPrimary_B", CustomisationColours[m_playerData[0].m_colourIndex[2]].b); 
		
		PlayerPrefs.SetFloat("RacerSecondary_R", CustomisationColours[m_playerData[0].m_colourIndex[3]].r);
		PlayerPrefs.SetFloat("RacerSecondary_G", CustomisationColours[m_playerData[0].m_colourIndex[3]].g);
		PlayerPrefs.SetFloat("RacerSecondary_B", CustomisationColours[m_playerData[0].m_colourIndex[3]].b);
		
		PlayerPrefs.SetFloat("KartPrimary_R", CustomisationColours[m_playerData[0].m_colourIndex[4]].r);
		PlayerPrefs.SetFloat("KartPrimary_G", CustomisationColours[m_playerData[0].m_colourIndex[4]].g);
		PlayerPrefs.SetFloat("KartPrimary_B", CustomisationColours[m_playerData[0].m_colourIndex[4]].b);
		
		PlayerPrefs.SetFloat("KartSecondary_R", CustomisationColours[m_playerData[0].m_colourIndex[5]].r);
		PlayerPrefs.SetFloat("KartSecondary_G", CustomisationColours[m_playerData[0].m_colourIndex[5]].g);
		PlayerPrefs.SetFloat("KartSecondary_B", CustomisationColours[m_playerData[0].m_colourIndex[5]].b);
		
		PlayerPrefs.SetFloat("Exhaust_R", CustomisationColours[m_playerData[0].m_colourIndex[6]].r);
		PlayerPrefs.SetFloat("Exhaust_G", CustomisationColours[m_playerData[0].m_colourIndex[6]].g);
		PlayerPrefs.SetFloat("Exhaust_B", CustomisationColours[m_playerData[0].m_colourIndex[6]].b);
		
		PlayerPrefs.SetFloat("MusicVolume", MusicVolume);
		PlayerPrefs.SetFloat("SFXVolume", SFXVolume);
		PlayerPrefs.SetInt("Speed", (int)Speed);
		PlayerPrefs.SetFloat("Version", Version);
        PlayerPrefs.SetInt("FTUE", FTUE);
		PlayerPrefs.SetInt("NumLaps", NumLaps);
		
		if (InputRemapper.Instance)
		{
			for (int inputNumber = 0; inputNumber < InputRemapper.Instance.ConfigureControllerText.Length; ++inputNumber)
			{
				string inputName = string.Empty;
				bool negative = false;
				// Each input's current name and direction go out under the same positional keys
				// LoadProfileData reads.
				InputRemapper.Instance.GetMappedGameInput(inputNumber, ref inputName, ref negative);
				
				PlayerPrefs.SetString("InputName" + inputNumber.ToString(), inputName);
				PlayerPrefs.SetInt("Negative" + inputNumber.ToString(), (negative) ? 1 : 0);
			}
		}
	}
	
	/// <summary>
	/// Stores the values first so Save writes the current profile. While the front end is up, its
	/// menu hint shows the saving sign.
	/// </summary>
	public void SaveProfileData()
	{
		StoreProfileData();
		PlayerPrefs.Save();
		if (FEMManager.Instance != null)
		{
			FEMManager.Instance.SavingEnabled();
		}
	}
	
	/// <summary>
	/// Clears every preset's Used flag so ChooseRandomColours can hand them out again.
	/// </summary>
	public void ResetColours()
	{
		for (int i = 0; i < PlayerColourData.Length; ++i)
		{
			PlayerColourData[i].Used = false;
		}
	}
	
	public void SetHornIndex(int playerIndex, int hornIndex)
	{
		m_playerData[playerIndex].m_hornIndex = hornIndex;
	}

	/// <summary>
	/// Looks col up in the palette with Unity's Color equality; on a match the part's index is set,
	/// otherwise the previous index is kept. The slot's m_colourIndex must already exist.
	/// </summary>
	void SetPlayerColourIndex(Color col, int playerIndex, int colourIndex)
	{
		for (int i = 0; i < CustomisationColours.Length; ++i)
		{
			if (CustomisationColours[i] == col)
			{
				m_playerData[playerIndex].m_colourIndex[colourIndex] = i;
				break;
			}
		}
	}
	
	// singleton instantiation
	static public ProfileManager Instance = null;
	/// <summary>
	/// Only the first instance becomes Instance and sets defaults; any later instance skips all of
	/// this.
	/// </summary>
	void Awake() 
	{		
		if(!Instance)
		{
			Instance = this;			
			Loaded = false;
			
			Version = 0.0f;
            // Defaults of one for FTUE, three laps, half music volume, full effects volume and
            // fast speed; each is replaced by its saved value when a profile loads.
            FTUE = 1;
			NumLaps = 3;
			MusicVolume = 0.5f;
			SFXVolume = 1.0f;
			Speed = PlayerSpeed.Fast;
			
			m_playerData[0].m_profileName = "Player";
			m_playerData[0].m_enteredName = 0;
			// Seven entries, one per colour part; the lookups below fill them, e.g. the helmet
			// primary below equals the American Blue palette entry, so entry 0 becomes 11.
			m_playerData[0].m_colourIndex = new int[7];
			m_playerData[0].m_aiColourIndex = -1;
			m_playerData[0].m_hornIndex = 0;
			m_playerData[0].OriginalExhaustColour = Color.white;
			
			m_playerData[0].m_playerColours.HelmetPrimary = new Color(0.0f / 255.0f, 32.0f / 255.0f, 96.0f / 255.0f, 255.0f / 255.0f);
			SetPlayerColourIndex(m_playerData[0].m_playerColours.HelmetPrimary, 0, 0);
			
			m_playerData[0].m_playerColours.HelmetSecondary = new Color(245.0f / 255.0f, 245.0f / 255.0f, 245.0f / 255.0f, 255.0f / 255.0f);
			SetPlayerColourIndex(m_playerData[0].m_playerColours.HelmetSecondary, 0, 1);

			m_playerData[0].m_playerColours.RacerPrimary = new Color(0.0f / 255.0f, 32.0f / 255.0f, 96.0f / 255.0f, 255.0f / 255.0f);
			SetPlayerColourIndex(m_playerData[0].m_playerColours.RacerPrimary, 0, 2);
			
			m_playerData[0].m_playerColours.RacerSecondary = new Color(245.0f / 255.0f, 245.0f / 255.0f, 245.0f / 255.0f, 255.0f / 255.0f);
			SetPlayerColourIndex(m_playerData[0].m_playerColours.RacerSecondary, 0, 3);
			
			m_playerData[0].m_playerColours.KartPrimary = new Color(255.0f / 255.0f, 20.0f / 255.0f, 25.0f / 255.0f, 255.0f / 255.0f);
			SetPlayerColourIndex(m_playerData[0].m_playerColours.KartPrimary, 0, 4);
			
			m_playerData[0].m_playerColours.KartSecondary = new Color(245.0f / 255.0f, 245.0f / 255.0f, 245.0f / 255.0f, 255.0f / 255.0f);
			SetPlayerColourIndex(m_playerData[0].m_playerColours.KartSecondary, 0, 5);
			
			m_playerData[0].m_playerColours.Exhaust = new Color(245.0f / 255.0f, 245.0f / 255.0f, 245.0f / 255.0f, 255.0f / 255.0f);
			m_playerData[0].OriginalExhaustColour = m_playerData[0].m_playerColours.Exhaust;
			SetPlayerColourIndex(m_playerData[0].m_playerColours.Exhaust, 0, 6);
			
			// Loads last, so saved values override the defaults just set.
			LoadProfileData();
		}
	}
	
	// Use this for initialization
	void Start () 
	{
	}
	
	// Update is called once per frame
	void Update () 
	{
	}
}
