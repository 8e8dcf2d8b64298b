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

    /// <summary>The README's example session: splash, front end, then the tutorial's test drive.</summary>
    [Fact]
    public void TheExampleSessionReachesARace()
    {
        Boot();
        Example.Program.Run(new StringReader(string.Join("\n",
            "wait 60", "look 25 0", "wait 300", "wait 800", "look 40 0", "wait 30", "look 80 0", "wait 40",
            "button \"joystick button 0\"", "wait 400")));
        Assert.Equal(GameEntry.GameState.Game, GameEntry.Instance.GetCurrentState());
        Assert.Equal(GameSystem.SDKType.Merge, GameSystem.Instance.SDKOverride);
        RunUntil(() => Gameplay.Instance && GameEntry.Instance.FinishedLoading(), 600);
        Assert.False(GameEntry.Instance.IsLoading());
        Assert.Null(GameObject.Find("FEMRoot"));
        Assert.Empty(Engine.Errors);
    }
}
