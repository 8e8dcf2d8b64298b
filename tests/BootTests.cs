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
}
