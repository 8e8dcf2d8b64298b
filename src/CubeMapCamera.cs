using UnityEngine;

public class CubeMapCamera : MonoBehaviour
{
    public Cubemap cubemap; //To Store Cubemap!

    void Update()
    {
        //Render cubemap on r key Press!
        if (Input.GetKeyDown(KeyCode.R))
        {
            // Needs a Camera on this object and an assigned cubemap.
            camera.RenderToCubemap(cubemap);
        }
    }
}
