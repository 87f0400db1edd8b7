/*
 * Stand-in marker for the phone's Java classes: a C# class marked [JavaClass("com.x.Name")] stands
 * in for that Java class, and UnityEngine.AndroidJavaClass/AndroidJavaObject find it by this name.
 */
using System;

namespace StubsAndroid
{
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
	public sealed class JavaClassAttribute : Attribute
	{
		public JavaClassAttribute(string className)
		{
			ClassName = className;
		}

		public string ClassName { get; private set; }
	}
}
