using UnityEngine;

public class ResultsTimer : MonoBehaviour
{
    /// <summary>
    /// Starts at 1.0, the top of the range SetTime allows.
    /// </summary>
    private float m_cutOff = 1.0f;

    // Use this for initialization
    void Start()
    {
    }

    // Update is called once per frame
    void Update()
    {
        this.gameObject.renderer.material.SetFloat("_Cutoff", m_cutOff);
    }

    public void SetTime(float time)
    {
        // Kept within 0.05 to 1.0 before it reaches the shader's _Cutoff.
        time = Mathf.Clamp(time, 0.05f, 1.0f);

        m_cutOff = time;
    }
}
