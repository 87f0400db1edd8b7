// Stand-in for UnityEngine.AnimationCurve (Unity 4.x engine): keys sorted by time, cubic Hermite evaluation, clamped outside the keys.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	[Serializable]
	public sealed class AnimationCurve
	{
		[SerializeField]
		private Keyframe[] m_Curve;

		#region Construction
		public AnimationCurve()
		{
			m_Curve = new Keyframe[0];
		}

		public AnimationCurve(params Keyframe[] keys)
		{
			this.keys = keys;
		}

		public static AnimationCurve Linear(float timeStart, float valueStart, float timeEnd, float valueEnd)
		{
			float tangent = timeEnd != timeStart ? (valueEnd - valueStart) / (timeEnd - timeStart) : 0f;
			return new AnimationCurve(new Keyframe(timeStart, valueStart, 0f, tangent), new Keyframe(timeEnd, valueEnd, tangent, 0f));
		}

		public static AnimationCurve EaseInOut(float timeStart, float valueStart, float timeEnd, float valueEnd)
		{
			return new AnimationCurve(new Keyframe(timeStart, valueStart, 0f, 0f), new Keyframe(timeEnd, valueEnd, 0f, 0f));
		}
		#endregion

		#region Keys
		/// <summary>A copy of the keys; setting sorts them by time.</summary>
		public Keyframe[] keys
		{
			get { return (Keyframe[])Curve.Clone(); }
			set
			{
				List<Keyframe> sorted = new List<Keyframe>(value ?? new Keyframe[0]);
				StableSortByTime(sorted);
				m_Curve = sorted.ToArray();
			}
		}

		public int length { get { return Curve.Length; } }

		public Keyframe this[int index] { get { return Curve[index]; } }

		private Keyframe[] Curve
		{
			get
			{
				if (m_Curve == null)
				{
					m_Curve = new Keyframe[0];
				}
				return m_Curve;
			}
		}

		/// <summary>Adds a key with tangents toward its neighbours; -1 when a key already has that time.</summary>
		public int AddKey(float time, float value)
		{
			int index = AddKey(new Keyframe(time, value));
			if (index >= 0)
			{
				SmoothTangents(index, 0f);
			}
			return index;
		}

		public int AddKey(Keyframe key)
		{
			Keyframe[] curve = Curve;
			int index = 0;
			while (index < curve.Length && curve[index].time < key.time)
			{
				index++;
			}
			if (index < curve.Length && curve[index].time == key.time)
			{
				return -1;
			}
			List<Keyframe> list = new List<Keyframe>(curve);
			list.Insert(index, key);
			m_Curve = list.ToArray();
			return index;
		}

		/// <summary>Both tangents of the key = slope between its neighbours (or toward the one neighbour), scaled by 1 - weight.</summary>
		public void SmoothTangents(int index, float weight)
		{
			Keyframe[] curve = Curve;
			if (index < 0 || index >= curve.Length)
			{
				return;
			}
			Keyframe prev = curve[index > 0 ? index - 1 : index];
			Keyframe next = curve[index < curve.Length - 1 ? index + 1 : index];
			float dt = next.time - prev.time;
			float tangent = dt != 0f ? (next.value - prev.value) / dt * (1f - weight) : 0f;
			curve[index].inTangent = tangent;
			curve[index].outTangent = tangent;
		}

		private static void StableSortByTime(List<Keyframe> list)
		{
			for (int i = 1; i < list.Count; i++)
			{
				Keyframe key = list[i];
				int j = i - 1;
				while (j >= 0 && list[j].time > key.time)
				{
					list[j + 1] = list[j];
					j--;
				}
				list[j + 1] = key;
			}
		}
		#endregion

		#region Evaluation
		/// <summary>Cubic Hermite between the surrounding keys, tangents scaled by the key interval; the end values outside the keys; 0 without keys.</summary>
		public float Evaluate(float time)
		{
			Keyframe[] curve = Curve;
			if (curve.Length == 0)
			{
				return 0f;
			}
			if (time <= curve[0].time)
			{
				return curve[0].value;
			}
			Keyframe last = curve[curve.Length - 1];
			if (time >= last.time)
			{
				return last.value;
			}
			int i = 1;
			while (curve[i].time < time)
			{
				i++;
			}
			Keyframe k0 = curve[i - 1];
			Keyframe k1 = curve[i];
			float dt = k1.time - k0.time;
			if (dt <= 0f)
			{
				return k1.value;
			}
			if (float.IsInfinity(k0.outTangent) || float.IsInfinity(k1.inTangent))
			{
				return k0.value;
			}
			float s = (time - k0.time) / dt;
			float s2 = s * s;
			float s3 = s2 * s;
			float m0 = k0.outTangent * dt;
			float m1 = k1.inTangent * dt;
			return (2f * s3 - 3f * s2 + 1f) * k0.value + (s3 - 2f * s2 + s) * m0 + (-2f * s3 + 3f * s2) * k1.value + (s3 - s2) * m1;
		}
		#endregion
	}
}
