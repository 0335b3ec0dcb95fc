/*
 * Builds and animates a flat, filled ellipse as a triangle fan. Start creates the mesh components,
 * the fixed index list and the UVs once. Every Update then eases the squash factor yabianxishu
 * back toward 1, recomputes the 120 rim vertices from it and pushes the arrays into the mesh.
 * Vertex 0 is the fan centre and stays at the origin; vertices 1 to 120 lie on the rim in 3-degree
 * steps. The same arrays are reused every frame.
 */
using UnityEngine;

/// <summary>
/// 画一个弹性的光球
/// </summary>
public class BallDrawer : MonoBehaviour
{
    void Start()
    {
        ballWorldZ = Camera.main.nearClipPlane + 1;
        InitMeshComponent();
        InitMeshData();
    }

    //画圆组件
    private Mesh mesh;
    private MeshFilter meshFilter;
    private Renderer meshRenderer;
    private Vector3[] meshVerts;
    private Vector2[] meshUVs;
    private int[] meshIndices;

    private float ballWorldZ;

    public float xuanzhuan;

    public float radius = 0.6f;
    public float yabianxishu = 1;

    /// <summary>
    /// 初始化Mesh的组件
    /// </summary>
    private void InitMeshComponent()
    {
        if (meshFilter == null)
        {
            // Reuses a MeshFilter already on the object and adds one only when none is present.
            // The renderer below follows the same rule.
            meshFilter = GetComponent<MeshFilter>();
        }
        if (meshFilter == null)
        {
            meshFilter = gameObject.AddComponent<MeshFilter>();
        }

        if (meshRenderer == null)
        {
            meshRenderer = gameObject.GetComponent<MeshRenderer>();
        }
        if (meshRenderer == null)
        {
            meshRenderer = gameObject.AddComponent<MeshRenderer>();
        }

        mesh = new Mesh();
        mesh.name = "Ball Mesh";
        mesh.MarkDynamic();
        mesh.hideFlags = HideFlags.None;
        meshFilter.mesh = mesh;
        Material mat = Resources.Load("Material/Ball") as Material;
        meshRenderer.material = mat;
    }

    /// <summary>
    /// 初始化Mesh的数据
    /// </summary>
    private void InitMeshData()
    {
        if (meshVerts != null) return;

        // The fan uses vertex 0 and rim vertices 1 to 120. The 360 indices hold 120 triangles of 3
        // indices each.
        meshVerts = new Vector3[241];
        meshIndices = new int[360];
        meshUVs = new Vector2[meshVerts.Length];

        int startIndex = 0;
        for (int i = 0; i < 120; i++)
        {
            // Triangle i is (0, i+2, i+1). The last one, i = 119, wraps to (0, 1, 120), which
            // closes the fan.
            startIndex = i * 3;
            meshIndices[startIndex] = 0;
            meshIndices[startIndex + 1] = i == 119 ? 1 : i + 2;
            meshIndices[startIndex + 2] = i + 1;
        }


        // UVs put the rim on a circle of radius 0.5 around (0.5, 0.5). Each of the 60 steps fills
        // rim point i+1 at angle i*3 and its opposite point i+61 at angle i*3+180, which covers
        // all 120 rim UVs.
        Vector3 center = Vector3.one * 0.5f;
        meshUVs[0] = center;
        for (int i = 0; i < 60; i++)
        {
            Vector3 v = MathUtil.RotateRound((Vector2)Vector3.up, i * 3);
            v = v.normalized * 0.5f;
            meshUVs[i + 1] = (Vector2)(v + center);
            meshUVs[i + 61] = (Vector2)(-v + center);
        }
    }

    private void CalculateVerts()
    {
        for (int i = 0; i < 120; i++)
        {
            // Rim point i starts at angle i*3 + xuanzhuan. It is scaled by yabianxishu*radius in x
            // and by (2 - yabianxishu)*radius in y, so one axis grows as the other shrinks, and is
            // then rotated by xuanzhuan again. For example, yabianxishu 1.2 with radius 0.6 gives
            // semi-axes of 0.72 and 0.48.
            float angle = i * 3 + xuanzhuan;
            Vector3 v = MathUtil.RotateRound((Vector2)Vector3.up, angle);
            v.x *= yabianxishu * radius;
            v.y *= (2 - yabianxishu) * radius;

            v = MathUtil.RotateRound((Vector2)v, xuanzhuan);

            int vertIndex = i + 1;
            if (vertIndex > 120) vertIndex -= 120;

            meshVerts[vertIndex] = v;
        }
    }

    void Update()
    {
        // Eases the squash factor back toward 1 by 0.1 per frame and snaps it to exactly 1 once it
        // is inside 0.9 to 1.1. For example, 1.35 goes to 1.25, then 1.15, then 1.05, then 1.
        if (yabianxishu < 0.9f)
        {
            yabianxishu += 0.1f;
        }
        else if (yabianxishu > 1.1f)
        {
            yabianxishu -= 0.1f;
        }
        else
        {
            yabianxishu = 1;
        }
        CalculateVerts();
        ResetMesh();
    }

    /// <summary>
    /// 重置Mesh的数据
    /// </summary>
    private void ResetMesh()
    {
        // The mesh is cleared before the new arrays are assigned. Bounds are recomputed because
        // the vertices move every frame.
        mesh.Clear(true);
        mesh.vertices = meshVerts;
        mesh.uv = meshUVs;
        mesh.triangles = meshIndices;
        mesh.RecalculateBounds();
    }
}
