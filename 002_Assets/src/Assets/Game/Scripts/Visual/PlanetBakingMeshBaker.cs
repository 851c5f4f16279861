/*
 * Generates a mesh from a latitude/longitude grid while running in edit mode. Start removes any
 * MeshFilter on the object. Update, finding none, adds a new filter and fills it with a mesh built
 * from width and height. Since that filter exists from then on, later Updates return at once, so
 * the mesh is rebuilt one time after each removal. Index 0 is the north pole, then come height
 * rings of width+1 vertices each, then the south pole. The sphere positions in verts give the
 * normals and colours, while uvVerts lays the same vertices out on a flat grid.
 */
using UnityEngine;

[ExecuteInEditMode()]
public class PlanetBakingMeshBaker : MonoBehaviour
{
    public int width = 64;
    public int height = 32;
    // Use this for initialization
    void Start()
    {
        MeshFilter mf = GetComponent<MeshFilter>();
        if (mf)
        {
            // Destroy cannot be used outside play mode, so DestroyImmediate is needed here.
            // Removing the filter forces Update to regenerate the mesh with the current width and
            // height.
            DestroyImmediate(mf);
        }
    }

    // Update is called once per frame
    void Update()
    {
        if (GetComponent<MeshFilter>() != null)
        {
            return;
        }
        MeshFilter mf = gameObject.AddComponent<MeshFilter>();

        Mesh mesh = new Mesh();
        float radius = 1f;
        int W = width;
        int H = height;
        //verts
        Vector3[] verts = new Vector3[(W + 1) * (H) + 2];
        // With the defaults W=64 and H=32, each array holds 65*32+2 = 2082 vertices.
        Vector3[] uvVerts = new Vector3[(W + 1) * (H) + 2];

        float _pi = Mathf.PI;
        float _2pi = _pi * 2f;

        verts[0] = Vector3.up * radius;
        for (int lat = 0; lat < H; lat++)
        {
            // The polar angle is pi*(lat+1)/(H+1). With H=32, lat 0 gives pi/33 and lat 31 gives
            // 32pi/33, so the rings never reach the pole vertices.
            float a1 = _pi * (float)(lat + 1) / (H + 1);
            float sin1 = Mathf.Sin(a1);
            float cos1 = Mathf.Cos(a1);

            for (int lon = 0; lon <= W; lon++)
            {
                // The extra column lon==W reuses angle 0. Its position duplicates the first
                // column, but its UV u is 1 instead of 0.
                float a2 = _2pi * (float)(lon == W ? 0 : lon) / W;
                float sin2 = Mathf.Sin(a2);
                float cos2 = Mathf.Cos(a2);

                // The +1 skips the north pole at index 0. The stride W+1 includes the seam column.
                verts[lon + lat * (W + 1) + 1] = new Vector3(sin1 * cos2, cos1, sin1 * sin2) * radius;
                // This is a flat grid with x = lat/H, running from 0 to (H-1)/H, and z = lon/W,
                // running from 0 to 1.
                uvVerts[lon + lat * (W + 1) + 1] = new Vector3((float)lat / H, 0, (float)lon / W);
            }
        }
        verts[verts.Length - 1] = Vector3.up * -radius;

        //normals
        Vector3[] normals = new Vector3[verts.Length];
        for (int n = 0; n < verts.Length; n++)
            normals[n] = verts[n].normalized;
        //uvs
        Vector2[] uvs = new Vector2[verts.Length];
        uvs[0] = Vector2.up;
        uvs[uvs.Length - 1] = Vector2.zero;

        for (int lat = 0; lat < H; lat++)
            for (int lon = 0; lon <= W; lon++)
                uvs[lon + lat * (W + 1) + 1] = 
                    new Vector2((float)lon / W,
                                1f - (float)(lat + 1) / (H + 1));
        //triangles
        int nbFaces = verts.Length;
        // The three loops below write 3W + 6W(H-1) + 3W = 6WH indices into this array.
        int nbTriangles = nbFaces * 2;
        int nbIndexes = nbTriangles * 3;
        int[] triangles = new int[nbIndexes];

        int i = 0;
        for (int lon = 0; lon < W; lon++)
        {
            // The top fan joins the north pole (0) to each pair of neighbouring vertices in the
            // first ring.
            triangles[i++] = lon + 2;
            triangles[i++] = lon + 1;
            triangles[i++] = 0;
        }
        //Middle
        for (int lat = 0; lat < H - 1; lat++)
        {
            for (int lon = 0; lon < W; lon++)
            {
                int current = lon + lat * (W + 1) + 1;
                // next is the vertex at the same longitude one ring lower, W+1 indices further on.
                // Each quad is split into two triangles.
                int next = current + W + 1;

                triangles[i++] = current;
                triangles[i++] = current + 1;
                triangles[i++] = next + 1;

                triangles[i++] = current;
                triangles[i++] = next + 1;
                triangles[i++] = next;
            }
        }

        //Bottom Cap
        for (int lon = 0; lon < W; lon++)
        {
            triangles[i++] = verts.Length - 1;
            // The bottom fan walks backwards from the south pole through the last ring. For lon=0
            // it uses L-3 and L-2, where L is verts.Length.
            triangles[i++] = verts.Length - (lon + 2) - 1;
            triangles[i++] = verts.Length - (lon + 1) - 1;
        }
        //colors
        Color[] colors = new Color[verts.Length];
        for (int rgb = 0; rgb < verts.Length; rgb++)
        {
            Vector3 col = verts[rgb];
            // This maps each component from -1..1 to 0..1, so the north pole (0,1,0) becomes the
            // colour (0.5,1,0.5).
            col.x = col.x * 0.5f + 0.5f;
            col.y = col.y * 0.5f + 0.5f;
            col.z = col.z * 0.5f + 0.5f;
            colors[rgb] = new Color(col.x, col.y, col.z);
        }

        //create mesh
        mesh.vertices = uvVerts;
        mesh.normals = normals;
        mesh.uv = uvs;
        mesh.triangles = triangles;
        mesh.colors = colors;
        // Bounds are recomputed from the vertices that were just assigned.
        mesh.RecalculateBounds();
        mesh.Optimize();
        mf.sharedMesh = mesh;
    }
}
