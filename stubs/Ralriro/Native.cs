// Stand-in for the maker's native SDK library (RCSSDK) and its SWIG plumbing: native handles, the
// callback queue the native side delivers through, and the SWIG container proxies.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Ralriro
{
	public static class RCSSDK
	{
		public static readonly string SdkVersion = "1.0-standin";

		/// <summary>No native code runs here, so no native exception is ever pending.</summary>
		public static class SWIGPendingException
		{
			public static bool Pending { get { return false; } }
			public static Exception Retrieve() { return null; }
		}
	}

	/// <summary>The native entry points ServicePayment.cs calls; the stand-in's native objects are plain numbered handles.</summary>
	internal static class RCSSDKPINVOKE
	{
		static int s_lastHandle;

		internal static IntPtr new_ServicePayment()
		{
			return new IntPtr(System.Threading.Interlocked.Increment(ref s_lastHandle));
		}

		internal static IntPtr ServicePayment_Upcast(IntPtr cPtr) { return cPtr; }
		internal static void ServicePayment_AddRef(IntPtr cPtr) { }

		/// <summary>The stand-in calls the managed callbacks itself, so the thunks are not kept.</summary>
		internal static void ServicePayment_director_connect(IntPtr self, IntPtr cb0, IntPtr cb1, IntPtr cb2, IntPtr cb3, IntPtr cb4, IntPtr cb5, IntPtr cb6,
			IntPtr cb7, IntPtr cb8, IntPtr cb9, IntPtr cb10, IntPtr cb11, IntPtr cb12, IntPtr cb13)
		{
		}
	}

	[AttributeUsage(AttributeTargets.Method)]
	public class MonoPInvokeCallbackAttribute : Attribute
	{
		public MonoPInvokeCallbackAttribute(Type type) { }
	}

	/// <summary>
	/// The SDK hands every result back on the main thread at the end of a later frame, never inside
	/// the call that asked for it. An engine reset drops what is still queued.
	/// </summary>
	internal static class SdkQueue
	{
		struct Item
		{
			public int Frame;
			public Action Call;
		}

		static readonly List<Item> s_items = new List<Item>();
		static int s_frame;

		static SdkQueue()
		{
			Engine.AfterFrame += RunDue;
			Engine.OnReset += s_items.Clear;
		}

		public static void Post(Action call)
		{
			s_items.Add(new Item { Frame = s_frame, Call = call });
		}

		static void RunDue()
		{
			List<Item> due = s_items.FindAll(i => i.Frame < s_frame);
			s_items.RemoveAll(i => i.Frame < s_frame);
			foreach (Item item in due)
			{
				try { item.Call(); }
				catch (Exception e) { UnityEngine.Debug.LogException(e); }
			}
			// What the calls above queued is stamped with this frame, so it runs at the next one.
			s_frame++;
		}
	}

	/// <summary>Only the target of `using Debug = Ralriro.Debug;` in the sample screens.</summary>
	public static class Debug { }

	public class StringList : List<string> { }
	public class StringDict : Dictionary<string, string> { }
	public class ByteList : List<byte> { }
	public class CatalogProducts : List<Payment.Product> { }
	public class WalletVouchers : List<Payment.Voucher> { }
	public class Users : List<User> { }
	public class SocialNetworkProfiles : List<User.SocialNetworkProfile> { }
}
