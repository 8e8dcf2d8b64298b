using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// The end of a race (results, championship points and standings), bombhead rounds and the replay
/// cameras, from races started as the start starts them. The human's last lap is counted by
/// setting its lap count, which LapManager's own end-of-race check then reads.
/// </summary>
public class ResultsTests : GameTest
{
    const string A = "joystick button 0";

    /// <summary>A profile with the tutorial done, then the front end.</summary>
    void BootToFrontEnd(int laps = 1)
    {
        TutorialDone();
        PlayerPrefs.SetInt("NumLaps", laps);
        PlayerPrefs.SetInt("Speed", (int)ProfileManager.PlayerSpeed.Medium);
        Boot();
        Run("wait 60", "look 25 0");
        RunUntil(() => GameEntry.Instance.GetCurrentState() == GameEntry.GameState.Frontend, 600);
        Run("wait 800");
    }

    /// <summary>Presses A at the Race sign, the environment and the track.</summary>
    void QuickRace()
    {
        Run("look 80 0", "wait 40", "button \"" + A + "\"");
        RunUntil(() => FEMManager.Instance.CurrentOption == FEMManager.FEMOption.EnvSelect, 200);
        Run("wait 30", "button \"" + A + "\"");
        RunUntil(() => FEMManager.Instance.CurrentOption == FEMManager.FEMOption.TrackSelect, 200);
        Run("wait 30", "button \"" + A + "\"");
    }

    /// <summary>Presses A at the Championship sign, then on the highlighted cup.</summary>
    void Championship()
    {
        Run("look -40 0", "wait 40", "button \"" + A + "\"");
        RunUntil(() => FEMManager.Instance.CurrentOption == FEMManager.FEMOption.TrophySelect, 200);
        Run("wait 30", "button \"" + A + "\"");
    }

    void WaitForStart()
    {
        RunUntil(() => GameEntry.Instance.GetCurrentState() == GameEntry.GameState.Game && Gameplay.Instance && Gameplay.Instance.RaceStarted(), 1500);
    }

    /// <summary>The human crosses the line for the last time.</summary>
    static void FinishHuman()
    {
        Player human = Human();
        Player.LapData lap = human.LapDataEntry;
        lap.count = LapManager.Instance.GetNumLaps();
        human.LapDataEntry = lap;
    }

    static int Points(Player player) { return ProfileManager.Instance.GetPlayerData(player.LocalPlayerIndex).m_championPoints; }

    static List<string> Column(string name)
    {
        ResultsBoard board = Object.FindObjectOfType<ResultsBoard>();
        if (!board) return new List<string>();
        Transform column = ((GameObject)Example.Build.Get(board, name)).transform;
        return Enumerable.Range(1, column.childCount - 1).Select(i => column.GetChild(i).GetComponent<Text>().text).ToList();
    }

    [Fact]
    public void ARaceEndsOnThePodiumWithTheBoardThenGoesBackToTheFrontEnd()
    {
        BootToFrontEnd();
        QuickRace();
        WaitForStart();
        Player human = Human();
        FinishHuman();
        RunUntil(() => human.PlayerFinishState == Player.PlayerFinishedState.InResults, 300);
        RunUntil(() => Column("DriverObj").FirstOrDefault() == human.GetDisplayName(), 300);

        Locator[] podium = (Locator[])Example.Build.Get(ResultsManager.Instance, "GridPositions");
        Assert.Equal(0, human.FinalPosition);
        Assert.Equal(podium[0].transform.position, human.transform.position);
        Assert.Matches(@"^\d\d:\d\d:\d\d$", Column("TimeObj")[0]);
        Assert.Equal(10, Points(human));
        Assert.True(ResultsManager.Instance.ResultsActive());
        // The board's timer runs its cut-off down with the results' count.
        Material timer = ((ResultsTimer)Example.Build.Get(ResultsManager.Instance, "Timer")).GetComponent<Renderer>().material;
        RunUntil(() => timer.GetFloat("_Cutoff") < 0.5f, 1800);

        RunUntil(() => GameEntry.Instance.GetCurrentState() == GameEntry.GameState.Frontend && !GameEntry.Instance.IsLoading(), 3000);
        Assert.Null(GameObject.Find("GameRoot"));
        Assert.False(GameSystem.Instance.GetChampionshipMode().ModeInProgress());
        Assert.Empty(Engine.Errors);
    }

