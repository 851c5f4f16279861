/*
 * Hands out shared static buffers and pooled meshes so text work can reuse memory instead of
 * allocating it each time. A buffer may be the same instance on later calls, so a caller must
 * finish with it before the next request clears or replaces it.
 */
using UnityEngine;
using System.Collections.Generic;

namespace TMPro
{
    public static class StupidPool
    {
        private const int kMeshPoolSize = 50;

        private static List<Vector2>  sUvBuffer;
        private static TMP_CharacterInfo[] sCharacterBuffer;
        private static TMP_LineInfo[] sLineBuffer;
        private static readonly Vector3[] sRectCorners = new Vector3[4];
        private static readonly List<Mesh> sMeshPool = new List<Mesh>(kMeshPoolSize);

        public static List<Vector2> GetTempUvBuffer()
        {
            if (sUvBuffer == null)
            {
                sUvBuffer = new List<Vector2>(100);
            }
            // Clearing on every call also empties any list a caller kept from an earlier call.
            sUvBuffer.Clear();
            return sUvBuffer;
        }

        public static TMP_CharacterInfo[] GetCharacterBuffer(int minSize)
        {
            // Grows only when too small, and then to exactly minSize. A larger array is returned
            // as is, with stale entries left in it.
            if (sCharacterBuffer == null || sCharacterBuffer.Length < minSize)
            {
                sCharacterBuffer = new TMP_CharacterInfo[minSize];
            }
            return sCharacterBuffer;
        }
        public static TMP_LineInfo[]GetLineBuffer(int minSize)
        {
            if (sLineBuffer == null || sLineBuffer.Length < minSize)
            {
                // Small sizes round up to a power of two, so 300 gives 512. Above 1024 it adds
                // fixed headroom, so 1500 gives 1756.
                int newSize = minSize > 1024 ? minSize + 256 : Mathf.NextPowerOfTwo(minSize);
                sLineBuffer = new TMP_LineInfo[newSize];
            }
            return sLineBuffer;
        }

        public static TMP_LineInfo[] ResizeLineBuffer(TMP_LineInfo[] old, int minSize)
        {
            // When old is the shared array and minSize fits, buffer is that same array and the
            // copy rewrites entries onto themselves.
            TMP_LineInfo[] buffer = GetLineBuffer(minSize);

            for (int i = 0; i < old.Length; ++i) 
                buffer[i] = old[i];
            
            return buffer;
        }

        public static Vector3[] GetCornerBuffer()
        {
            // Every caller gets the same four-element array.
            return sRectCorners;
        }

        public static Mesh GetMesh()
        {
            if (sMeshPool.Count == 0)
            {
                return new Mesh
                {
                    name = "TextMeshPro",
                    hideFlags = HideFlags.HideAndDontSave,
                };
            }
            // Taking from the end keeps removal cheap and reuses the most recently returned mesh
            // first.
            int index = sMeshPool.Count - 1;
            Mesh result = sMeshPool[index];
            sMeshPool.RemoveAt(index);
            return result;
        }

        public static void ReturnMesh(Mesh mesh)
        {
            // At most 50 meshes are kept, cleared before storage. Extras are destroyed at once.
            if (sMeshPool.Count < kMeshPoolSize)
            {
                mesh.Clear();
                sMeshPool.Add(mesh);
            }
            else
            {
                Object.DestroyImmediate(mesh);
            }
        }
    }
}
