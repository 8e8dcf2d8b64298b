// The tutorial's missile practice targets, the prefab FTUE instantiates under the track's scenery
// at the third practice: balloons that FTUETargets shows one at a time, floating ahead of the
// third grid slot where the tutorial puts the player. The art is blank placeholder.
using UnityEngine;
using static Example.Build;

namespace Example
{
    public static class Balloons
    {
        /// <summary>FTUETargets with its three balloons, each bobbing about the root.</summary>
        public static Transform Targets()
        {
            GameObject root = Make("FTUETargets", null, new Vector3(-110.0f, 4.0f, -103.0f), typeof(FTUETargets));
            GameObject[] balloons = new GameObject[3];
            for (int i = 0; i < balloons.Length; ++i)
            {
                balloons[i] = Make("Balloon_" + i, root.transform, typeof(Balloon), typeof(MeshRenderer));
                balloons[i].SetActive(false);
            }
            Set(root.GetComponent<FTUETargets>(), "Targets", balloons);
            return root.transform;
        }
    }
}
