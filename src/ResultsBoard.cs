/*
 * Shows end-of-race results once the race has finished and no load is running. Each column lays
 * out row n in child n + 1, and ColourIndicator[n] sits beside it. Outside championship mode, race
 * times are refreshed every frame. In championship mode, race times show for SwitchInfoTime
 * seconds, then standings by championship points; unless ShouldMoveOn is true, a winner panel
 * follows four seconds later. UpdateChampionStats reads m_playerList as filled by UpdateRaceStats,
 * and UpdateWinner reads the sorted standings built by UpdateChampionStats, so the three run in
 * that order.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class ResultsBoard : MonoBehaviour
{
    /// <summary>
    /// Seconds that race times stay up in championship mode before the standings replace them.
    /// </summary>
    private const float SwitchInfoTime = 6.0f;

    [SerializeField]
    private GameObject PosObj;
    [SerializeField]
    private GameObject DriverObj;
    [SerializeField]
    private GameObject TimeObj;
    [SerializeField]
    private GameObject AvgObj;
    [SerializeField]
    private GameObject ChampionPointsObj;
    [SerializeField]
    private GameObject WinnerObj;
    [SerializeField]
    private Canvas CanvasObj;
    [SerializeField]
    private MeshRenderer[] ColourIndicator;
    [SerializeField]
    private GameObject TracksRemainingObj;

    /// <summary>
    /// Filled by UpdateRaceStats; UpdateChampionStats looks up profile data by this list's index.
    /// </summary>
    private List<Player> m_playerList;
    /// <summary>
    /// An absolute Time.time deadline, set when the canvas first appears.
    /// </summary>
    private float m_infoSwitchTimer;
    private bool m_showWinner = false;
    /// <summary>
    /// False makes the first UpdateChampionStats call end every player's race and return; the
    /// standings are drawn from the next frame. Reset on enable.
    /// </summary>
    private bool m_bringInOtherPlayers;

    /// <summary>
    /// Orders entries ascending by numPoints. Points are stored negated, so the highest scorer
    /// sorts first.
    /// </summary>
    public class ChampionData : System.IComparable
    {
        public float numPoints;
        public int index;


        public int CompareTo(object obj)
        {
            ChampionData other = obj as ChampionData;

            return numPoints.CompareTo(other.numPoints);
        }
    }

    private List<ChampionData> m_championDataList = new List<ChampionData>();


    // Use this for initialization
    void Start()
    {
        CanvasObj.gameObject.SetActive(false);
        if (TracksRemainingObj)
            TracksRemainingObj.SetActive(false);

        // Rows 1 to MaxPlayers get dash placeholders and visible position markers, and later rows
        // are blanked. For example, with MaxPlayers 4 and 8 rows, rows 1–4 show dashes and rows
        // 5–8 are empty. ColourIndicator[i - 1] belongs to row i and starts hidden.
        for (int i = 1; i < DriverObj.transform.childCount; i++)
        {
            if (i <= PlayerManager.Instance.MaxPlayers)
            {
                if (DriverObj)
                    DriverObj.transform.GetChild(i).GetComponent<Text>().text = "- - - - - - -";
                if (TimeObj)
                    TimeObj.transform.GetChild(i).GetComponent<Text>().text = "- - - - - - -";
                if (AvgObj)
                    AvgObj.transform.GetChild(i).GetComponent<Text>().text = "- - - - - - -";
                if (PosObj)
                    PosObj.transform.GetChild(i).gameObject.SetActive(true);
            }
            else
            {

                if (DriverObj)
                    DriverObj.transform.GetChild(i).GetComponent<Text>().text = string.Empty;
                if (TimeObj)
                    TimeObj.transform.GetChild(i).GetComponent<Text>().text = string.Empty;
                if (AvgObj)
                    AvgObj.transform.GetChild(i).GetComponent<Text>().text = string.Empty;
                if (ChampionPointsObj)
                    ChampionPointsObj.transform.GetChild(i).GetComponent<Text>().text = string.Empty;
                if (PosObj)
                    PosObj.transform.GetChild(i).gameObject.SetActive(false);
            }

            if (ColourIndicator[i - 1])
                ColourIndicator[i - 1].gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Each enable starts from the race-times view, with the points column and winner panel hidden.
    /// </summary>
    void OnEnable()
    {
        ChampionPointsObj.SetActive(false);
        WinnerObj.SetActive(false);
        m_bringInOtherPlayers = false;
    }



    /// <summary>
    /// Resets text colours so a highlight does not carry over. The points column goes back to the
    /// colour UpdateChampionStats gives to drivers other than the main one.
    /// </summary>
    void OnDisable()
    {
        CanvasObj.gameObject.SetActive(false);
        for (int i = 1; i < DriverObj.transform.childCount; i++)
        {
            if (DriverObj)
                DriverObj.transform.GetChild(i).GetComponent<Text>().color = Color.white;
            if (TimeObj)
                TimeObj.transform.GetChild(i).GetComponent<Text>().color = Color.white;
            if (AvgObj)
                AvgObj.transform.GetChild(i).GetComponent<Text>().color = Color.white;
            if (ChampionPointsObj)
                ChampionPointsObj.transform.GetChild(i).GetComponent<Text>().color = new Color(12.0f / 255.0f, 229.0f / 255.0f, 130.0f / 255.0f, 1.0f);
        }
    }

    // Update is called once per frame
    void Update()
    {
        if (!Gameplay.Instance || !Gameplay.Instance.RaceFinished())
            return;

        if (GameEntry.Instance && GameEntry.Instance.IsLoading())
            return;
        // The canvas first appears here, and the championship switch deadline is set on the same
        // frame. This gives exactly SwitchInfoTime seconds of race times.
        if (!CanvasObj.gameObject.activeSelf)
        {
            CanvasObj.gameObject.SetActive(true);
            if (GameSystem.Instance.GetChampionshipMode().ModeInProgress())
                m_infoSwitchTimer = Time.time + SwitchInfoTime;
        }

        if (!GameSystem.Instance.GetChampionshipMode().ModeInProgress())
            UpdateRaceStats();
        else
        {
            if (!m_showWinner)
            {
                if (Time.time < m_infoSwitchTimer)
                    UpdateRaceStats();
                else
                {
                    UpdateChampionStats();
                    // When ShouldMoveOn is true, the standings stay up; otherwise the winner shows
                    // after the deadline plus 4, that is, 10 seconds after the canvas appears.
                    if (!GameSystem.Instance.GetChampionshipMode().ShouldMoveOn())
                    {
                        if (Time.time > (m_infoSwitchTimer + 4.0f))
                            m_showWinner = true;
                    }
                }
            }
            else
                UpdateWinner();
        }
    }

    /// <summary>
    /// Writes one row per player in the InResults state, at the row given by FinalPosition. Other
    /// players are skipped, and their rows keep whatever they already showed.
    /// </summary>
    void UpdateRaceStats()
    {
        m_playerList = PlayerManager.Instance.GetPlayerList();

        int numPlayers = 0;
        for (int i = 0; i < m_playerList.Count; i++)
        {
            Player player = m_playerList[i];

            if (!player || player.PlayerFinishState != Player.PlayerFinishedState.InResults)
                continue;
            numPlayers++;
        }

        Player main = Gameplay.Instance.GetMainHumanPlayer();

        int min = 0;
        int sec = 0;
        int ms = 0;

        int avgmin = 0;
        int avgsec = 0;
        int avgms = 0;

        for (int i = 0; i < m_playerList.Count; i++)
        {
            Player player = m_playerList[i];

            if (!player || player.PlayerFinishState != Player.PlayerFinishedState.InResults)
                continue;

            // ConvertTime fills the minute, second and millisecond values through ref; the same
            // variables are overwritten for each player.
            LapManager.Instance.ConvertTime(player.LapDataEntry.totalTime, ref min, ref sec, ref ms);
            LapManager.Instance.ConvertTime(player.LapDataEntry.totalAvgTime, ref avgmin, ref avgsec, ref avgms);

            if (DriverObj)
                DriverObj.transform.GetChild(player.FinalPosition + 1).GetComponent<Text>().text = player.GetDisplayName();
            // The indicator uses the zero-based FinalPosition, while text rows use FinalPosition +
            // 1.
            if (ColourIndicator[player.FinalPosition])
            {
                ColourIndicator[player.FinalPosition].gameObject.SetActive(true);
                ProfileManager.PlayerData profile = ProfileManager.Instance.GetPlayerData(player.LocalPlayerIndex);
                // Human and network players use helmet colours and all others kart colours, taken
                // from the profile at LocalPlayerIndex: primary into _Color1, secondary into
                // _Color2.
                Color colour = (player.GetPlayerType() == Player.PlayerType.Human || player.GetPlayerType() == Player.PlayerType.Network) ? profile.m_playerColours.HelmetPrimary : profile.m_playerColours.KartPrimary;
                ColourIndicator[player.FinalPosition].material.SetColor("_Color1", colour);

                colour = (player.GetPlayerType() == Player.PlayerType.Human || player.GetPlayerType() == Player.PlayerType.Network) ? profile.m_playerColours.HelmetSecondary : profile.m_playerColours.KartSecondary;
                ColourIndicator[player.FinalPosition].material.SetColor("_Color2", colour);
            }

            if (TimeObj)
                TimeObj.transform.GetChild(player.FinalPosition + 1).GetComponent<Text>().text = (min).ToString("00") + ":" + (sec).ToString("00") + ":" + (ms).ToString("00");
            if (AvgObj)
                AvgObj.transform.GetChild(player.FinalPosition + 1).GetComponent<Text>().text = (avgmin).ToString("00") + ":" + (avgsec).ToString("00") + ":" + (avgms).ToString("00");

            // The main human player's row is highlighted; other rows are set back to white so that
            // an earlier highlight is cleared.
            if (player == main)
            {
                if (DriverObj)
                    DriverObj.transform.GetChild(player.FinalPosition + 1).GetComponent<Text>().color = new Color(31.0f / 255.0f, 153.0f / 255.0f, 239.0f / 255.0f, 1.0f);
                if (TimeObj)
                    TimeObj.transform.GetChild(player.FinalPosition + 1).GetComponent<Text>().color = new Color(31.0f / 255.0f, 153.0f / 255.0f, 239.0f / 255.0f, 1.0f);
                if (AvgObj)
                    AvgObj.transform.GetChild(player.FinalPosition + 1).GetComponent<Text>().color = new Color(31.0f / 255.0f, 153.0f / 255.0f, 239.0f / 255.0f, 1.0f);
            }
            else
            {
                if (DriverObj)
                    DriverObj.transform.GetChild(player.FinalPosition + 1).GetComponent<Text>().color = Color.white;
                if (TimeObj)
                    TimeObj.transform.GetChild(player.FinalPosition + 1).GetComponent<Text>().color = Color.white;
                if (AvgObj)
                    AvgObj.transform.GetChild(player.FinalPosition + 1).GetComponent<Text>().color = Color.white;
            }
        }
    }

    /// <summary>
    /// After the first call, swaps the table to the points view: the time, average and position
    /// columns and the driver header are hidden, and the points column is shown.
    /// </summary>
    void UpdateChampionStats()
    {
        if (!m_bringInOtherPlayers)
        {
            m_bringInOtherPlayers = true;
            ResultsManager.Instance.EndAllPlayersRace();
            return;
        }

        if (ChampionPointsObj)
            ChampionPointsObj.SetActive(true);
        if (TimeObj)
            TimeObj.SetActive(false);
        if (AvgObj)
            AvgObj.SetActive(false);
        if (PosObj)
            PosObj.SetActive(false);
        if (DriverObj)
            DriverObj.transform.GetChild(0).gameObject.SetActive(false);
        if (TracksRemainingObj)
        {
            int numTracks = GameSystem.Instance.GetChampionshipMode().TracksRemaining();
            // The tracks-remaining label shows only while at least one track is left.
            if (numTracks > 0)
            {
                TracksRemainingObj.SetActive(true);
                TracksRemainingObj.GetComponent<Text>().text = "Tracks Remaining : " + numTracks;
            }
            else
            {
                TracksRemainingObj.SetActive(false);
            }
        }
        m_championDataList.Clear();
        // Drivers with zero points are left out. Storing negated points lets the ascending sort
        // rank them: 12, 30 and 18 become -12, -30 and -18, which sort to -30, -18, -12 and read
        // as 30, 18, 12.
        for (int i = 0; i < m_playerList.Count; i++)
        {
            if (m_playerList[i] == null)
                continue;

            int points = ProfileManager.Instance.GetPlayerData(i).m_championPoints;

            if (points == 0)
                continue;

            ChampionData data = new ChampionData();
            data.index = i;
            data.numPoints = -points;
            m_championDataList.Add(data);
        }

        m_championDataList.Sort();

        Player main = Gameplay.Instance.GetMainHumanPlayer();

        for (int i = 0; i < m_championDataList.Count; i++)
        {
            Player player = m_playerList[m_championDataList[i].index];

            // Reports each driver's zero-based standing to the championship mode.
            GameSystem.Instance.GetChampionshipMode().SetLastDriverPosition(player.GetDisplayName(), i);

            if (player == main)
            {
                DriverObj.transform.GetChild(i + 1).GetComponent<Text>().color = new Color(31.0f / 255.0f, 153.0f / 255.0f, 239.0f / 255.0f, 1.0f);
                ChampionPointsObj.transform.GetChild(i + 1).GetComponent<Text>().color = new Color(31.0f / 255.0f, 153.0f / 255.0f, 239.0f / 255.0f, 1.0f);
            }
            else
            {
                DriverObj.transform.GetChild(i + 1).GetComponent<Text>().color = Color.white;
                ChampionPointsObj.transform.GetChild(i + 1).GetComponent<Text>().color = new Color(12.0f / 255.0f, 229.0f / 255.0f, 130.0f / 255.0f, 1.0f);
            }

            DriverObj.transform.GetChild(i + 1).GetComponent<Text>().text = player.GetDisplayName();
            if (ColourIndicator[i])
            {
                ColourIndicator[i].gameObject.SetActive(true);
                ProfileManager.PlayerData profile = ProfileManager.Instance.GetPlayerData(player.LocalPlayerIndex);
                Color colour = (player.GetPlayerType() == Player.PlayerType.Human || player.GetPlayerType() == Player.PlayerType.Network) ? profile.m_playerColours.HelmetPrimary : profile.m_playerColours.KartPrimary;
                ColourIndicator[i].material.SetColor("_Color1", colour);

                colour = (player.GetPlayerType() == Player.PlayerType.Human || player.GetPlayerType() == Player.PlayerType.Network) ? profile.m_playerColours.HelmetSecondary : profile.m_playerColours.KartSecondary;
                ColourIndicator[i].material.SetColor("_Color2", colour);
            }

            // Undoes the negation for display.
            ChampionPointsObj.transform.GetChild(i + 1).GetComponent<Text>().text = (-m_championDataList[i].numPoints).ToString();

        }
    }

    /// <summary>
    /// Setup runs once, because the active WinnerObj works as a done flag. The winner is the first
    /// sorted standings entry, the one with the most points.
    /// </summary>
    void UpdateWinner()
    {
        if (!WinnerObj.activeSelf)
        {
            for (int i = 0; i < ColourIndicator.Length; i++)
            {
                if (ColourIndicator[i])
                    ColourIndicator[i].gameObject.SetActive(false);
            }
            ChampionPointsObj.SetActive(false);
            DriverObj.SetActive(false);
            if (PosObj)
                PosObj.SetActive(false);
            if (TracksRemainingObj && TracksRemainingObj.activeSelf)
                TracksRemainingObj.SetActive(false);

            ResultsManager.Instance.SetWinner(m_playerList[m_championDataList[0].index]);

            WinnerObj.SetActive(true);
            WinnerObj.transform.GetChild(1).GetComponent<Text>().text = m_playerList[m_championDataList[0].index].GetDisplayName();

        }
    }
}
