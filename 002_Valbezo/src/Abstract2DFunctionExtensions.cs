/*
 * Builds a flat arrow mesh along the object's curve in its untransformed local space and attaches
 * it through newly added MeshFilter and MeshRenderer components, so the object's transform places
 * and scales it. The body is a strip arrowWidth wide, sampled every 1/step of t up to
 * beginArrowTime. The head is one triangle from an endArrowWidth base there to the curve point at
 * t 1. Each triangle is stored in both windings, so the arrow shows from either side.
 */
using System.Collections.Generic;
using UnityEngine;

public static class Abstract2DFunctionExtensions
{
    public static void CreateArrow01(this Abstract2DFunction self, int step, float beginArrowTime, float arrowWidth, float endArrowWidth, Material arrowMaterial)
    {
        MeshFilter meshFilter = self.gameObject.AddComponent<MeshFilter>();
        MeshRenderer meshRenderer = self.gameObject.AddComponent<MeshRenderer>();
        meshRenderer.material = arrowMaterial;

        Mesh arrowMesh = new Mesh();
        Vector3 prevPos = Vector3.zero;
        List<Vector3> points = new List<Vector3>();
        List<int> triangles = new List<int>();
        int indexCounter = 0;
        // Sampling stops once t passes beginArrowTime: with step 20 and beginArrowTime 0.8, i runs
        // from 0 to 16, because 17/20 = 0.85 breaks.
        for (int i = 0; i < step; ++i)
        {
            float t = (float)i / step;
            if (t > beginArrowTime)
            {
                break;
            }
            Vector3 newPos = self.GetUnitTransformPosition(t);

            newPos.x -= arrowWidth * 0.5f;
            Vector3 newPos2 = newPos + new Vector3(arrowWidth, 0, 0);

            // Triangles share no vertices: each one appends its own three points, so every sample
            // adds six vertices.
            points.Add(prevPos);
            int index0 = indexCounter++;
            points.Add(newPos);
            int index1 = indexCounter++;
            points.Add(newPos2);
            int index2 = indexCounter++;

            triangles.Add(index0);
            triangles.Add(index1);
            triangles.Add(index2);
            triangles.Add(index2);
            triangles.Add(index1);
            triangles.Add(index0);

            points.Add(prevPos);
            index0 = indexCounter++;
            points.Add(prevPos + new Vector3(arrowWidth, 0, 0));
            index1 = indexCounter++;
            points.Add(newPos2);
            index2 = indexCounter++;

            triangles.Add(index0);
            triangles.Add(index1);
            triangles.Add(index2);
            triangles.Add(index2);
            triangles.Add(index1);
            triangles.Add(index0);

            prevPos = newPos;
        }
        // Closes the body from the last sample up to the full-width edge at beginArrowTime.
        points.Add(prevPos);
        int indexPrevPos00 = indexCounter++;
        points.Add(prevPos + new Vector3(arrowWidth, 0, 0));
        int indexPrevPos01 = indexCounter++;
        points.Add(self.GetUnitTransformPosition(beginArrowTime) - new Vector3(arrowWidth * 0.5f, 0, 0));
        int indexPrevPosMinus = indexCounter++;
        // index2Minus and, further down, indexPrevPosPlus keep the body's left and right corners
        // at the head's base for the normal blending at the end.
        int index2Minus = indexPrevPosMinus;
        triangles.Add(indexPrevPos00);
        triangles.Add(indexPrevPos01);
        triangles.Add(indexPrevPosMinus);
        triangles.Add(indexPrevPosMinus);
        triangles.Add(indexPrevPos01);
        triangles.Add(indexPrevPos00);

        points.Add(prevPos + new Vector3(arrowWidth, 0, 0));
        indexPrevPos00 = indexCounter++;
        points.Add(self.GetUnitTransformPosition(beginArrowTime) - new Vector3(arrowWidth * 0.5f, 0, 0));
        indexPrevPos01 = indexCounter++;
        points.Add(self.GetUnitTransformPosition(beginArrowTime) + new Vector3(arrowWidth * 0.5f, 0, 0));
        indexPrevPosMinus = indexCounter++;
        int indexPrevPosPlus = indexPrevPosMinus;
        triangles.Add(indexPrevPos00);
        triangles.Add(indexPrevPos01);
        triangles.Add(indexPrevPosMinus);
        triangles.Add(indexPrevPosMinus);
        triangles.Add(indexPrevPos01);
        triangles.Add(indexPrevPos00);

        // The head's three vertices are always the last three in the mesh, which the UV passes
        // count on.
        points.Add(self.GetUnitTransformPosition(beginArrowTime) - new Vector3(endArrowWidth * 0.5f, 0, 0));
        int indexStartArrowLeft = indexCounter++;
        int index0StartArrow = indexStartArrowLeft;
        points.Add(self.GetUnitTransformPosition(beginArrowTime) + new Vector3(endArrowWidth * 0.5f, 0, 0));
        int indexStartArrowRight = indexCounter++;
        int index1StartArrow = indexStartArrowRight;
        points.Add(self.GetUnitTransformPosition(1));
        indexPrevPosMinus = indexCounter++;
        triangles.Add(indexStartArrowLeft);
        triangles.Add(indexStartArrowRight);
        triangles.Add(indexPrevPosMinus);
        triangles.Add(indexPrevPosMinus);
        triangles.Add(indexStartArrowRight);
        triangles.Add(indexStartArrowLeft);

        arrowMesh.vertices = points.ToArray();
        arrowMesh.triangles = triangles.ToArray();
        Vector2[] uv = new Vector2[arrowMesh.vertices.Length];
        // For the body, u maps x from -endArrowWidth/2 to +endArrowWidth/2 onto 0 to 1, and v
        // falls from 1 at z 0 to 0.5 at z equal to beginArrowTime; for example, z 0.4 gives v 0.75
        // when beginArrowTime is 0.8. beginArrowTime must lie strictly between 0 and 1 for both
        // scales to stay finite.
        float uvScaleBody = 0.5f / beginArrowTime;
        for (int iUV = 0; iUV < uv.Length - 3; ++iUV)
        {
            Vector3 v = arrowMesh.vertices[iUV];
            uv[iUV] = new Vector2(v.x / endArrowWidth + 0.5f, 1f - v.z * uvScaleBody);
        }
        // For the head, v runs from 0.5 at z equal to beginArrowTime to 0 at z 1, with a scale of
        // -2.5 when beginArrowTime is 0.8. Starting one vertex early gives the body's right base
        // corner this mapping as well.
        float uvScaleHead = 0.5f / (beginArrowTime - 1f);
        for (int iUV = uv.Length - 4; iUV < uv.Length; ++iUV)
        {
            Vector3 v = arrowMesh.vertices[iUV];
            uv[iUV] = new Vector2(v.x / endArrowWidth + 0.5f, uvScaleHead * v.z - uvScaleHead);
        }
        arrowMesh.uv = uv;
        // Normals come from one winding of each triangle pair only, the one facing local up, as
        // opposite windings on shared vertices would cancel out.
        List<int> frontTriangles = new List<int>();
        for (int iTri = 0; iTri < triangles.Count; iTri += 6)
        {
            Vector3 faceNormal = Vector3.Cross(points[triangles[iTri + 1]] - points[triangles[iTri]], points[triangles[iTri + 2]] - points[triangles[iTri]]);
            frontTriangles.AddRange(triangles.GetRange(faceNormal.y >= 0 ? iTri : iTri + 3, 3));
        }
        arrowMesh.triangles = frontTriangles.ToArray();
        arrowMesh.RecalculateNormals();
        // The full double-sided list comes back, and the normals just computed are kept.
        arrowMesh.triangles = triangles.ToArray();
        Vector3[] normals = arrowMesh.normals;
        // The base corners of the head and of the body are separate vertices, so their normals are
        // averaged on each side to make shading match across the shoulder.
        Vector3 normalMinus = normals[index2Minus];
        Vector3 normalStartLeft = normals[index0StartArrow];
        Vector3 normalPlus = normals[indexPrevPosPlus];
        Vector3 normalStartRight = normals[index1StartArrow];
        Vector3 leftNormal = (normalMinus.normalized + normalStartLeft.normalized).normalized;
        normals[index2Minus] = leftNormal;
        normals[index0StartArrow] = leftNormal;
        Vector3 rightNormal = (normalPlus.normalized + normalStartRight.normalized).normalized;
        normals[indexPrevPosPlus] = rightNormal;
        normals[index1StartArrow] = rightNormal;
        arrowMesh.normals = normals;
        meshFilter.mesh = arrowMesh;
    }
}
