/*
 * Mixes a kart's looping sounds from its KartController: idle and engine volumes cross-fade with
 * speed, engine pitch follows speed or a boost curve, and the skid and boost loops follow steering
 * and boost state. Start gives each kart slightly different pitch limits, starts the loops silent
 * at random offsets and disables the component until StartEngineAudio turns it on.
 * CurrentlySkidding turns the skid loop's volume into a flag for other components.
 */
using UnityEngine;

public class VRKartaudio : MonoBehaviour
{
	#region Member Data
	
	[SerializeField]
	private AudioSource IdleAudio;
	
	[SerializeField]
	private AudioSource EngineAudio;

	[SerializeField]
	private AudioSource SkidAudio;
	
	[SerializeField]
	private AudioSource EngineOffroadAudio;
	
	[SerializeField]
	private AudioSource BoostAudioSource;
	
	[SerializeField]
	private float AudioLerpSpeed = 4.0f;
	
	[SerializeField]
	private float TopSpeedForEngine = 40.0f;    

	[SerializeField]
	private float SteeringAngleForSkid = 1.0f;

	[SerializeField]
	private float SteeringAmountForSkid = 0.8f;
	
	[SerializeField]
	private float MinSpeedForSkid = 40.0f;
	
	private KartController m_kartController;
	private float m_enginePitch = 0.0f;
	private float m_targetEngineVolume;

	private float m_minEnginePitch = 0.5f;
	private float m_maxEnginePitch = 1.0f;
	
	private float m_boostPitch = 1.1f;
	
	private float m_targetIdleVolume;
	
	private BoostState m_boostState = BoostState.None;
	private float m_prevEnginePitch = 0.0f;

	private enum BoostState
	{
		None,
		Up,
		Down
	}

	public bool EnableSkidSound { get; set; }

	#endregion
	#region Accessors
	
	public bool CurrentlySkidding()
	{
		// True only once the skid volume has eased past 0.7; from silence at 60 frames per second
		// that takes about 36 frames, roughly 0.6 s.
		return (SkidAudio && SkidAudio.volume > 0.7f);
	}
	
	#endregion
	
	#region MonoBehaviour API

	void OnDestroy()
	{
		if(IdleAudio)
		{
			IdleAudio.Stop();
			
		}
		
		if(EngineAudio)
		{
			EngineAudio.Stop();
		}
		
		if(EngineOffroadAudio!=null && EngineOffroadAudio.isPlaying )
		{
			EngineOffroadAudio.Stop();
		}
		
		if(SkidAudio)
		{
			SkidAudio.Stop();
		}
		
		if(BoostAudioSource!=null && BoostAudioSource.isPlaying)
		{
			BoostAudioSource.Stop();
		}
	}
	
	private void Start()
	{
		// Offsets of up to ±0.05 give each kart its own pitch range.
		m_minEnginePitch = 0.5f + Random.Range(-0.05f, 0.05f);
		m_maxEnginePitch = 1.0f + Random.Range(-0.05f, 0.05f);
		m_boostPitch = 1.1f + Random.Range(-0.05f, 0.05f);
		
		m_kartController = GetComponent<KartController>();		
		
		if(FEMManager.Instance)
		{
			// With an FEMManager present the loops are not started here, and the component stays
			// enabled.
			return;
		}
		
		IdleAudio.time = Random.Range(0.0f, IdleAudio.clip.length);
		IdleAudio.volume = 0;
		IdleAudio.Play();
		// Update stays off until StartEngineAudio re-enables the component.
		this.enabled = false;
		
		EngineAudio.time = Random.Range(0.0f, EngineAudio.clip.length);
		EngineAudio.volume = 0;
		EngineAudio.Play();
		
		SkidAudio.time = Random.Range (0.0f, SkidAudio.clip.length);
		SkidAudio.volume = 0.0f;
		SkidAudio.Play();
		
		m_enginePitch = 0.0f;

		EnableSkidSound = false;
	}
	
	public void StartEngineAudio()
	{
		IdleAudio.volume = 1;
		this.enabled = true;
	}

	public void EnableOffroadAudio(bool enable)
	{
		if(enable)
		{
			if(!EngineOffroadAudio.isPlaying)
			{
				EngineOffroadAudio.Play();
			}	
		}
		else
		{
			if(EngineOffroadAudio.isPlaying)
			{
				EngineOffroadAudio.Stop ();
			}
		}
	}
	
	private float Hermite(float start, float end, float value)
	{
		// Eases by a smoothstep of value: value 0.5 moves half way, value 0.1 only 0.028 of the
		// way.
		return Mathf.Lerp(start, end, value * value * (3.0f - 2.0f * value));
	}
	
