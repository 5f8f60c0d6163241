// Stand-in for the Unity engine (UnityEngine): the Android Java bridge (AndroidJavaObject, AndroidJavaClass).
// No Java runs: every call is recorded in Host.AndroidCalls (class, method, arguments) and answers a neutral
// value (a new recording AndroidJavaObject when one is asked for, else the type's default).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public static partial class Host
	{
		/// One recorded call on the Android bridge; Method "<init>" is a constructor.
		public sealed class AndroidCall
		{
			public string ClassName;
			public string Method;
			public object[] Args;
			public override string ToString() { return ClassName + "." + Method + "(" + string.Join(", ", Args) + ")"; }
		}
		/// Every call made on AndroidJavaObject / AndroidJavaClass, in order.
		public static List<AndroidCall> AndroidCalls { get; } = new List<AndroidCall>();
	}

	public class AndroidJavaObject : IDisposable
	{
		readonly string m_ClassName;
		public AndroidJavaObject(string className, params object[] args) : this(className, true, args) { }
		internal AndroidJavaObject(string className, bool record, object[] args)
		{
			m_ClassName = className;
			if (record) Record("<init>", args);
		}
		void Record(string method, object[] args)
		{
			lock (Host.AndroidCalls) Host.AndroidCalls.Add(new Host.AndroidCall { ClassName = m_ClassName, Method = method, Args = args ?? new object[0] });
		}
		T Answer<T>(string method)
		{
			if (typeof(T) == typeof(AndroidJavaObject)) return (T)(object)new AndroidJavaObject(m_ClassName + "." + method, false, null);
			return default(T);
		}
		public void Call(string methodName, params object[] args) { Record(methodName, args); }
		public T Call<T>(string methodName, params object[] args) { Record(methodName, args); return Answer<T>(methodName); }
		public void CallStatic(string methodName, params object[] args) { Record(methodName, args); }
		public T CallStatic<T>(string methodName, params object[] args) { Record(methodName, args); return Answer<T>(methodName); }
		public T Get<T>(string fieldName) { Record(fieldName, null); return Answer<T>(fieldName); }
		public T GetStatic<T>(string fieldName) { Record(fieldName, null); return Answer<T>(fieldName); }
		public void Set<T>(string fieldName, T val) { Record(fieldName, new object[] { val }); }
		public void SetStatic<T>(string fieldName, T val) { Record(fieldName, new object[] { val }); }
		public void Dispose() { }
	}

	public class AndroidJavaClass : AndroidJavaObject
	{
		public AndroidJavaClass(string className) : base(className, false, null) { }
	}
}
