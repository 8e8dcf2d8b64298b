/*
 * Turns the player on this object into a bomb carrier while the component is enabled. Enabling
 * hides the helmet, shows the bomb geometry and starts a ten-second fuse, and disabling reverses
 * all three. When the fuse runs out, Update hits the player with a normal weapon hit, sends force
 * feedback to human players and calls Explode. Explode reports to the bomb-head mode if it is
 * active, spawns an impact effect and a detached explosion sound, then disables the component.
 * AllowedToPassOn becomes true only after two seconds of the fuse have passed.
 */
using UnityEngine;

public class BombheadBehaviour : MonoBehaviour
{
    [SerializeField]
    private GameObject BombHeadGeometryRoot;
    [SerializeField]
    private GameObject HelmetRoot;
    private float m_timer;
    private Player m_player;

    private const float BombTimer = 10.0f;
    private const float PassOnTime = 2.0f;
    
    public bool AllowedToPassOn()
    {
        // m_timer holds the expiry time, so the left side is the seconds remaining; with 7.5 s
        // left, 7.5 < 8 gives true, so passing on needs at least 2 s elapsed.
        return (m_timer - Time.time) < (BombTimer-PassOnTime);
    }

    void OnEnable()
    {
        if (HelmetRoot)
        {
            HelmetRoot.renderer.enabled = false;
        }
        BombHeadGeometryRoot.gameObject.SetActive(true);

        m_timer = Time.time + BombTimer;
    }

    void OnDisable()
    {
        if (HelmetRoot)
        {
            HelmetRoot.renderer.enabled = true;
        }
        BombHeadGeometryRoot.gameObject.SetActive(false);

        // While disabled the expiry is zero, so AllowedToPassOn returns true because 0 - Time.time
        // is never above 8.
        m_timer = 0.0f;
    }

	// Use this for initialization
	void Start ()
    {
        m_player = this.GetComponent<Player>();
	}
	
	// Update is called once per frame
	void Update ()
    {
        if(Time.time > m_timer)
        { 
            m_player.HitByWeapon(Gameplay.HitByType.NormalWeapon);

            if (m_player.GetPlayerType() == Player.PlayerType.Human && ForceFeedback.Instance)
            {
                ForceFeedback.Instance.SetFeedback(ForceFeedback.FeedbackType.KartCollision);
            }

            Explode();
        }
	}

    void Explode()
    {
        if (GameSystem.Instance.BombHeadMode)
        {
            BombheadMode.Instance.BombExploded(this.GetComponent<Player>());
        }

        Gameplay.Instance.GetWeaponManager().CreateImpactEffect(this.gameObject, transform.position, WeaponManager.WeaponType.Bombhead);

        // The sound comes from the first child of the bomb geometry, and a copy is played because
        // OnDisable deactivates that geometry; the copy is destroyed after 3 s.
        AudioSource src = BombHeadGeometryRoot.transform.GetChild(0).GetComponent<AudioSource>();
        
        if (src)
        {
            AudioSource go = Instantiate(src) as AudioSource;

            go.name = "BombExplosionAudio";
            go.transform.position = transform.position;
            go.GetComponent<AudioSource>().Play();
            Destroy(go.gameObject, 3.0f);
        }


        // Disabling runs OnDisable, which restores the helmet and hides the bomb, and stops Update
        // from exploding again.
        this.enabled = false;
    }
}
