//--------------------------------------------------------------------------------
// Class		: Spawn
// Description	: A Spawing point for the spaceship controller to return to.
//--------------------------------------------------------------------------------

using UnityEngine;

/// <summary>
/// Hides its child renderers when taken and shows them again RespawnTime seconds later.
/// </summary>
public class Spawn : MonoBehaviour {
  [SerializeField]
  private float RespawnTime = 2.0f;

  private float m_timeRemoved = 0.0f;

  private Renderer[] m_rendererArray;

  // Used for initialization
  void Start()
  {
    m_rendererArray = gameObject.GetComponentsInChildren<Renderer>();
  }

  // Update is called once per frame
  void Update()
  {
    // Zero marks the object as present; any positive value is the time it was taken.
    if (m_timeRemoved > 0.0f)
    {
      if (Time.time > m_timeRemoved + RespawnTime)
      {
        m_timeRemoved = 0.0f;

        EnableObject(true);
      }
    }
  }

  public void RemoveFromGame()
  {
    EnableObject(false);

    // A removal at Time.time == 0 would be stored as zero and never respawn.
    m_timeRemoved = Time.time;
  }

  public bool IsEnabled()
  {
    return m_timeRemoved == 0.0f;
  }

  private void EnableObject(bool enable)
  {
    for (int i = 0; i < m_rendererArray.Length; ++i)
    {
      // Deactivates each renderer's GameObject, not only the renderer, so child colliders and
      // scripts on those objects go too.
      m_rendererArray[i].gameObject.SetActive(enable);
    }
  }
}