    /// <summary>
    /// A cup's first track: the human wins, the board brings in the others, and each finishing
    /// place is worth ten points less one per place; then the cup's next track loads with the
    /// points kept, and after it the last: the cup's own three tracks, in its order.
    /// </summary>
    [Fact]
    public void AChampionshipAwardsTenPointsDownByPlaceAndMovesOntoItsNextTrack()
    {
        BootToFrontEnd();
        Championship();
        WaitForStart();
        ChampionshipMode cup = GameSystem.Instance.GetChampionshipMode();
        Assert.True(cup.ModeInProgress());
        Assert.Equal(0, cup.CurrentTrackProgress());
        Assert.Equal("Green Canyon", GameEntry.Instance.GetLoadedTrack().Name);

        FinishHuman();
        List<Player> players = PlayerManager.Instance.GetPlayerList().ToList();
        RunUntil(() => players.All(p => p.PlayerFinishState == Player.PlayerFinishedState.InResults) && Column("ChampionPointsObj").ElementAtOrDefault(5) is string cell && cell != "", 1500);

        Assert.Equal(new[] { 0, 1, 2, 3, 4, 5 }, players.Select(p => p.FinalPosition).OrderBy(p => p));
        Assert.All(players, p => Assert.Equal(10 - p.FinalPosition, Points(p)));
        Assert.Equal(players.OrderBy(p => p.FinalPosition).Select(p => p.GetDisplayName()), Column("DriverObj").Take(6));
        Assert.Equal(new[] { "10", "9", "8", "7", "6", "5" }, Column("ChampionPointsObj").Take(6));
        Assert.Equal("Tracks Remaining : 2", ((GameObject)Example.Build.Get(Object.FindObjectOfType<ResultsBoard>(), "TracksRemainingObj")).GetComponent<Text>().text);
        Dictionary<int, int> points = players.ToDictionary(p => p.LocalPlayerIndex, Points);

        RunUntil(() => cup.CurrentTrackProgress() == 1 && !Gameplay.Instance, 3000);
        WaitForStart();
        Assert.True(cup.ModeInProgress());
        Assert.Equal(1, cup.TracksRemaining());
        Assert.All(PlayerManager.Instance.GetPlayerList(), p => Assert.Equal(points[p.LocalPlayerIndex], Points(p)));
        Assert.Equal("Canyon Loop", GameEntry.Instance.GetLoadedTrack().Name);

        FinishHuman();
        RunUntil(() => cup.CurrentTrackProgress() == 2 && !Gameplay.Instance, 4500);
        WaitForStart();
        Assert.Equal("Canyon Sprint", GameEntry.Instance.GetLoadedTrack().Name);
        Assert.Empty(Engine.Errors);
    }

    /// <summary>
    /// The standings the board shows from the racers' points: most first, equal points in the
    /// racers' order, racers without points left out. The board reads the points every frame.
    /// Racers still on the track when the board brings them in keep the time they have raced.
    /// </summary>
    [Fact]
    public void StandingsPutMostPointsFirstKeepTiesInRacerOrderAndLeaveOutNoPoints()
    {
        BootToFrontEnd();
        Championship();
        WaitForStart();
        Run("wait 300");
        FinishHuman();
        List<Player> players = PlayerManager.Instance.GetPlayerList().ToList();
        RunUntil(() => Column("ChampionPointsObj").ElementAtOrDefault(5) is string cell && cell != "", 1500);

        // Those still racing were brought in with the time they had raced, not the human's added on.
        Player human = Human();
        Assert.All(players.Where(p => p != human), p => Assert.InRange(p.LapDataEntry.totalTime, human.LapDataEntry.totalTime, Time.time - Gameplay.Instance.StartTimeOfRace));

        int[] given = { 12, 17, 12, 0, 17, 3 };
        for (int i = 0; i < players.Count; ++i)
        {
            ProfileManager.PlayerData data = ProfileManager.Instance.GetPlayerData(players[i].LocalPlayerIndex);
            data.m_championPoints = given[i];
            ProfileManager.Instance.SetPlayerData(players[i].LocalPlayerIndex, ref data);
        }
        Example.Program.Frames(1);

        string[] expected = new[] { 1, 4, 0, 2, 5 }.Select(i => players[i].GetDisplayName()).ToArray();
        Assert.Equal(expected, Column("DriverObj").Take(5));
        Assert.Equal(new[] { "17", "17", "12", "12", "3" }, Column("ChampionPointsObj").Take(5));
        int leader = 0;
        Assert.True(GameSystem.Instance.GetChampionshipMode().FindDriverPosition(players[1].GetDisplayName(), ref leader));
        Assert.Equal(0, leader);
        Assert.Empty(Engine.Errors);
    }

