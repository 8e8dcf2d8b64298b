/*
 * Fades the view to and from black by colouring a quad attached to a camera. FadeIn and FadeOut
 * set the state, clear any speed or target override and restart the FadeUpdate coroutine. Each
 * frame that coroutine moves m_alpha by the GameTime delta over the fade speed until alpha reaches
 * its end value and the state returns to None. The overloads and target methods adjust override
 * fields that the running coroutine reads on its next step, and other code polls GetFadeAlpha,
 * GetFadeState and FinishedFading to follow the fade.
 */
using System.Collections;
using UnityEngine;

public class FadeManager : MonoBehaviour
{
    #region Member Variables

    public enum FadeState
    {
        None,
        FadeIn,
        FadeOut
    };

    #endregion Member Variables

    #region Variables

    /// <summary>
    /// Set by the first instance to wake; later instances leave it as it is.
    /// </summary>
    public static FadeManager Instance = null;

    [SerializeField] private float m_fadeSpeed;
    private FadeState m_state;
    /// <summary>
    /// 0 is fully clear and 1 fully black; only FadeUpdate writes it to the quad, so a value set
    /// here or in Start shows once a fade runs.
    /// </summary>
    private float m_alpha = 1;
    [SerializeField] private MeshRenderer quad;

    /// <summary>
    /// Zero or less means no override: the serialized speed, and the end values 0 for fade in and 1
    /// for fade out, are used instead.
    /// </summary>
    float m_fadeSpeedOverride = 0.0f;
    float m_fadeTargetOverride = 0.0f;

    #endregion Variables
    #region Functions

    public void AttachFadeToCamera()
    {
        quad.transform.parent = CameraManager.Instance.GetCurrentCamera().FadeAttachObject.transform;
        quad.transform.position = Vector3.zero;
        quad.transform.rotation = Quaternion.identity;

        // Places the quad 0.38 units along the attach object's local z axis.
        quad.transform.localPosition = new Vector3(0, 0, (0.38f));
    }

    public void AttachFadeToCamera(CameraManager.CameraType camType)
    {
        quad.transform.parent = CameraManager.Instance.GetCameraByType(camType).FadeAttachObject.transform;
        quad.transform.position = Vector3.zero;
        quad.transform.rotation = Quaternion.identity;

        quad.transform.localPosition = new Vector3(0, 0, (0.38f));
    }

    public float GetFadeAlpha()
    {
        return m_alpha;
    }

    public FadeState GetFadeState()
    {
        return m_state;
    }

    #endregion Functions

    #region Unity Functions

    private void Awake()
    {
        if (!Instance)
            Instance = this;
    }

    private void Start()
    {
        m_alpha = GameEntry.Instance != null ? 0.8f : 1.0f;
    }

    private void Update()
    {

    }

    #endregion Unity Functions

    #region Nested Classes

    public void FadeIn()
    {
        m_state = FadeState.FadeIn;
        m_fadeSpeedOverride = 0.0f;
        m_fadeTargetOverride = 0.0f;
        // A running fade's coroutine is stopped first, so only one steps the alpha.
        StopCoroutine("FadeUpdate");
        StartCoroutine("FadeUpdate");
    }
    public void FadeIn(float fadeSpeed)
    {
        // A fade in that is already running keeps going and only takes the new speed, so its
        // progress is not lost.
        if (GetFadeState() != FadeState.FadeIn)
            FadeIn();

        m_fadeSpeedOverride = fadeSpeed;
        m_fadeTargetOverride = 0.0f;
    }
    public void FadeInToTargetAlpha(float targetAlpha)
    {
        // Only sets the end value, and every FadeIn overload resets it to 0, so this must be
        // called after the fade in has started.
        m_fadeTargetOverride = targetAlpha;
    }
    public void FadeOut()
    {
        m_state = FadeState.FadeOut;
        m_fadeSpeedOverride = 0.0f;
        m_fadeTargetOverride = 0.0f;
        StopCoroutine("FadeUpdate");
        StartCoroutine("FadeUpdate");
    }
    public void FadeOut(float fadeSpeed)
    {
        if (GetFadeState() != FadeState.FadeOut)
            FadeOut();

        m_fadeSpeedOverride = fadeSpeed;
        m_fadeTargetOverride = 0.0f;
    }
    public void FadeOutFromStartAlpha(float alpha)
    {
        FadeOut();
        // Set after FadeOut because FadeOut leaves alpha as it is and the coroutine first waits
        // for the end of the frame, so the first step starts from this value.
        m_alpha = alpha;
    }
    public void FadeOutToTargetAlpha(float targetAlpha)
    {
        FadeOut();
        // Set after FadeOut, which clears the target. A target below the current alpha is reached
        // on the first step: from 0.9 with target 0.5 the alpha rises, passes 0.5 and is snapped
        // to 0.5.
        m_fadeTargetOverride = targetAlpha;
    }
    public bool FinishedFading()
    {
        return m_state == FadeState.None;
    }

    IEnumerator FadeUpdate()
    {
        while (m_state != FadeState.None)
        {
            yield return new WaitForEndOfFrame();

            switch (m_state)
            {
                case FadeState.FadeIn:
                    {
                        // Speed is the seconds a full sweep between 1 and 0 takes: with speed 2
                        // and a 0.016 second frame, alpha drops by 0.008 a frame. GameTime returns
                        // 0 while paused, which holds the fade.
                        float speed = m_fadeSpeedOverride > 0 ? m_fadeSpeedOverride : m_fadeSpeed;
                        m_alpha -= (GameTime.Instance.DeltaTime() / speed);
                    }
                    if (m_alpha <= (m_fadeTargetOverride > 0 ? m_fadeTargetOverride : 0.0f))
                    {
                        // Clamps any overshoot to the end value and ends the loop after this
                        // frame's colour is applied.
                        m_alpha = m_fadeTargetOverride > 0 ? m_fadeTargetOverride : 0.0f;
                        m_state = FadeState.None;
                    }
                    break;

                case FadeState.FadeOut:
                    {
                        float speed = m_fadeSpeedOverride > 0 ? m_fadeSpeedOverride : m_fadeSpeed;
                        m_alpha += (GameTime.Instance.DeltaTime() / speed);
                    }
                    if (m_alpha >= (m_fadeTargetOverride > 0 ? m_fadeTargetOverride : 1.0f))
                    {
                        m_alpha = m_fadeTargetOverride > 0 ? m_fadeTargetOverride : 1.0f;
                        m_state = FadeState.None;
                    }
                    break;
            }
            quad.material.color = new Color(0, 0, 0, m_alpha);

            // The quad is switched off at alpha 0, so a finished fade in draws nothing, and it is
            // switched back on as soon as a fade out raises alpha.
            bool shouldBeActive = m_alpha > 0;
            if (quad.gameObject.activeSelf != shouldBeActive)
            {
                quad.gameObject.SetActive(shouldBeActive);
            }
        }
    }

    #endregion Nested Classes
}
