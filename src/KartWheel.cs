/*
 * Runs one kart wheel each physics step: it scales the WheelCollider's grip, records rpm, spins
 * and steers the wheel model, holds a pooled skid trail and, for human karts, detects offroad
 * ground and drives its particles. Start needs a KartController on the parent transform, whose
 * Player and VRKartaudio components feed each step. Skid trails come from PlayerManager's pool and
 * go back to it, and offroad state is reported to the Player per WheelIndex.
 */
using UnityEngine;

[RequireComponent(typeof(WheelCollider))]
public class KartWheel : MonoBehaviour 
{
	[SerializeField]
	private int WheelIndex;

	public Transform wheelModel;

	public bool steerable;
	public bool powered;
	
	[SerializeField]
	private GameObject OffroadParticleRoot;
	private ParticleSystem[] m_offroadSystems;
	private float[] m_originalEmissionRate;

	public float loQualDist = 100.0f;

	// Commonly used objects
	public float Rpm { get; private set; }
	
	public float MaxRpm { get; private set; }
	
	public float SkidFactor { get; private set; }
	
	public Transform Hub{ get; set; }
	
	public WheelCollider wheelCollider { get; private set; }
	
	public KartController car { get; private set; }
	
	public float suspensionSpringPos { get; private set; }

	private float spinAngle = 0.0f;
	
	private float particleEmit = 0.0f;
	private float sidewaysStiffness = 0.0f;
	private float forwardStiffness = 0.0f;
	private float springCompression = 0.0f;
	private WheelFrictionCurve sidewaysFriction;
	private WheelFrictionCurve forwardFriction;
	
	private Transform skidTrail;
	private bool leavingSkidTrail = false;
	
	private RaycastHit hit = new RaycastHit();
	private int m_fixedStepCount;

	private float springCompressionGripModifier;	
	
	private float skidFactorTarget;
	
	private bool ignore;
	private Vector3 originalWheelModelPosition;

	public void StopAllParticles()
	{
		if(OffroadParticleRoot && m_offroadSystems.Length > 0)
		{
			for(int i=0; i<m_offroadSystems.Length; i++)
			{
				if(m_offroadSystems[i].isPlaying)
					m_offroadSystems[i].Stop();
			}
		}
	}

	private Player m_player;
	private VRKartaudio m_playerAudio;
	private Transform m_currentSkidTrail;	

	private void Start()
	{	
		car = transform.parent.GetComponent<KartController>();
		
		if(car)
		{
			m_player = car.GetComponent<Player>();
			m_playerAudio = car.GetComponent<VRKartaudio>();
		}
		
		wheelCollider = GetComponent<Collider>() as WheelCollider;
		
		if(wheelModel != null)
		{
			originalWheelModelPosition = wheelModel.localPosition;
		}
		
		// collect the offroad particle systems and their emission rates
		if(OffroadParticleRoot)
		{
			m_offroadSystems = OffroadParticleRoot.GetComponentsInChildren<ParticleSystem> ();
			
			if(m_offroadSystems.Length > 0)
			{
				m_originalEmissionRate = new float[m_offroadSystems.Length];
				
				for(int i=0; i<m_originalEmissionRate.Length; i++)
				{
					m_originalEmissionRate[i] = m_offroadSystems[i].emissionRate;
				}
			}
		}
	
		sidewaysFriction = wheelCollider.sidewaysFriction;
		forwardFriction = wheelCollider.forwardFriction;
		
		sidewaysStiffness = wheelCollider.sidewaysFriction.stiffness;
		forwardStiffness = wheelCollider.forwardFriction.stiffness;
		
		// Revolutions per minute at top speed, treating MaxSpeed as distance per second: MaxSpeed
		// over the wheel circumference, times 60. For MaxSpeed 20 and radius 0.5, 20 / 3.14 ≈ 6.37
		// per second, about 382 rpm.
		MaxRpm = car.MaxSpeed / (Mathf.PI * wheelCollider.radius * 2.0f) * 60.0f;
	}
	