    /// <summary>
    /// A bomb-head round on the Tracks file's bomb track: once the race starts one racer wears the
    /// bomb, its ten-second fuse runs down, the wearer is knocked out (immobilised) and the next
    /// round picks a new wearer.
    /// </summary>
    [Fact]
    public void ABombheadRoundRunsDownTheFuseKnocksOutTheWearerAndStartsTheNext()
    {
        BootToFrontEnd(3);
        Run("bombhead");
        WaitForStart();
        Assert.True(GameEntry.Instance.GetLoadedTrack().BombTrack);
        Assert.NotNull(BombheadMode.Instance);

        System.Func<Player> wearer = () => PlayerManager.Instance.GetPlayerList().FirstOrDefault(p => p.GetComponent<BombheadBehaviour>().enabled);
        RunUntil(() => wearer() != null, 300);
        Player first = wearer();
        float fuse = (float)Example.Build.Get(first.GetComponent<BombheadBehaviour>(), "m_timer") - Time.time;
        Assert.InRange(fuse, 9.0f, 10.0f);

        // Once it may be passed on, a reward item in the wearer's way (no racer behind it) takes no bomb.
        RunUntil(() => first.GetComponent<BombheadBehaviour>().AllowedToPassOn(), 300);
        GameObject item = new GameObject("RewardItem", typeof(BoxCollider));
        item.layer = Example.Karts.AIKartLayer;
        item.transform.position = first.transform.position + Vector3.up * 0.5f;
        Example.Program.Frames(1);
        Assert.Same(first, wearer());
        Object.Destroy(item);

        // A wearer that touches another racer may pass the bomb on; the last wearer is knocked out.
        Player last = first;
        RunUntil(() => { Player now = wearer(); if (now) last = now; return now == null; }, 1500);
        Assert.True(last.GetComponent<KartController>().IsImmobilized());
        Assert.NotEqual("WaitForExplosion", Example.Build.Get(BombheadMode.Instance, "m_ruleState").ToString());

        RunUntil(() => wearer() != null, 300);
        Assert.Empty(Engine.Errors);
    }

    /// <summary>
    /// The replay hands the switchable camera to whichever camera point the target is in range
    /// of, placed at that point and looking at the target, and turns off the points out of range.
    /// </summary>
    [Fact]
    public void ReplayCameraPointsInRangeTakeTheSwitchableCameraInTurn()
    {
        BootToFrontEnd();
        QuickRace();
        WaitForStart();
        Player human = Human();
        Gameplay.Instance.EnableReplay();
        ReplayCamera[] points = (ReplayCamera[])Example.Build.Get(ReplaySystem.Instance, "CameraPoints");
        Camera camera = CameraManager.Instance.GetCameraByType(CameraManager.CameraType.SwitchAbleCameras).GetComponent<Camera>();

        foreach (int i in new[] { 1, 3 })
        {
            human.transform.position = points[i].transform.position + new Vector3(0.0f, -10.0f, i == 1 ? -40.0f : 40.0f);
            Example.Program.Frames(1);
            Assert.True(points[i].enabled);
            Assert.All(points.Where((p, j) => j != i), p => Assert.False(p.enabled));
            Assert.Equal(points[i].transform.position, camera.transform.position);
            Vector3 toTarget = (human.transform.position - camera.transform.position).normalized;
            Assert.True(Vector3.Dot(camera.transform.forward, toTarget) > 0.999f);
        }
        Assert.Empty(Engine.Errors);
    }
}
