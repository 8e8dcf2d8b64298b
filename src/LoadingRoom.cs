using UnityEngine;

/// <summary>
/// The room the camera rig waits in while GameEntry loads a scene; each load shows one of its tips.
/// </summary>
public class LoadingRoom : MonoBehaviour
{
    [SerializeField]
    private GameObject[] LoadingTips;

    /// <summary>
    /// Called by GameEntry each time the room is turned on: shows one tip, picked at random, and
    /// hides the rest.
    /// </summary>
    public void InitialiseLoading()
    {
        int shownTip = Random.Range(0, LoadingTips.Length);
        for (int i = 0; i < LoadingTips.Length; ++i)
        {
            LoadingTips[i].SetActive(i == shownTip);
        }
    }
}
