/*
 * Draws a red polyline through points added one at a time, using a LineRenderer on a GameObject
 * this plain class creates when constructed. Init must run before AddVert, since Init adds the
 * renderer and sets the shared material.
 */
using System.Collections.Generic;
using UnityEngine;

public class UtilLineDraw
{
    UnityEngine.LineRenderer lineRenderer;
    private GameObject m_gameObject = new GameObject();
    List<UnityEngine.Vector3> splineVerts = new List<UnityEngine.Vector3>();

    private static Material lineMaterial;

    public void ResetVerts()
    {
        splineVerts.Clear();
    }
    public void AddVert(Vector3 vert)
    {
        splineVerts.Add(vert);
        // Each call resizes the renderer to the list and rewrites every position, so the drawn
        // line always matches the list.
        lineRenderer.SetVertexCount(splineVerts.Count);
        for (int ctVerts = 0; ctVerts < splineVerts.Count; ++ctVerts)
        {
            lineRenderer.SetPosition(ctVerts, splineVerts[ctVerts]);
        }
    }

    public void Init()
    {
        CreateLineMaterial();

        lineRenderer = m_gameObject.AddComponent<LineRenderer>();
        lineRenderer.useWorldSpace = true;
        lineRenderer.material = lineMaterial;
        lineRenderer.SetColors(Color.red, Color.red);
        lineRenderer.SetWidth(2, 2);
        // This 360-vertex count holds only until the first AddVert resizes it.
        lineRenderer.SetVertexCount(360);
    }

    static void CreateLineMaterial()
    {
        // The material is static, built once and shared by every instance.
        if (!lineMaterial)
        {
            // Unity has a built-in shader that is useful for drawing
            // simple colored things.
            lineMaterial = new Material("Shader \"Lines/Colored Blended\" {" +
               "SubShader { Pass { " +
               "    Blend SrcAlpha OneMinusSrcAlpha " +
               "    ZWrite Off Cull Off Fog { Mode Off } " +
               "    BindChannels {" +
               "      Bind \"vertex\", vertex Bind \"color\", color }} } }");

            lineMaterial.hideFlags = HideFlags.HideAndDontSave;
            lineMaterial.shader.hideFlags = HideFlags.HideAndDontSave;
        }
    }
    void Update()
    {
    }
}
