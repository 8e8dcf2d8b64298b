using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

/// <summary>
/// Races started from the front end as a person would, on a profile with the tutorial done, then
/// driven through the pad input and the game's own race code.
/// </summary>
public class RaceTests : GameTest
{
    const string Throttle = "joystick button 0";
    const string Brake = "joystick button 1";
    const string Boost = "joystick button 3";

    /// <summary>
    /// Boots on a profile with the tutorial done and the given laps, picks the kit, presses A at
    /// the Race sign, the environment and the track, and runs until every kart is on the grid
    /// (tracks built with only the first gridSlots of the six grid slots if fewer).
    /// </summary>
    void LoadRace(int laps = 1, int gridSlots = 6)
    {
        TutorialDone();
        PlayerPrefs.SetInt("NumLaps", laps);
        PlayerPrefs.SetInt("Speed", (int)ProfileManager.PlayerSpeed.Fast);
        Run("look 0 0");    // the head as the headset starts, whatever an earlier test left
        Boot();
        if (gridSlots < 6) TrimGrid(gridSlots);
        Run("wait 60", "look 25 0");
        RunUntil(() => FEMManager.Instance && GameEntry.Instance.FinishedLoading() && FadeManager.Instance.FinishedFading(), 1200);
        Run("look 80 0", "wait 40", "button \"" + Throttle + "\"");
        RunUntil(() => FEMManager.Instance.CurrentOption == FEMManager.FEMOption.EnvSelect, 200);
        Run("wait 30", "button \"" + Throttle + "\"");
        RunUntil(() => FEMManager.Instance.CurrentOption == FEMManager.FEMOption.TrackSelect, 200);
        Run("wait 30", "button \"" + Throttle + "\"");
        RunUntil(() => Gameplay.Instance && PlayerManager.Instance && PlayerManager.Instance.GetPlayerList().Count == gridSlots
            && PlayerManager.Instance.GetPlayerList().All(p => p.PlacedOnGrid()), 1000);
    }

    /// <summary>Each track's scene as the start builds it, but with only its first slots grid slots.</summary>
    static void TrimGrid(int slots)
    {
        MethodInfo race = typeof(Example.Track).GetMethod("Race", BindingFlags.NonPublic | BindingFlags.Static);
        List<TrackList.TrackData> tracks = new List<TrackList.TrackData>();
        TrackList.ParseTracks(ref tracks);
        foreach (TrackList.TrackData track in tracks)
        {
            Engine.RegisterScene(track.Scene, () =>
            {
                race.Invoke(null, null);
                PlayerManager players = Object.FindObjectOfType<PlayerManager>();
                players.GridStartPositions = players.GridStartPositions.Take(slots).ToArray();
            });
        }
    }

    static float Speed(Player player) { return player.GetComponent<KartController>().CurrentSpeed; }

    /// <summary>
    /// Carries a kart along the circuit a few units a frame, from one distance round the loop to
    /// another (backwards if to is less), as if driven along the middle of the track.
    /// </summary>
    static void Carry(Player player, float from, float to, float step = 8.0f)
    {
        VRWaypointCircuit circuit = Gameplay.Instance.GetCircuitPath();
        float sign = Mathf.Sign(to - from);
        for (float d = from; sign * (to - d) > 0.0f; d += sign * step)
        {
            VRWaypointCircuit.RoutePoint point = circuit.GetRoutePoint(d);
            player.transform.position = point.position;
            player.transform.rotation = Quaternion.LookRotation(point.direction);
            Example.Program.Frames(1);
        }
        // The crossing is checked before the progress is updated: one more frame to see it.
        Example.Program.Frames(2);
    }

    // Route distances on the start's circuit: the loop starts at (-180, 0, -100); the start line
    // is 55 along it, the mid line (halfway along the top straight) 844, the whole loop 1348.
    const float StartLine = 55.0f;
    const float MidLine = 844.0f;
    const float Loop = 1348.0f;

    [Fact]
    public void KartsFillTheGridAndAnEarlyThrottleGivesTheStartBoost()
    {
        LoadRace();
        PlayerManager players = PlayerManager.Instance;
        Assert.Single(players.GetPlayerList(), p => p.GetPlayerType() == Player.PlayerType.Human);
        Assert.Equal(6, players.GetPlayerList().Select(p => p.transform.position).Distinct().Count());
        Assert.All(players.GetPlayerList(), p => Assert.Contains(players.GridStartPositions, slot => slot.transform.position == p.transform.position));
        Assert.Equal(players.SpeedForHumanFast, Human().GetComponent<KartController>().MaxSpeed);

        // Throttle only in the last moment before green: the start boost.
        RunUntil(() => Gameplay.Instance.PreRaceStartTimer() < 0.15f, 700);
        Assert.False(Gameplay.Instance.GridLightObjects[0].transform.Find("Green").gameObject.activeSelf);
        Run("button \"" + Throttle + "\" hold");
        RunUntil(() => Gameplay.Instance.RaceStarted(), 20);
        Assert.True(Gameplay.Instance.GridLightObjects[0].transform.Find("Green").gameObject.activeSelf);
        Run("wait 10");
        // Ten frames of plain throttle give under 2 units/s; the boost's kick gives more than 7.
        Assert.True(Speed(Human()) > 7.0f, "speed " + Speed(Human()));
        // The boost's raised top speed lasts its half second, then ends.
        KartController kart = Human().GetComponent<KartController>();
        Assert.True(kart.IsBoostEnabled());
        RunUntil(() => !kart.IsBoostEnabled(), 30);
        Assert.Empty(Engine.Errors);
    }

