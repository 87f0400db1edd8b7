/*
 * The FabZat system, over its driver (IFabZAt). No driver exists for this platform, so the system
 * stays disabled; Initialize always calls back so that the boot goes on.
 */
using System;

namespace Valbezo
{
	public class FabZat : ISystem
	{
		private static FabZat _instance = null;
		public static FabZat Instance
		{
			get
			{
				if (_instance == null)
				{
					_instance = new FabZat();
				}
				return _instance;
			}
		}

		private IFabZAt _driver = null;

		public void Initialize(Action callback)
		{
			IsEnable = _driver != null;
			if (IsEnable)
			{
				_driver.Init();
			}
			if (callback != null)
			{
				callback();
			}
		}

		public bool IsEnable
		{
			get;
			private set;
		}
	}
}
