/*
 * Combines several meshes into one. Each source is transformed by its own matrix, its vertex
 * attributes are appended in order, and each of its submeshes is routed to a target submesh
 * through a per-source map. Optionally, each source's uv2 is packed into its own cell of a square
 * grid, and vertices within weldDistance of each other are welded by averaging their attributes. A
 * target submesh keeps the topology of the first source submesh placed in it; later ones with
 * another topology are dropped with an error.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Valbezo {
    public static class UnityMeshExtensions {
        /// <summary>
        /// A sentinel outside MeshTopology's defined values, marking a target submesh that no
        /// source has claimed yet.
        /// </summary>
        private const MeshTopology UndefinedTopology = (MeshTopology)(-1);

        /// <summary>
        /// One source for combining: its mesh, the matrix into the combined space, and a map from
        /// source submesh index to target submesh index.
        /// </summary>
        public struct SmartCombineInstance {
            public Mesh mesh;
            public Matrix4x4 transform;
            private Dictionary<int, int> _subMeshMap;

            public SmartCombineInstance(Mesh mesh, Matrix4x4 matrix) {
                this.mesh = mesh;
                this.transform = matrix;
                _subMeshMap = null;
            }

            /// <summary>
            /// Created on first read. Since this is a struct, the new dictionary persists only when
            /// read through a variable or array element, not through a returned copy.
            /// </summary>
            public Dictionary<int, int> subMeshMap {
                get {
                    if (_subMeshMap == null) {
                        _subMeshMap = new Dictionary<int, int>();
                    }
                    return _subMeshMap;
                }
            }

            /// <summary>
            /// Builds an identity map, so each source submesh keeps its own index.
            /// </summary>
            public void DefaultSubMeshMap() {
                subMeshMap.Clear();
                for (int i = 0; i < mesh.subMeshCount; ++i) {
                    subMeshMap.Add(i, i);
                }
            }
        }

        private class SubMeshInfo {
            public MeshTopology topology = UndefinedTopology;
            public List<int> indices = new List<int>();
        }

        public static void SmartCombineMeshes(this Mesh mesh, SmartCombineInstance[] combine, bool separateUv2, bool weldVertices, float weldDistance) {

            // Sets up the grid for uv2 packing. Five meshes give a 3 by 3 grid of cells 1/3 wide,
            // and mesh 4 lands in column 1, row 1, with its uv2 scaled by 1/3 and offset by (1/3,
            // 1/3).
            int separateUv2GridOrder = Mathf.CeilToInt(Mathf.Sqrt(combine.Length));
            float separateUv2GridStep = 1f / separateUv2GridOrder;

            List<Vector3> vertices = new List<Vector3>(), normals = new List<Vector3>();
            List<Vector4> tangents = new List<Vector4>();
            List<Color> colors = new List<Color>();
            List<Vector2> uvs = new List<Vector2>(), uv2s = new List<Vector2>();
            List<SubMeshInfo> subMeshIndices = new List<SubMeshInfo>();

            for (int i = 0; i < combine.Length; i++) {
                // The vertex count before this mesh is added to its indices so that they point at
                // its appended vertices.
                int verticesOffset = vertices.Count;
                SmartCombineInstance ci = combine[i];
                Mesh sourceMesh = ci.mesh;
                Vector3[] sourceVertices = sourceMesh.vertices;
                Vector3[] sourceNormals = sourceMesh.normals;
                Vector4[] sourceTangents = sourceMesh.tangents;
                Vector2[] sourceUv2s = sourceMesh.uv2;
                // Zeros replace a missing or short uv2, so every vertex of that mesh maps to one
                // point, the corner of its cell when packing.
                if (sourceUv2s == null || sourceUv2s.Length != sourceVertices.Length) {
                    ValbezoDebug.LogWarning("[SmartCombineMeshes] There is no uv2 on one mesh, defaulting to a nasty uvmapping. Please provide one for better result.");
                    sourceUv2s = new Vector2[sourceVertices.Length];
                }
                Matrix4x4 sourceTransform = ci.transform;
                // Normals go through the inverse transpose so they stay perpendicular under
                // non-uniform scale. Tangents use the plain matrix and keep their w handedness.
                // Each source mesh needs normals and tangents for every vertex.
                Matrix4x4 sourceNormalsTransform = ci.transform.inverse.transpose;
                for (int iVertex = 0; iVertex < sourceVertices.Length; iVertex++) {
                    sourceVertices[iVertex] = sourceTransform.MultiplyPoint3x4(sourceVertices[iVertex]);
                    sourceNormals[iVertex] = sourceNormalsTransform.MultiplyPoint3x4(sourceNormals[iVertex]).normalized;
                    Vector3 tangentDirection = sourceTransform.MultiplyVector(sourceTangents[iVertex]).normalized;
                    sourceTangents[iVertex] = new Vector4(tangentDirection.x, tangentDirection.y, tangentDirection.z, sourceTangents[iVertex].w);
                    if (separateUv2) {
                        sourceUv2s[iVertex] = new Vector2((i % separateUv2GridOrder) * separateUv2GridStep, (i / separateUv2GridOrder) * separateUv2GridStep) + sourceUv2s[iVertex] * separateUv2GridStep;
                    }
                }
                vertices.AddRange(sourceVertices);
                normals.AddRange(sourceNormals);
                tangents.AddRange(sourceTangents);
                colors.AddRange(sourceMesh.colors);
                uvs.AddRange(sourceMesh.uv);
                uv2s.AddRange(sourceUv2s);

                for (int iSubMesh = 0; iSubMesh < ci.mesh.subMeshCount; iSubMesh++) {
                    int[] sourceIndices = sourceMesh.GetIndices(iSubMesh);
                    for (int iIndex = 0; iIndex < sourceIndices.Length; iIndex++) {
                        sourceIndices[iIndex] += verticesOffset;
                    }
                    // A source submesh missing from the map keeps its own index, and a negative
                    // target also falls back to it.
                    int targetSubMeshIndex = ci.subMeshMap.ContainsKey(iSubMesh) ? ci.subMeshMap[iSubMesh] : iSubMesh;
                    if (targetSubMeshIndex < 0) {
                        ValbezoDebug.LogError("[SmartCombineMeshes] Negative submesh map value! defaulting to mesh submesh index.");
                        targetSubMeshIndex = iSubMesh;
                    }
                    MeshTopology topology = sourceMesh.GetTopology(iSubMesh);
                    // Grows the list with unclaimed slots up to the target; the first source
                    // placed in an unclaimed slot sets that slot's topology.
                    if (targetSubMeshIndex >= subMeshIndices.Count || subMeshIndices[targetSubMeshIndex].topology == UndefinedTopology) {
                        for (int added = subMeshIndices.Count; added <= targetSubMeshIndex; ++added) {
                            subMeshIndices.Add(new SubMeshInfo());
                        }
                        subMeshIndices[targetSubMeshIndex].topology = topology;
                    }
                    if (subMeshIndices[targetSubMeshIndex].topology != topology) {
                        ValbezoDebug.LogError("[SmartCombineMeshes] Submesh at index " + iSubMesh + " of mesh at index " + i + " has a different topology ( " + topology + " ) than a previous mesh's submesh at the same index ( " + subMeshIndices[targetSubMeshIndex].topology + " ). Ignoring this submesh!");
                        continue;
                    }
                    subMeshIndices[targetSubMeshIndex].indices.AddRange(sourceIndices);
                }
            }

            // Each vertex is compared with every vertex, itself included, so the group is never
            // empty. Later vertices compare against positions that have already been averaged. For
            // example, with weldDistance 0.01, vertices at x 0 and x 0.004 both move to x 0.002,
            // with averaged normal, tangent and color.
            if (weldVertices) {
                float sqrWeldDistance = weldDistance * weldDistance;
                for (int vertexIndex = 0; vertexIndex < vertices.Count; vertexIndex++) {
                    Vector3 vertex = vertices[vertexIndex];
                    Vector3 meanNormal = Vector3.zero;
                    Vector3 meanPosition = Vector3.zero;
                    Vector4 meanTangent = Vector4.zero;
                    Vector4 meanColor = Vector4.zero;

                    List<int> indexes = new List<int>();
                    for (int testedIndex = 0; testedIndex < vertices.Count; testedIndex++) {
                        if ((vertex - vertices[testedIndex]).sqrMagnitude <= sqrWeldDistance) {
                            indexes.Add(testedIndex);
                            meanPosition += vertices[testedIndex];
                            meanNormal += normals[testedIndex];
                            meanTangent += tangents[testedIndex];
                            meanColor += colors[testedIndex].RGBA();
                        }
                    }
                    float count = indexes.Count;
                    Vector3 newVertex = meanPosition / count;
                    Vector3 newNormal = (meanNormal / count).normalized;
                    Vector3 newTangentDirection = ((Vector3)(meanTangent / count)).normalized;
                    // Handedness takes the sign of the summed w, so two +1 and one -1 give +1.
                    Vector4 newTangent = new Vector4(newTangentDirection.x, newTangentDirection.y, newTangentDirection.z, Mathf.Sign(meanTangent.w));
                    Color newColor = (meanColor / count).ToColor();
                    foreach (int replacedIndex in indexes) {
                        vertices[replacedIndex] = newVertex;
                        colors[replacedIndex] = newColor;
                        normals[replacedIndex] = newNormal;
                        tangents[replacedIndex] = newTangent;
                    }
                }
            }

            // Vertices and attributes are set before indices so that every index refers to an
            // existing vertex. subMeshCount is set before SetIndices so that each slot exists.
            mesh.vertices = vertices.ToArray();
            mesh.normals = normals.ToArray();
            mesh.tangents = tangents.ToArray();
            mesh.colors = colors.ToArray();
            mesh.uv = uvs.ToArray();
            mesh.uv2 = uv2s.ToArray();
            mesh.subMeshCount = subMeshIndices.Count;
            for (int i = 0; i < subMeshIndices.Count; ++i) {
                mesh.SetIndices(subMeshIndices[i].indices.ToArray(), subMeshIndices[i].topology, i);
            }
        }
    }
}
