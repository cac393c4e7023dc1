/*
 * Static fields, shared across the assembly, hold project settings: languages, resolutions, banner
 * placement, orientation and per-RAM quality presets. Nothing shown assigns them.
 */
using UnityEngine;
using SimpleJSON;

namespace AMConfigsParser
{
	public enum TypeJson
	{
		ProjectInfo,
		BuildParams
	}

	internal static class AMProjectInfoInside
	{
		public static string[] availableLanguages;
		public static string[] resolutions;
		public static string bannerMethod;
		/// <summary>
		/// The banner position keeps both coordinates as strings, not numbers.
		/// </summary>
		public static banPos bannerPosition;
		public static string orientation;
		public static bool _loaded;
		public static CustomQualitySetting[] customQualitySettings;

		public struct CustomQualitySetting
		{
			public int ram;
			public int qualityLevel;
			public int masterTextureLimit;
		}

		public struct banPos
		{
			public string x;
			public string y;
		}
	}
}
