using System;
using UnityEngine;
using Xunit;

/// <summary>The camera rigs (CameraManager) and the loading room, through GameEntry.</summary>
public class CameraTests : GameTest
{
    static GameCamera Rig(CameraManager.CameraType type) { return CameraManager.Instance.GetCameraByType(type); }

    /// <summary>
    /// The kit picks its rig; on a phone with a compass the Merge rig takes the heading and then
    /// tracks the head's turn from where it started.
    /// </summary>
    [Fact]
    public void TheHeadsetChoiceSelectsItsRig()
    {
        Example.Boot.Compass(120f);
        Boot();
        GameSystem.Instance.SDKOverride = GameSystem.SDKType.Cardboard;
        Example.Program.Frames(1);

        Assert.Equal(CameraManager.CameraType.Cardboard, CameraManager.Instance.GetCurrentType());
        Assert.NotNull(CameraManager.Instance.GetCurrentCamera().GetComponent<Cardboard>());
        Assert.True(Rig(CameraManager.CameraType.Cardboard).gameObject.activeSelf);
        Assert.False(Rig(CameraManager.CameraType.Merge).gameObject.activeSelf);

        GameSystem.Instance.SDKOverride = GameSystem.SDKType.Merge;
        Example.Program.Frames(1);

        Assert.Equal(CameraManager.CameraType.Merge, CameraManager.Instance.GetCurrentType());
        Assert.NotNull(CameraManager.Instance.GetCurrentCamera().GetComponent<Merge.MergeCameraController>());
        Assert.True(Rig(CameraManager.CameraType.Merge).gameObject.activeSelf);
        Assert.False(Rig(CameraManager.CameraType.Cardboard).gameObject.activeSelf);
        Line("look", "30", "0");
        Example.Program.Frames(1);
        Assert.Equal(-30f, Merge.MergeCameraController.offsetFromInitial, 2);
        Assert.Empty(Engine.Errors);
    }

    /// <summary>
    /// A load from the splash to the front end: the room is on with one tip showing and holds the
    /// rig until the front end is in, then it is off and the rig stands at no parent.
    /// </summary>
    [Fact]
    public void ALoadWaitsInTheLoadingRoom()
    {
        Boot();
        RunUntil(() => Application.loadedLevelName == "Splash" && !GameEntry.Instance.IsLoading());
        GameObject room = GameEntry.Instance.transform.Find("LoadingRoom").gameObject;
        Assert.False(room.activeSelf);
        Transform rig = CameraManager.Instance.GetCurrentCamera().transform;

        GameEntry.Instance.LoadFEM();
        RunUntil(() => room.activeSelf);

        Assert.Single(Array.FindAll(new[] { "Tip_Drive", "Tip_Weapons", "Tip_Boost" }, tip => room.transform.Find(tip).gameObject.activeSelf));
        Assert.Same(room.transform, rig.parent);
        Assert.Equal(room.transform.position, rig.position);

        RunUntil(() => !room.activeSelf);
        Assert.Equal("FEMMain", Application.loadedLevelName);
        Assert.Null(rig.parent);
    }

    /// <summary>
    /// A rig moved into a scene (as the results and quit menu move it) is brought home under the
    /// manager when the next load begins, before that scene is destroyed.
    /// </summary>
    [Fact]
    public void ALoadBringsEveryRigHome()
    {
        Boot();
        RunUntil(() => Application.loadedLevelName == "Splash" && !GameEntry.Instance.IsLoading());
        GameObject splash = GameObject.Find("SplashRoot");
        CameraManager.Instance.SetNewTransform(splash.transform);
        Transform rig = CameraManager.Instance.GetCurrentCamera().transform;
        Assert.Same(splash.transform, rig.parent);

        GameEntry.Instance.LoadFEM();
        RunUntil(() => rig.parent == CameraManager.Instance.transform);

        foreach (CameraManager.CameraType type in new[] { CameraManager.CameraType.Merge, CameraManager.CameraType.Cardboard, CameraManager.CameraType.Credits, CameraManager.CameraType.SwitchAbleCameras })
        {
            Assert.Same(CameraManager.Instance.transform, Rig(type).transform.parent);
            Assert.Equal(Vector3.zero, Rig(type).transform.localPosition);
        }
        RunUntil(() => !splash);
        Assert.True(rig);
    }
}
