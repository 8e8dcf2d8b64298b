using System;
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Starts the game as the start does, on a fresh engine and an empty profile, with the log kept.
/// </summary>
public abstract class GameTest : IDisposable
{
    protected readonly StringWriter Log = new StringWriter();
    readonly string m_prefs = Path.Combine(Path.GetTempPath(), "kart-test-" + Guid.NewGuid() + ".txt");

    protected GameTest()
    {
        Engine.Reset();
        Merge.MergeCom.Reset();
        Debug.Output = Log;
        PlayerPrefs.FilePath = m_prefs;
    }

    /// <summary>Boots as the start does; the game seeds Random from the clock, so a fixed seed follows.</summary>
    protected void Boot(string url = null)
    {
        Example.Driver.On = false;
        Example.Program.Start(url);
        UnityEngine.Random.seed = 1;
    }

    /// <summary>A profile whose tutorial is done, as a finished tutorial saves it.</summary>
    protected static void TutorialDone(string name = "Racer")
    {
        PlayerPrefs.SetString("Name", name);
        PlayerPrefs.SetInt("FTUE", 0);
        PlayerPrefs.SetFloat("Version", 0.1f);
    }

    /// <summary>One input line, given as its words.</summary>
    protected static void Line(params string[] words) { Example.Program.Command(words); }

    /// <summary>Input lines, as the start reads them.</summary>
    protected static void Run(params string[] lines) { Example.Program.Run(new StringReader(string.Join("\n", lines))); }

    /// <summary>
    /// Boots on a profile past the tutorial, picks the kit and presses A at the Race sign, the
    /// environment and the track until the race starts; returns the human's kart.
    /// </summary>
    protected Player BootToRace()
    {
        TutorialDone();
        Boot();
        Run("wait 60", "look 25 0", "wait 1100", "look 80 0", "wait 40");
        return PressAUntilTheRaceStarts();
    }

    /// <summary>From the gaze on the Race sign: A at the sign, the environment and the track until the race starts.</summary>
    protected Player PressAUntilTheRaceStarts()
    {
        for (int i = 0; i < 6 && GameEntry.Instance.GetCurrentState() == GameEntry.GameState.Frontend; ++i)
        {
            Line("button", "joystick button 0");
            Example.Program.Frames(30);
        }
        RunUntil(() => Gameplay.Instance && Gameplay.Instance.RaceStarted());
        return Human();
    }

    /// <summary>The human's kart in the race under way.</summary>
    protected static Player Human()
    {
        Player human = null;
        PlayerManager.Instance.GetHumanPlayer(ref human);
        return human;
    }

    /// <summary>Runs frames until the condition holds, failing after the limit.</summary>
    protected void RunUntil(Func<bool> condition, int maxFrames = 3000)
    {
        for (int i = 0; i < maxFrames; ++i)
        {
            if (condition()) return;
            Example.Program.Frames(1);
        }
        Assert.Fail("condition not met after " + maxFrames + " frames; log:\n" + Tail());
    }

    protected string Tail() { string s = Log.ToString(); return s.Length > 4000 ? s.Substring(s.Length - 4000) : s; }

    public void Dispose()
    {
        Debug.Output = Console.Out;
        if (File.Exists(m_prefs)) File.Delete(m_prefs);
    }
}
