/*
 * Drives the headset SDK through the booted game and checks it: the MSDK singleton, controller
 * buttons and axes fed through MergeCom, and the parsing of the launch link. Each step sets input
 * or state first, then advances frames with Example.Program.Frames so the SDK's per-frame update
 * runs before anything is asserted.
 */
using System.Collections.Generic;
using Merge;
using UnityEngine;
using Xunit;

/// <summary>The headset SDK: the MSDK singleton, its controllers and the launch link.</summary>
public class HeadsetTests : GameTest
{
    [Fact]
    public void MsdkIsOneInstanceMadeOnFirstUse()
    {
        Boot();
        MSDK booted = GameSystem.Instance.GetComponentInChildren<MSDK>();
        Assert.Same(booted, Singleton<MSDK>.Instance);

        // A second MSDK added after boot is gone within one frame; a destroyed Unity object
        // converts to false, so Assert.False checks that.
        MSDK second = new GameObject("SecondMSDK").AddComponent<MSDK>();
        Example.Program.Frames(1);
        Assert.False(second);
        Assert.Same(booted, MSDK.Instance);

        // Once the booted MSDK is destroyed, reading Instance makes a new one, and it is the only
        // MSDK in the scene.
        Object.DestroyImmediate(booted.gameObject);
        MSDK made = MSDK.Instance;
        Assert.True(made);
        Assert.Same(made, Object.FindObjectOfType<MSDK>());
    }

    /// <summary>
    /// A held button is down on its first frame only, up on the frame it is let go; reading it
    /// twice in a frame sees the same edge. A controller not connected is the placeholder.
    /// </summary>
    [Fact]
    public void ControllerButtonsReportTheirEdges()
    {
        Boot();
        // State set on controller 0 shows up only after the next frame; the button name matches in
        // either case.
        MergeCom.Connect(0);
        MergeController pad = MSDK.Instance.GetController(0);
        MergeCom.SetButton(0, "circle", true);
        MergeCom.SetJoystick(0, 0.5f, -0.25f);
        Example.Program.Frames(1);
        Assert.True(pad.GetButtonDown("circle"));
        Assert.True(pad.GetButtonDown("Circle"));
        Assert.True(pad.GetButton("circle"));
        Assert.False(pad.GetButtonUp("circle"));
        Assert.Equal(0.5f, pad.GetAxis("Horizontal"));
        Assert.Equal(-0.25f, pad.controllerJoystickY);

        Example.Program.Frames(1);
        Assert.False(pad.GetButtonDown("circle"));
        Assert.True(pad.GetButton("circle"));

        MergeCom.SetButton(0, "circle", false);
        Example.Program.Frames(1);
        Assert.True(pad.GetButtonUp("circle"));
        Assert.False(pad.GetButton("circle"));

        Example.Program.Frames(1);
        Assert.False(pad.GetButtonUp("circle"));

        // Indexes 1 and 2 are not connected, so both return the same placeholder, which reports no
        // buttons, a zero axis and no calibration.
        MergeCom.SetButton(0, "circle", true);
        MergeController none = MSDK.Instance.GetController(1);
        Example.Program.Frames(1);
        Assert.Same(none, MSDK.Instance.GetController(2));
        Assert.False(none.GetButton("circle") || none.GetButtonDown("circle"));
        Assert.Equal(0f, none.GetAxis("Horizontal"));
        Assert.False(none.calibrated);
    }

    [Fact]
    public void LaunchLinkParametersReachTheListeners()
    {
        List<KeyValuePair<string, string>> received = null;
        int calls = 0;
        // The list is copied when the listener is called, and the call count shows the listener
        // ran only once.
        MSDK.URLParametersReceivedDelegate listener = list => { received = new List<KeyValuePair<string, string>>(list); ++calls; };
        MSDK.URLParametersReceived += listener;
        try
        {
            // The "flag" part has no value and is left out of the pairs; the pairs keep their
            // case, while OriginatingAppURI comes out lowercased.
            Boot("mergevr://karts/launch?vrmode=TRUE&universalmenu=false&flag&originatingappuri=MergeStart://Home");
        }
        finally
        {
            // The event is static, so the listener is removed even if boot throws, and it does not
            // outlive this test.
            MSDK.URLParametersReceived -= listener;
        }

        Assert.Equal(1, calls);
        Assert.Equal(new[]
        {
            new KeyValuePair<string, string>("vrmode", "TRUE"),
            new KeyValuePair<string, string>("universalmenu", "false"),
            new KeyValuePair<string, string>("originatingappuri", "MergeStart://Home"),
        }, received);
        Assert.True(MSDK.VRMode);
        Assert.False(MSDK.UniversalMenu);
        Assert.Equal("mergestart://home", MSDK.OriginatingAppURI);
        Assert.Contains("ActOnURLParameterChange", Log.ToString());
    }
}
