/*
 * Boots the game through the GameTest harness and checks where it ends up. The first test expects
 * the boot to start a load that settles in the Splash level and the Splash state. The second sets
 * the profile's tutorial done and one lap, then plays a scripted gaze-and-button session through
 * Example.Program.Run and expects a race under way, with the human kart above speed 10 and at race
 * order 0. Both tests require no engine errors.
 */
using System.IO;
using UnityEngine;
using Xunit;

public class BootTests : GameTest
{
    [Fact]
    public void BootLoadsTheSplashBehindTheFade()
    {
        Boot();
        Assert.True(GameEntry.Instance.IsLoading());
        RunUntil(() => Application.loadedLevelName == "Splash");
        Assert.Equal(GameEntry.GameState.Splash, GameEntry.Instance.GetCurrentState());
        Assert.Empty(Engine.Errors);
    }

    /// <summary>The README's example session: splash, front end, then a race on a profile past the tutorial.</summary>
    [Fact]
    public void TheExampleSessionReachesARace()
    {
        TutorialDone();
        // Written to the prefs before Boot, like the tutorial flag, so that it is already saved
        // when the game starts.
        PlayerPrefs.SetInt("NumLaps", 1);
        Boot();
        // The script's lines are joined with newlines and read as one stream, so each "wait"
        // counts frames between the gaze turns and the presses around it.
        Example.Program.Run(new StringReader(string.Join("\n",
            "seed 3", "wait 60", "look 25 0", "wait 1050", "look 80 0", "wait 40", "button \"joystick button 0\"", "wait 30",
            "button \"joystick button 0\"", "wait 30", "button \"joystick button 0\"", "wait 400", "look 0 0", "wait 650",
            "button \"joystick button 0\" hold", "wait 300")));
        Assert.Equal(GameEntry.GameState.Game, GameEntry.Instance.GetCurrentState());
        Assert.Equal(GameSystem.SDKType.Merge, GameSystem.Instance.SDKOverride);
        Assert.Null(GameObject.Find("FEMRoot"));
        Assert.True(Gameplay.Instance.RaceStarted());
        Player human = null;
        Assert.True(PlayerManager.Instance.GetHumanPlayer(ref human));
        Assert.True(human.GetComponent<KartController>().CurrentSpeed > 10f);
        Assert.Equal(0, human.CurrentRaceOrder);
        Assert.Empty(Engine.Errors);
    }
}
