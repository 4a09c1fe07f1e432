// Stand-in for Unity's Android Java bridge (AndroidJava*, AndroidJNI*): this machine has no Java device, so every call does nothing and returns a default; static calls are recorded.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public delegate void AndroidJavaRunnable();

	public struct jvalue
	{
		public IntPtr l;
	}

	public class AndroidJavaObject : IDisposable
	{
		/// <summary>The last 1000 static calls made on Java classes, e.g. "com.flurry.android.FlurryAgent.logEvent(level_started, java.util.HashMap)"; cleared by Engine.Reset.</summary>
		public static readonly List<string> StandInStaticCalls = new List<string>();

		readonly string m_className;

		static AndroidJavaObject() { Engine.OnReset += StandInStaticCalls.Clear; }
		public AndroidJavaObject(string className, params object[] args) { m_className = className; }

		public void Call(string methodName, params object[] args) { }
		public ReturnType Call<ReturnType>(string methodName, params object[] args) { return Nothing<ReturnType>(); }
		public void CallStatic(string methodName, params object[] args) { Record(methodName, args); }

		public ReturnType CallStatic<ReturnType>(string methodName, params object[] args)
		{
			Record(methodName, args);
			return Nothing<ReturnType>();
		}

		public FieldType Get<FieldType>(string fieldName) { return Nothing<FieldType>(); }
		public void Set<FieldType>(string fieldName, FieldType val) { }
		public FieldType GetStatic<FieldType>(string fieldName) { return Nothing<FieldType>(); }
		public void SetStatic<FieldType>(string fieldName, FieldType val) { }
		public IntPtr GetRawObject() { return IntPtr.Zero; }
		public IntPtr GetRawClass() { return IntPtr.Zero; }
		public void Dispose() { }
		public override string ToString() { return m_className; }

		void Record(string methodName, object[] args)
		{
			StandInStaticCalls.Add(m_className + "." + methodName + "(" + string.Join(", ", args) + ")");
			if (StandInStaticCalls.Count > 1000) StandInStaticCalls.RemoveAt(0);
		}

		/// <summary>default(T), except that a Java object answer is a dummy object, so chained calls don't fail.</summary>
		static T Nothing<T>()
		{
			if (typeof(T) == typeof(AndroidJavaClass))
			{
				return (T)(object)new AndroidJavaClass("java.lang.Object");
			}
			if (typeof(T) == typeof(AndroidJavaObject))
			{
				return (T)(object)new AndroidJavaObject("java.lang.Object");
			}
			return default(T);
		}
	}

	public class AndroidJavaClass : AndroidJavaObject
	{
		public AndroidJavaClass(string className) : base(className) { }
	}

	public class AndroidJavaProxy
	{
		public readonly AndroidJavaClass javaInterface;

		public AndroidJavaProxy(string javaInterface) { this.javaInterface = new AndroidJavaClass(javaInterface); }
		public AndroidJavaProxy(AndroidJavaClass javaInterface) { this.javaInterface = javaInterface; }
	}

	public static class AndroidJNIHelper
	{
		public static IntPtr GetMethodID(IntPtr javaClass, string methodName, string signature = "", bool isStatic = false) { return IntPtr.Zero; }
		public static jvalue[] CreateJNIArgArray(object[] args) { return new jvalue[args == null ? 0 : args.Length]; }
	}

	public static class AndroidJNI
	{
		public static IntPtr CallObjectMethod(IntPtr obj, IntPtr methodID, jvalue[] args) { return IntPtr.Zero; }
	}
}
