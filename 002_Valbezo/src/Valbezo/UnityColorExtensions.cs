/*
 * Color helpers: views a color as a Vector4 or Vector3, and converts between RGB and YUV, with Y,
 * U and V stored in r, g and b and alpha kept.
 */
using UnityEngine;

namespace Valbezo {
	public static class UnityColorExtensions {
		public static Vector4 RGBA(this Color color) {
			return new Vector4(color.r, color.g, color.b, color.a);
		}

		public static Vector3 RGB(this Color color) {
			return new Vector3(color.r, color.g, color.b);
		}

		public static Color RGBToYUV(this Color rgbValues)
		{
			// The Y weights sum to 1, so white gives Y 1, while U and V of any gray come out near
			// 0.5, the shifted zero.
			float y = rgbValues.r * (0.299f) + rgbValues.g * (0.587f) + rgbValues.b * (0.114f);
			float u =  rgbValues.r * (-0.168f) + rgbValues.g * (-0.331f) + rgbValues.b * (0.5f) + 0.5f; // U shifted from [-0.5,0.5] to [0,1]
			float v =  rgbValues.r * (0.5f) + rgbValues.g * (-0.418f) + rgbValues.b * (-0.081f) + 0.5f; // V shifted from [-0.5,0.5] to [0,1]
			return new Color(y, u, v, rgbValues.a);
		}

		public static Color YUVToRGB(this Color yuvValues)
		{
			// Reshift U and V from [0,1] to [-0.5,0.5]
			float u = yuvValues.g - 0.5f;
			float v = yuvValues.b - 0.5f;
			
			float r = yuvValues.r + 1.402f * v;
			float g = yuvValues.r - 0.344f * u - 0.714f * v;
			float b = yuvValues.r + 1.772f * u;
			return new Color(r, g, b, yuvValues.a);
		}
	}
}