	private void FixedUpdate()
	{		
		// Wheels stop animating on the results screen and whenever the lobby is not offline; the
		// model is reset to no rotation and a skid trail still attached is handed back.
		if (m_player.PlayerFinishState == Player.PlayerFinishedState.InResults ||
			(FEMManager.Instance && FEMManager.Instance.GetOnlineState() != FEMManager.FEMOnlineState.None))
		{
			if(wheelModel != null)
			{
				wheelModel.localRotation = Quaternion.identity;
			}
			
			if (m_currentSkidTrail)
			{
				PlayerManager.Instance.DetachSkid(m_currentSkidTrail.gameObject);
				m_currentSkidTrail = null;
			}
			
			return;
		}
		
		// springCompression is reset to 1 at the end of every step, so from the second step on the
		// grip factor is 1.6² = 2.56; on the very first step it is 0.6² = 0.36.
		springCompressionGripModifier = (springCompression + 0.6f);
		springCompressionGripModifier *= springCompressionGripModifier;	

		sidewaysFriction.stiffness = sidewaysStiffness * springCompressionGripModifier;
		forwardFriction.stiffness = forwardStiffness * springCompressionGripModifier;
		wheelCollider.sidewaysFriction = sidewaysFriction;
		wheelCollider.forwardFriction = forwardFriction;
		
		Rpm = wheelCollider.rpm;
		
		UpdateSkids();
		
		// Rpm × 6 is degrees per second (360 / 60); at 100 rpm and a 0.02 s step the wheel turns
		// 12 degrees.
		float rotationAngle = Rpm * 6.0f * GameTime.Instance.DeltaTime();
		
		if(m_player.GetPlayerType()==Player.PlayerType.Human)
		{
			// Human karts cap the visual spin at ±12 degrees per step, then add 1–20% random
			// jitter, so 12 can grow to as much as 14.4.
			rotationAngle = Mathf.Clamp(rotationAngle, -12.0f, 12.0f);
			
			rotationAngle += rotationAngle * UnityEngine.Random.Range(0.01f, 0.2f);
		}
		
		spinAngle += rotationAngle;
		
		spinAngle = spinAngle % 360.0f;

		if (wheelModel != null)
		{
			// Update the wheel graphic
			wheelModel.localPosition = originalWheelModelPosition + (Vector3.up *  (suspensionSpringPos));
			
			if(m_player.GetPlayerType()==Player.PlayerType.Network)
			{
				// Network karts take their visual steer from the replicated steering value times
				// 20 instead of the collider; wheels not marked steerable stay straight.
				float netSteerAngle = steerable ? m_player.NetworkSteeringAngle * 20 : 0.0f;
				wheelModel.localRotation = (Quaternion.AngleAxis(netSteerAngle, Vector3.up))
											* (Quaternion.Euler(spinAngle, 0.0f, 0.0f));
			}
			else
			{			
				wheelModel.localRotation = (Quaternion.AngleAxis(wheelCollider.steerAngle, Vector3.up))
											* (Quaternion.Euler(spinAngle, 0.0f, 0.0f));
			}
		}
		
		suspensionSpringPos = 0.0f;
		
		// find if we are offroad (on grassy type collider)
		springCompression = 1.0f;
		
		if(m_player.GetPlayerType()==Player.PlayerType.Human)
		{
			// The ground raycast runs only on every tenth physics step, so the offroad state can
			// lag by up to ten steps.
			int frameCount = m_fixedStepCount++ % 10;
			
			// The ray covers the suspension travel plus the tyre radius, measured down from the
			// wheel's position along its local down axis.
			if (frameCount == 0 && Physics.Raycast (transform.position, -transform.up, out hit, wheelCollider.suspensionDistance + wheelCollider.radius))
			{
				if (hit.collider.gameObject.tag == "GroundType_Offroad")
				{
					m_player.SetOffroad(true,WheelIndex);
					if(OffroadParticleRoot && m_offroadSystems.Length > 0)
					{
						for(int i=0; i<m_offroadSystems.Length; i++)
						{
							if(!m_offroadSystems[i].isPlaying)
								m_offroadSystems[i].Play();

							// Emission scales with current speed over max speed and is clamped to
							// the original rate: at half speed a rate of 40 becomes 20, and a
							// negative ratio gives 0.
							m_offroadSystems[i].emissionRate = m_originalEmissionRate[i]*(car.CurrentSpeed/car.MaxSpeed);
							m_offroadSystems[i].emissionRate = Mathf.Clamp(m_offroadSystems[i].emissionRate,  0.0f, m_originalEmissionRate[i]);
						}
					}
				}
				else
				{
					m_player.SetOffroad(false,WheelIndex);
					StopAllParticles();
				}
			}
		}
	}
	
	private void UpdateSkids()
	{
		// The skid factor only moves while the player is not offroad; offroad it keeps its last
		// value.
		if(!m_player.IsOffroad())
		{
			skidFactorTarget = m_player.rigidbody.velocity.magnitude * 0.05f;
			// Maps speed to 0–1: speed 10 gives 0.5, then -0.1 + 0.55 = 0.45; speed 20 or more
			// gives 1, and below about 1.8 gives 0. SkidFactor chases this at 2 units per second.
			skidFactorTarget = Mathf.Clamp01 (-0.1f + skidFactorTarget * 1.1f);
			
			SkidFactor = Mathf.MoveTowards(SkidFactor, skidFactorTarget, GameTime.Instance.DeltaTime() * 2.0f);
		}
		
		// A trail needs the skid audio above 0.7 volume and SkidFactor over 0.5, which the target
		// only passes above a speed of about 10.9.
		if (m_playerAudio.CurrentlySkidding() == true && SkidFactor > 0.5f && !m_player.IsOffroad())
		{
			if (m_currentSkidTrail == null)
			{
				// The pool may return null; in that case nothing is attached and the request is
				// made again on the next step.
				m_currentSkidTrail = PlayerManager.Instance.FindSpareSkid();

				if(m_currentSkidTrail != null)
				{
					m_currentSkidTrail.parent = transform;
					
					m_currentSkidTrail.localPosition = -Vector3.up * (wheelCollider.radius - 0.1f);
					
					m_currentSkidTrail.gameObject.SetActive(true);
				}
			}
		}
		else if (m_currentSkidTrail)
		{
			PlayerManager.Instance.DetachSkid(m_currentSkidTrail.gameObject);

			m_currentSkidTrail = null;
		}
	}
}
