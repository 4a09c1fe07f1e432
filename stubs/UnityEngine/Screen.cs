// Stand-in for Unity's Screen and SystemInfo: a settable screen (640x1136 by default) and this machine's description.
using System.IO;
using System.Runtime.InteropServices;

namespace UnityEngine
{
	public static class Screen
	{
		/// <summary>Settable here: the size of the simulated screen, in pixels.</summary>
		public static int width { get; set; } = 640;
		public static int height { get; set; } = 1136;
		public static float dpi { get; set; } = 326f;
	}

	public static class SystemInfo
	{
		const string c_productName = "/sys/devices/virtual/dmi/id/product_name";

		public static string deviceModel
		{
			get { return File.Exists(c_productName) ? File.ReadAllText(c_productName).Trim() : RuntimeInformation.OSArchitecture + " PC"; }
		}
	}
}
