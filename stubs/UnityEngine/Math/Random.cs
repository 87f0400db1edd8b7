// Stand-in for UnityEngine.Random (Unity 4.x engine): seedable xorshift generator, default seed 12345, so runs repeat.
namespace UnityEngine
{
	public sealed class Random
	{
		#region State
		private static int _seed;
		private static uint _x;
		private static uint _y;
		private static uint _z;
		private static uint _w;

		static Random()
		{
			seed = 12345;
		}

		/// <summary>Setting it restarts the sequence.</summary>
		public static int seed
		{
			get { return _seed; }
			set
			{
				_seed = value;
				_x = (uint)value;
				_y = _x * 1812433253u + 1u;
				_z = _y * 1812433253u + 1u;
				_w = _z * 1812433253u + 1u;
			}
		}

		private static uint NextUInt()
		{
			uint t = _x ^ (_x << 11);
			_x = _y;
			_y = _z;
			_z = _w;
			_w = _w ^ (_w >> 19) ^ t ^ (t >> 8);
			return _w;
		}
		#endregion

		#region Values
		/// <summary>In [0,1], both ends included.</summary>
		public static float value
		{
			get { return (NextUInt() & 0x7FFFFFu) / 8388607f; }
		}

		/// <summary>In [min,max], both ends included.</summary>
		public static float Range(float min, float max)
		{
			float t = value;
			return min * (1f - t) + max * t;
		}

		/// <summary>In [min,max): max excluded; min when they are equal.</summary>
		public static int Range(int min, int max)
		{
			if (min < max)
			{
				return (int)(min + (long)(NextUInt() % (ulong)((long)max - min)));
			}
			if (min > max)
			{
				return (int)(min - (long)(NextUInt() % (ulong)((long)min - max)));
			}
			return min;
		}
		#endregion
	}
}
