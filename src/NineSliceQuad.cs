/*
 * Tints the renderers of up to nine slice objects with one background colour when the component
 * starts; later changes to the colour are not applied.
 */
using UnityEngine;
public class NineSliceQuad : MonoBehaviour
{
    
    [SerializeField]
    private GameObject[] NineSlices = new GameObject[9];
    [SerializeField]
    private Color BackgroundColour = Color.white;

    void Start ()
    {       
        UpdateColour();
    }
	
	// Update is called once per frame
	void Update ()
    {

	}

    void UpdateColour()
    {
        for (int i = 0; i < NineSlices.Length; i++)
        {
            if (NineSlices[i] != null)
            {
                // Reading renderer.material gives each slice its own material instance.
                NineSlices[i].renderer.material.color = BackgroundColour;
            }
        }
    }

}
