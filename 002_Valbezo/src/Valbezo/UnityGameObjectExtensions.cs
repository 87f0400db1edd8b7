/*
 * GameObject helpers: a slash-separated hierarchy path, and AddCombinedMesh. AddCombinedMesh
 * merges the given filters' meshes into one new mesh on the object, so that submeshes sharing a
 * material land in one submesh.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Valbezo {
    public static class UnityGameObjectExtensions {
        public static string GetFullName(this GameObject go) {
            Transform currentT = go.transform;
            string name = go.name;
            while (currentT.parent != null) {
                currentT = currentT.parent;
                name = currentT.name + "/" + name;
            }
            return "/" + name;
        }

        public static void AddCombinedMesh(this GameObject go, bool disableFoundMeshRenderer, bool weldVertices, float weldDistance, params MeshFilter[] meshFilters) {
            // Leaves the object untouched when it already has either component.
            if (go.GetComponent<MeshFilter>() != null || go.GetComponent<MeshRenderer>() != null) {
                return;
            }

            MeshFilter mf = go.AddComponent<MeshFilter>();
            MeshRenderer mr = go.AddComponent<MeshRenderer>();

            UnityMeshExtensions.SmartCombineInstance[] cis = new UnityMeshExtensions.SmartCombineInstance[meshFilters.Length];
            List<Material> materials = new List<Material>();
            for (int i = 0; i < meshFilters.Length; i++) {
                // These are world matrices, so the combined vertices come out in world space, and
                // the object's own transform still applies on top when it is rendered.
                cis[i].transform = meshFilters[i].transform.localToWorldMatrix;
                cis[i].mesh = meshFilters[i].sharedMesh;
                MeshRenderer foundRenderer = meshFilters[i].GetComponent<MeshRenderer>();
                if (foundRenderer != null) {
                    Material[] rendererMaterials = foundRenderer.sharedMaterials;
                    // Only as many materials as the mesh has submeshes are mapped. A material seen
                    // before reuses its slot: if A has m1 and m2 and B has m2, B's submesh 0 maps
                    // to slot 1.
                    for (int iMaterial = 0; iMaterial < rendererMaterials.Length && iMaterial < cis[i].mesh.subMeshCount; ++iMaterial) {
                        if (materials.Contains(rendererMaterials[iMaterial])) {
                            // cis[i] is the array element itself, not a copy, so the map that the
                            // getter creates stays in the struct.
                            cis[i].subMeshMap[iMaterial] = materials.FindIndex(material => material == rendererMaterials[iMaterial]);
                        } else {
                            materials.Add(rendererMaterials[iMaterial]);
                            cis[i].subMeshMap[iMaterial] = materials.Count - 1;
                        }
                        if (disableFoundMeshRenderer) {
                            foundRenderer.enabled = false;
                        }
                    }
                } else {
                    // With no renderer the map stays empty, and SmartCombineMeshes keeps the
                    // source submesh indices.
                    ValbezoDebug.LogWarning("[AddCombinedMesh] No renderer on MeshFilter " + meshFilters[i].name + ", it will be assigned materials according to its basics submeshes indices.");
                }
            }

            Mesh m = new Mesh();
            m.SmartCombineMeshes(cis, true, weldVertices, weldDistance);
            mf.sharedMesh = m;
            mr.sharedMaterials = materials.ToArray();
        }
    }
}
