using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// Driving rules of job 10 not covered by RaceTests: the offroad verge beside the bottom straight,
/// the kart righting itself and karts bumping. A race started from the front end on a profile with
/// the tutorial done.
/// </summary>
public class DrivingTests : GameTest
{
    Player m_human;

    void StartRace() { m_human = BootToRace(); }

    [Fact]
    public void OffroadCapsTheSpeedThenFadesTheKartBackOntoTheTrack()
    {
        StartRace();
        // The track's line runs two units up, as on a track above height zero.
        Gameplay.Instance.GetCircuitPath().transform.position += Vector3.up * 2.0f;
        KartController kart = m_human.GetComponent<KartController>();
        Example.Program.Command(new[] { "button", "joystick button 0", "hold" });
        RunUntil(() => kart.CurrentSpeed > 25.0f, 400);
        Assert.False(m_human.IsOffroad());

        // Across onto the verge at speed: the wheels find it, and full throttle holds no more than the cap.
        Vector3 onTrack = m_human.transform.position;
        m_human.transform.position = new Vector3(onTrack.x, 0.0f, -75.0f);
        RunUntil(() => m_human.IsOffroad(), 12);
        RunUntil(() => kart.CurrentSpeed <= PlayerManager.Instance.OffRoadMaxSpeed, 120);
        Example.Program.Frames(60);
        Assert.True(m_human.IsOffroad());
        Assert.InRange(kart.CurrentSpeed, PlayerManager.Instance.OffRoadMaxSpeed - 0.5f, PlayerManager.Instance.OffRoadMaxSpeed);

        // Staying on it fades the view out; once black the kart is put back on the track's line,
        // at its height, stopped, and the view fades in again.
        Assert.True(FadeManager.Instance.GetFadeAlpha() > 0.0f);
        RunUntil(() => Mathf.Abs(m_human.transform.position.z + 100.0f) < 0.01f, 400);
        Assert.Equal(2.0f, m_human.transform.position.y, 3);
        Assert.Equal(1.0f, FadeManager.Instance.GetFadeAlpha());
        Assert.True(m_human.transform.forward.x > 0.99f, "forward " + m_human.transform.forward);
        Assert.Equal(Vector3.zero, m_human.GetComponent<Rigidbody>().velocity);
        RunUntil(() => FadeManager.Instance.GetFadeAlpha() == 0.0f, 120);
        Assert.False(m_human.IsOffroad());
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void AKartLeftUpsideDownRightsItselfAfterItsWait()
    {
        StartRace();
        Transform kart = m_human.transform;
        // Round the loop, away from the karts leaving the grid.
        kart.position = Gameplay.Instance.GetCircuitPath().GetRoutePoint(700.0f).position;
        Vector3 start = kart.position;
        kart.rotation = Quaternion.LookRotation(Vector3.right, -Vector3.up);
        Example.Program.Frames(170);
        Assert.True(kart.up.y < -0.99f);

        // Three seconds on its roof, still: lifted a unit and set upright on the same heading.
        RunUntil(() => kart.up.y > 0.0f, 30);
        Assert.True(kart.up.y > 0.99f, "up " + kart.up);
        Assert.True(kart.forward.x > 0.99f, "forward " + kart.forward);
        Assert.Equal(start.y + 1.0f, kart.position.y, 3);
        Assert.Empty(Engine.Errors);
    }

    /// <summary>
    /// Two karts side by side and overlapping: their buffer zones push them apart, and the impact
    /// sound leaves no audio source behind.
    /// </summary>
    [Fact]
    public void KartsThatBumpArePushedApart()
    {
        StartRace();
        int sources = m_human.GetComponentsInChildren<AudioSource>().Length;
        Player rival = PlayerManager.Instance.GetPlayerInPosition(1);
        Vector3 side = m_human.transform.right;
        rival.transform.rotation = m_human.transform.rotation;
        rival.transform.position = m_human.transform.position + side;
        Example.Program.Frames(20);
        Assert.True(Vector3.Dot(rival.transform.position - m_human.transform.position, side) > 1.6f);
        Assert.Equal(sources, m_human.GetComponentsInChildren<AudioSource>().Length);
        Assert.Empty(Engine.Errors);
    }

    /// <summary>An AI kart that runs into a reward item (on the karts' layer, no racer behind it) carries on.</summary>
    [Fact]
    public void AnAIKartThatHitsARewardItemCarriesOn()
    {
        StartRace();
        Player ai = PlayerManager.Instance.GetPlayerList().First(p => p.GetPlayerType() == Player.PlayerType.AI);
        GameObject item = new GameObject("RewardItem", typeof(BoxCollider));
        item.layer = Example.Karts.AIKartLayer;
        item.transform.position = ai.transform.position + Vector3.up * 0.5f;
        Example.Program.Frames(5);
        Assert.Empty(Engine.Errors);
    }
}
