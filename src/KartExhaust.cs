/*
 * Switches a kart's four groups of exhaust particle systems between idle exhaust, driving exhaust
 * and two kinds of damage smoke. StartExhaust and StopExhaust play or stop every group at once.
 * EnableBadSmoke and EnableIdleExhaust only change the three flags and then call UpdateParticles,
 * which turns emission on or off per group, so a playing group shows only when its flag selects
 * it.
 */
using UnityEngine;

public class KartExhaust : MonoBehaviour {
    [SerializeField] ParticleSystem[] IdleExhaustList;
    [SerializeField] ParticleSystem[] DrivingExhaustList;
    [SerializeField] ParticleSystem[] BadSmokeExhaustList;
    [SerializeField] ParticleSystem[] ToxicSmokeExhaustList;

    /// <summary>
    /// Chooses idle or driving exhaust. EnableBadSmoke leaves at most one of the two smoke flags
    /// set, and either one hides both normal exhausts.
    /// </summary>
    bool m_InIdle = true;
    bool m_badSmokeEnabled;
    bool m_toxicSmokeEnabled;

    public void StartExhaust() {
        for( int i = 0; i < IdleExhaustList.Length; ++i ) {
            IdleExhaustList[i].Play();
        }

        for( int i = 0; i < DrivingExhaustList.Length; ++i ) {
            DrivingExhaustList[i].Play();
        }

        for( int i = 0; i < BadSmokeExhaustList.Length; ++i ) {            
            BadSmokeExhaustList[i].Play();
        }

        for( int i = 0; i < ToxicSmokeExhaustList.Length; ++i ) {            
            ToxicSmokeExhaustList[i].Play();
        }
    }    

    public void StopExhaust() {
        for( int i = 0; i < IdleExhaustList.Length; ++i ) {
            IdleExhaustList[i].Stop();
        }

        for( int i = 0; i < DrivingExhaustList.Length; ++i ) {
            DrivingExhaustList[i].Stop();
        }

        for( int i = 0; i < BadSmokeExhaustList.Length; ++i ) {            
            BadSmokeExhaustList[i].Stop();
        }

        for( int i = 0; i < ToxicSmokeExhaustList.Length; ++i ) {            
            ToxicSmokeExhaustList[i].Stop();
        }
    }

    /// <summary>
    /// Disabling with any hit type, or enabling with NormalWeapon, sets bad smoke to enable and
    /// clears toxic. Enabling with Toxic sets toxic and clears bad, and enabling with any other hit
    /// type changes nothing. Example: after a Toxic hit, EnableBadSmoke(false, Toxic) takes the
    /// first branch and clears both.
    /// </summary>
    public void EnableBadSmoke(bool enable, Gameplay.HitByType hitType) {
        if (enable == false || hitType == Gameplay.HitByType.NormalWeapon) {
            if (m_badSmokeEnabled != enable) {
                m_badSmokeEnabled = enable;
            }
            if(m_toxicSmokeEnabled) {
                m_toxicSmokeEnabled = false;
            }
            UpdateParticles();
        }
        else if (hitType == Gameplay.HitByType.Toxic) {
            if (m_toxicSmokeEnabled != enable) {
                m_toxicSmokeEnabled = enable;
            }
            if(m_badSmokeEnabled) {
                m_badSmokeEnabled = false;
            }
            UpdateParticles();
        }
    }

    public void EnableIdleExhaust(bool enable) {
        // Ignored while either smoke is shown, so m_InIdle keeps its old value through the smoke,
        // and the exhaust shown afterwards follows that old value.
        if (!m_badSmokeEnabled && !m_toxicSmokeEnabled && m_InIdle != enable) 
        {
            m_InIdle = enable;
            UpdateParticles();
        }        
    }

    void Start () {
        m_InIdle = true;
        m_badSmokeEnabled = false;
        UpdateParticles();
	}
	
	void Update () {
	} 

    /// <summary>
    /// Smoke takes priority: with either smoke flag set, both normal exhausts stop emitting;
    /// otherwise exactly one of idle or driving emits, chosen by m_InIdle.
    /// </summary>
    void UpdateParticles() {
        for( int i = 0; i < IdleExhaustList.Length; ++i ) {
            IdleExhaustList[i].enableEmission = ( m_badSmokeEnabled || m_toxicSmokeEnabled ) ? false : m_InIdle;
        }

        for( int i = 0; i < DrivingExhaustList.Length; ++i ) {
            DrivingExhaustList[i].enableEmission = ( m_badSmokeEnabled || m_toxicSmokeEnabled ) ? false : !m_InIdle;
        }

        for( int i = 0; i < BadSmokeExhaustList.Length; ++i ) {            
            BadSmokeExhaustList[i].enableEmission = m_badSmokeEnabled;
        }

        for( int i = 0; i < ToxicSmokeExhaustList.Length; ++i ) {            
            ToxicSmokeExhaustList[i].enableEmission = m_toxicSmokeEnabled;
        }
    }
}
