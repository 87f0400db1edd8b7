/*
 * Stores one underwater colour and lighting preset as an asset and applies it through SetMood to
 * render settings, the camera, the light ray colour and several lists of materials. Fake-lit
 * materials get the mood's light colour; the no-light-colour list gets white but shares ambient,
 * light size and caustics. Alga colours and the tint are converted with RGBToYUV before being
 * written. A null camera, light or material is skipped, but every list must be non-null because
 * foreach on a null list throws.
 */
using UnityEngine;
using System.Collections.Generic;
using Valbezo;

public class EnvironmentMood : ScriptableObject
{
    #region SerializedFields

    [SerializeField] private Color _fogColor = Color.blue;
    [SerializeField] private Color _ambiantColor  = Color.blue;
    [SerializeField] private Color _mainLightColor = Color.blue;

    [SerializeField] private float _mainLightSize = 80;
    [SerializeField] private float _causticsSize = 20;
    [SerializeField] private float _causticsIntensity = 1;

    [SerializeField] private Color _seaSurfaceColor = Color.blue;

    [SerializeField] private Color _alguaeMainColor = Color.green;
    [SerializeField] private Color _alguaeMainColorVariation1 = Color.green;
    [SerializeField] private Color _alguaeMainColorVariation2 = Color.green;
    [SerializeField] private Color _alguaeSecondaryColor = Color.green;

    [SerializeField] private Color _tintColor = Color.white;
    /// <summary>
    /// These scales are written unchanged as the z and w components of _YuvShifting, next to the
    /// converted tint.
    /// </summary>
    [SerializeField, Range(-1.5f, 1.5f)] private float _tintUScale = 1f;
    [SerializeField, Range(-1.5f, 1.5f)] private float _tintVScale = 1f;

    [SerializeField] private Color _lightRaysColor = new Color(1f, 1f, 1f, 0.5f);

    [SerializeField] private Color _BossFishMainColor = Color.white;
    [SerializeField] private Color _BossFishSecondaryColor = Color.white;

    #endregion

    public void SetMood(Camera mainCamera,
        MainLightOceanRun light,
        Material seaSurfaceMaterial,
        Material bossFishMaterial,
        List<Material> alguaeMainMaterial,
        List<Material> alguaeMainMaterialVariation1,
        List<Material> alguaeMainMaterialVariation2,
        List<Material> alguaeSecondaryMaterial,
        List<Material> TintShiftedMaterials,
        List<Material> fakeLitNoLightColorMaterials,
        List<Material> fakeLitMaterials)
    {
        RenderSettings.ambientLight = _ambiantColor;
        RenderSettings.fogColor = _fogColor;
        if (light != null) { light.SetColor(_lightRaysColor); }
        // The camera clears to the fog colour, so the empty background matches the fog.
        if (mainCamera != null) { mainCamera.backgroundColor = _fogColor; }

        foreach (Material mat in fakeLitMaterials)
        {
            if (mat != null)
            {
                mat.SetColor("_LightColor", _mainLightColor);
                mat.SetColor("_AmbiantLightColor", _ambiantColor);
                mat.SetFloat("_LightSize", _mainLightSize);
                mat.SetFloat("_LightCausticsSize", _causticsSize);
                mat.SetFloat("_LightCausticsIntensity", _causticsIntensity);
            }
        }

        foreach (Material mat in fakeLitNoLightColorMaterials)
        {
            if (mat != null)
            {
                // Opaque white is written instead of _mainLightColor; ambient colour, light size
                // and caustics still follow the mood.
                mat.SetColor("_LightColor", new Color(1.0f, 1.0f, 1.0f, 1.0f));
                mat.SetColor("_AmbiantLightColor", _ambiantColor);
                mat.SetFloat("_LightSize", _mainLightSize);
                mat.SetFloat("_LightCausticsSize", _causticsSize);
                mat.SetFloat("_LightCausticsIntensity", _causticsIntensity);
            }
        }

        if (seaSurfaceMaterial != null) { seaSurfaceMaterial.color = _seaSurfaceColor; }
        if (bossFishMaterial != null)
        {
            bossFishMaterial.SetColor("_Color", _BossFishMainColor);
            bossFishMaterial.SetColor("_Color2", _BossFishSecondaryColor);
        }

        SetMainColorInYUVSpace(alguaeMainMaterial, _alguaeMainColor);
        SetMainColorInYUVSpace(alguaeMainMaterialVariation1, _alguaeMainColorVariation1);
        SetMainColorInYUVSpace(alguaeMainMaterialVariation2, _alguaeMainColorVariation2);
        SetMainColorInYUVSpace(alguaeSecondaryMaterial, _alguaeSecondaryColor);
        SetTintColorsInYUVSpace(TintShiftedMaterials);
    }

    /// <summary>
    /// Each non-null material in the list receives the same YUV-converted colour through its main
    /// colour property.
    /// </summary>
    void SetMainColorInYUVSpace(List<Material> materialList, Color color)
    {
        foreach (Material mat in materialList)
        {
            if (mat != null)
            {
                mat.color = color.RGBToYUV();
            }
        }
    }

    void SetTintColorsInYUVSpace(List<Material> materialList)
    {
        foreach (Material mat in materialList)
        {
            if (mat != null)
            {
                // Only the g and b channels of the converted tint are used; they go into x and y
                // of _YuvShifting, before the two scales.
                Color YUVTintColor = _tintColor.RGBToYUV();
                mat.SetVector("_YuvShifting", new Vector4(YUVTintColor.g, YUVTintColor.b, _tintUScale, _tintVScale));
            }
        }
    }
}
