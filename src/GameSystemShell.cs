/*
 * Makes sure a GameSystem exists: Awake looks for one and, if none is found, spawns SystemPrefab
 * and parents it under this shell.
 */
using UnityEngine;

public class GameSystemShell : MonoBehaviour
{
    [SerializeField] GameSystem SystemPrefab;

    private GameSystem m_systemObj;

    void Awake()
    {
        m_systemObj = GameObject.FindObjectOfType<GameSystem>();

        if (m_systemObj == null)
        {
            m_systemObj = Instantiate(SystemPrefab) as GameSystem;
            if (m_systemObj)
            {
                m_systemObj.transform.parent = transform;
            }
        }
    }

	void Start () {
        
	}
	
	void Update () {
	
	}
}