	private void Update()
	{
		if(ResultsManager.Instance && ResultsManager.Instance.ResultsActive())
		{
			// On the results screen the kart settles to a fixed quiet idle, and the skid and boost
			// sounds go silent.
			IdleAudio.volume = 0.4f;

			EngineAudio.volume = 0.0f;

			SkidAudio.volume = 0;
			
			if(BoostAudioSource!=null && BoostAudioSource.isPlaying)
			{
				BoostAudioSource.Stop();
			}

			return;
		}

		// Both targets use speed clamped to 0–10: at speed 4 the idle target is 0.6 and the engine
		// target is 0.4.
		m_targetIdleVolume = Mathf.InverseLerp(1.0f, 0.0f, Mathf.Clamp(Mathf.Abs(m_kartController.CurrentSpeed), 0.0f, 10.0f) / 10.0f);
		
		m_targetEngineVolume =  Mathf.Lerp(0.0f, 1.0f, Mathf.Clamp(Mathf.Abs(m_kartController.CurrentSpeed), 0.0f, 10.0f) / 10.0f);

		IdleAudio.volume = Hermite(IdleAudio.volume, m_targetIdleVolume, AudioLerpSpeed * GameTime.Instance.DeltaTime());
		IdleAudio.volume = Mathf.Clamp (IdleAudio.volume, 0.0f, 1.0f);
		
		EngineAudio.volume = Hermite(EngineAudio.volume, m_targetEngineVolume, AudioLerpSpeed * GameTime.Instance.DeltaTime());
		EngineAudio.volume = Mathf.Clamp (EngineAudio.volume, 0.0f, 1.0f);

		if(m_kartController.IsBoostEnabled())
		{
			// The pitch before the boost is saved on its first frame, so Down eases back to it.
			if(m_boostState == BoostState.None)
			{
				m_prevEnginePitch = m_enginePitch;
			}
			m_boostState = BoostState.Up;
			m_enginePitch = Mathf.Lerp(m_enginePitch, m_boostPitch, 6.0f*GameTime.Instance.DeltaTime());
			EngineAudio.volume = Mathf.Lerp(EngineAudio.volume, 1.0f, 2.0f*GameTime.Instance.DeltaTime());
		} 
		else if(m_boostState == BoostState.Up)
		{
			// One frame after the boost ends, Up turns into Down, which eases the pitch back.
			m_boostState = BoostState.Down;
		}
		else if(m_boostState == BoostState.Down)
		{
			m_enginePitch = Mathf.Lerp(m_enginePitch, m_prevEnginePitch, 2.0f*GameTime.Instance.DeltaTime());
			EngineAudio.volume = Mathf.Lerp(EngineAudio.volume, 0.75f, 2.0f*GameTime.Instance.DeltaTime());
			// Down ends once pitch is within 0.1 of the saved value; on the next frame the None
			// branch sets pitch from speed again.
			if(m_enginePitch <= m_prevEnginePitch + 0.1f)
			{
				m_boostState = BoostState.None;
			}
		}
		else if(m_boostState == BoostState.None)
		{
			// Pitch rises from the minimum above speed 5: with TopSpeedForEngine 40, speed 25
			// gives 20 / 40 = 0.5, so about 0.75 with the default limits.
			m_enginePitch = Mathf.Lerp(m_minEnginePitch, m_maxEnginePitch, Mathf.Clamp(m_kartController.CurrentSpeed-5, 0.0f, TopSpeedForEngine) / TopSpeedForEngine);
		}
			
		EngineAudio.pitch = m_enginePitch;
		
		//skid audio
		if(EnableSkidSound || (Mathf.Abs(Mathf.Abs(GetComponent<KartController>().CurrentSteerAngle)) > SteeringAngleForSkid
			&& Mathf.Abs(GetComponent<KartController>().LastSteerInput) > SteeringAmountForSkid
			&& Mathf.Abs(GetComponent<KartController>().CurrentSpeed) > MinSpeedForSkid))
		{
			// The skid sound fades in when EnableSkidSound forces it or when steering angle,
			// steering input and speed all pass their thresholds; otherwise it fades out at the
			// same rate.
			SkidAudio.volume = Mathf.Lerp(SkidAudio.volume, 1.0f, 2.0f * GameTime.Instance.DeltaTime());
		}
		else
		{
			SkidAudio.volume = Mathf.Lerp(SkidAudio.volume, 0.0f, 2.0f * GameTime.Instance.DeltaTime());
		}

		// boost audio
		if(m_kartController.IsBoostEnabled())
		{
			// The boost loop follows IsBoostEnabled directly, with no easing.
			if(!BoostAudioSource.isPlaying)
			{
				BoostAudioSource.Play();
			}
		}
		else
		{
			if(BoostAudioSource.isPlaying)
			{
				BoostAudioSource.Stop();
			}
		}
	}
	
	#endregion
}
