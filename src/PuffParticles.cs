/*
 * Spawns a one-second particle puff 2 units above a given position, pushed 5 units toward the
 * player and turned to face the camera.
 */
using UnityEngine;

public class PuffParticles : MonoBehaviour
{
    #region Variables

    [SerializeField] private ParticleSystem AppearParticles;

    #endregion Variables

    #region Unity Functions

    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {

    }

    #endregion Unity Functions

    #region Functions

    public void DoPuff(Vector3 position)
    {
        Player playerObj = null;

        // In the frontend the first frontend player is used, otherwise the human player; with
        // neither, no puff is made.
        if (GameEntry.Instance && GameEntry.Instance.GetCurrentState() == GameEntry.GameState.Frontend)
            playerObj = FEMManager.Instance.GetFrontendPlayer(0);
        else if (PlayerManager.Instance)
            PlayerManager.Instance.GetHumanPlayer(ref playerObj);

        if (!playerObj)
            return;

        Transform camTransform = CameraManager.Instance.GetCurrentCamera().m_cameraArray[0].transform;

        GameObject psObj = Instantiate(AppearParticles.gameObject) as GameObject;
        psObj.transform.parent = transform;

        psObj.transform.position = position + Vector3.up * 2;
        Vector3 dir = (playerObj.transform.position - position).normalized;
        // Flattening after normalising keeps the push horizontal, so it is shorter than 5 units
        // when the player is above or below the position.
        dir.y = 0;
        psObj.transform.position += dir * 5;
        psObj.transform.LookAt(camTransform.position);

        Destroy(psObj.gameObject, 1);
    }

    #endregion Functions

}