    /// <summary>A track with four grid slots, fewer than the six racers: four karts, one to each slot.</summary>
    [Fact]
    public void ATrackWithFourGridSlotsSeatsFourKarts()
    {
        LoadRace(1, 4);
        PlayerManager players = PlayerManager.Instance;
        Assert.Single(players.GetPlayerList(), p => p.GetPlayerType() == Player.PlayerType.Human);
        Assert.Equal(4, players.GetPlayerList().Select(p => p.transform.position).Distinct().Count());
        Assert.All(players.GetPlayerList(), p => Assert.Contains(players.GridStartPositions, slot => slot.transform.position == p.transform.position));
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void ThePadDrivesTheKart()
    {
        LoadRace();
        RunUntil(() => Gameplay.Instance.RaceStarted(), 700);
        Player human = Human();
        KartController kart = human.GetComponent<KartController>();
        // Out of the grid's lanes, so no kart ahead bumps it.
        human.transform.position += new Vector3(0.0f, 0.0f, 6.0f);

        // Throttle (past the start boost's window) speeds it up to its top speed.
        Run("wait 30", "button \"" + Throttle + "\" hold", "wait 60");
        Assert.InRange(kart.CurrentSpeed, 8.0f, 12.0f);
        RunUntil(() => kart.CurrentSpeed >= kart.MaxSpeed, 400);

        // Steering right turns it right (the grid faces +x, right is -z).
        Run("axis \"X Axis\" 0.5", "wait 30", "axis \"X Axis\" 0");
        Assert.True(human.transform.forward.z < -0.05f, "forward " + human.transform.forward);

        // Cruising flat out (a slipstream may have raised the top speed), a speed boost from the jar
        // takes it higher while the jar lasts, then it eases back.
        Run("wait 90");
        float cruising = kart.CurrentSpeed;
        human.AddBoostAmount(0.1f);
        Run("button \"" + Boost + "\" hold", "wait 30");
        Assert.True(kart.CurrentSpeed > cruising + 3.0f, "cruising " + cruising + ", boosted " + kart.CurrentSpeed);
        RunUntil(() => !kart.IsBoostEnabled(), 120);
        float boosted = kart.CurrentSpeed;
        Run("button \"" + Boost + "\" release", "wait 30");
        Assert.True(kart.CurrentSpeed < boosted, "after the boost " + kart.CurrentSpeed);

        // The brake slows it, and holding it on reverses.
        Run("button \"" + Throttle + "\" release", "button \"" + Brake + "\" hold", "wait 30");
        Assert.True(kart.CurrentSpeed < boosted - 10.0f, "braking " + kart.CurrentSpeed);
        RunUntil(() => kart.IsReversing() && kart.CurrentSpeed < -2.0f, 300);
        Run("button \"" + Brake + "\" release");

        // A weapon hit cuts the engine: full throttle and it still comes to a stop.
        Run("button \"" + Throttle + "\" hold", "wait 120");
        Assert.True(kart.CurrentSpeed > 10.0f);
        Assert.True(human.HitByWeapon());
        Assert.True(kart.IsImmobilized());
        Run("wait 150");
        Assert.Equal(0.0f, kart.CurrentSpeed);
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void AIDriversLapTheCircuit()
    {
        LoadRace(2);
        RunUntil(() => Gameplay.Instance.RaceStarted(), 700);
        Player[] ai = PlayerManager.Instance.GetPlayerList().Where(p => p.GetPlayerType() == Player.PlayerType.AI).ToArray();
        RunUntil(() => ai.Any(p => p.GetCurrentLap() == 1), 3000);
        // The leader took the whole loop round the waypoints, not a short cut.
        Player leader = ai.First(p => p.GetCurrentLap() == 1);
        Assert.True(leader.PointOnTrack() > Gameplay.Instance.GetCircuitPath().Waypoints.Length);
        Assert.All(ai, p => Assert.True(p.PointOnTrack() > 10.0f, p.GetDisplayName() + " at " + p.PointOnTrack()));
        Assert.False(Gameplay.Instance.RaceFinished());
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void ALapCountsOnlyOnceTheMidLineIsPassed()
    {
        LoadRace(2);
        Player human = Human();
        float grid = StartLine - 20.0f;
        Carry(human, grid, StartLine + 10.0f);
        Assert.Equal(0, human.GetCurrentLap());

        // Rocking back and forth over the start line scores nothing.
        Carry(human, StartLine + 10.0f, StartLine - 10.0f);
        Carry(human, StartLine - 10.0f, StartLine + 10.0f);
        Assert.Equal(0, human.GetCurrentLap());

        // Round past the mid line and over the start line again: one lap.
        Carry(human, StartLine + 10.0f, MidLine + 10.0f);
        Assert.Equal(0, human.GetCurrentLap());
        Carry(human, MidLine + 10.0f, Loop + StartLine + 10.0f);
        Assert.Equal(1, human.GetCurrentLap());
        Assert.False(Gameplay.Instance.RaceFinished());
        Assert.Empty(Engine.Errors);
    }

    /// <summary>
    /// Race order goes by lap, then distance along it; the position board follows it. The HUD
    /// hangs from the head: the head pitched up past 30 degrees shows it (it lets go of the head),
    /// looking down hides it on the head again.
    /// </summary>
    [Fact]
    public void RaceOrderGoesByLapThenDistance()
    {
        LoadRace(2);
        Player human = Human();
        Player rival = PlayerManager.Instance.GetPlayerList().First(p => p.GetPlayerType() == Player.PlayerType.AI);

        // Further along the same lap leads.
        Carry(human, StartLine - 20.0f, 400.0f);
        Assert.Equal(0, human.CurrentRaceOrder);
        Carry(rival, StartLine - 20.0f, 500.0f);
        Assert.Equal(0, rival.CurrentRaceOrder);
        Assert.Equal(1, human.CurrentRaceOrder);

        // A lap more leads even from further back round the loop.
        Carry(human, 400.0f, Loop + 300.0f, 12.0f);
        Assert.Equal(1, human.GetCurrentLap());
        Assert.Equal(0, human.CurrentRaceOrder);
        Assert.Equal(1, rival.CurrentRaceOrder);
        Assert.Equal(human, PlayerManager.Instance.GetPlayerInPosition(0));

        // The trackside board shows the human's place out of all racers.
        PositionBoard board = Object.FindObjectOfType<PositionBoard>();
        System.Func<string, string> shows = field => ((TextMesh)Example.Build.Get(board, field)).text;
        RunUntil(() => shows("PositionText") == "1" && shows("TotalRacersText") == "6", 300);

        Transform hud = Object.FindObjectOfType<UIHUDManager>().transform, head = CameraManager.Instance.GetCurrentCamera().transform;
        Assert.Same(head, hud.parent);
        Run("look 0 -40", "wait 2");
        Assert.Null(hud.parent);
        Run("look 0 45", "wait 2");
        Assert.Same(head, hud.parent);
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void GoingBackwardsShowsTheWrongWaySign()
    {
        LoadRace();
        Player human = Human();
        GameObject sign = (GameObject)Example.Build.Get(Gameplay.Instance, "WrongWaySign");
        Carry(human, StartLine - 20.0f, 300.0f);
        Assert.False(Gameplay.Instance.GoingWrongWay);

        // Facing and moving back down the track for more than a second and a half.
        VRWaypointCircuit circuit = Gameplay.Instance.GetCircuitPath();
        for (float d = 300.0f; d > 200.0f; d -= 1.0f)
        {
            VRWaypointCircuit.RoutePoint point = circuit.GetRoutePoint(d);
            human.transform.position = point.position;
            human.transform.rotation = Quaternion.LookRotation(-point.direction);
            Example.Program.Frames(1);
        }
        Assert.True(Gameplay.Instance.GoingWrongWay);
        Assert.True(sign.activeSelf);

        // Any progress the right way clears it.
        Carry(human, 200.0f, 220.0f);
        Assert.False(Gameplay.Instance.GoingWrongWay);
        Assert.False(sign.activeSelf);
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void TheRaceEndsAfterTheProfilesLapsIntoTheResults()
    {
        LoadRace(1);
        Player human = Human();
        Carry(human, StartLine - 20.0f, Loop + StartLine - 10.0f, 12.0f);
        Assert.False(Gameplay.Instance.RaceFinished());
        Carry(human, Loop + StartLine - 10.0f, Loop + StartLine + 10.0f);
        Assert.True(Gameplay.Instance.RaceFinished());
        Assert.Equal(Player.PlayerFinishedState.ReadyForResults, human.PlayerFinishState);
        Assert.True(LapManager.Instance.GetStartLineObject.GetComponent<AudioSource>().isPlaying);
        RunUntil(() => ResultsManager.Instance.GetResultsScenery.activeSelf, 600);
        Assert.Empty(Engine.Errors);
    }

    /// <summary>A track whose LapManager has no start line object (its Update allows that) still finishes the race.</summary>
    [Fact]
    public void WithoutAStartLineObjectTheRaceStillFinishes()
    {
        LoadRace();
        RunUntil(() => Gameplay.Instance.RaceStarted(), 700);
        Example.Build.Set(LapManager.Instance, "StartLineObject", null);
        Player human = Human();
        Player.LapData lap = human.LapDataEntry;
        lap.count = LapManager.Instance.GetNumLaps();
        human.LapDataEntry = lap;
        Run("wait 2");
        Assert.True(Gameplay.Instance.RaceFinished());
        Assert.Equal(Player.PlayerFinishedState.ReadyForResults, human.PlayerFinishState);
        Assert.Empty(Engine.Errors);
    }
}
