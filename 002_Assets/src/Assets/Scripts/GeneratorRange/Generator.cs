/*
 * Holds the tuning ranges and constants for generated space content, grouped by body type into
 * static classes. Each Vector2 is read as a range from x to y, and a few plain floats hold single
 * values. The fields are public, static and writable, so a change made anywhere affects every
 * later read. NebulaDescriptor.SetFog reads Nebula.fogDensityMinMax and interpolates fog density
 * between its x and y.
 */
using UnityEngine;

namespace GeneratorRange
{
	public static class Asteroid
	{
		public static Vector2 frequency = new Vector2(0f, 1f);
		/// <summary>
		/// The lower bound is negative, so this range can yield values below zero.
		/// </summary>
		public static Vector2 ringRadius = new Vector2(-10f, 30f);
		public static Vector2 ringWidth = new Vector2(-20f, 20f);
		public static Vector2 ringHeight = new Vector2(0.1f, 6.2f);
		public static Vector2 size = new Vector2(0.1f, 1f);
		public static Vector2 speed = new Vector2(0.5f, 2.0f);
		public static Vector2 spinRate = new Vector2(0.01f, 1.0f);
	}

	public static class Atmosphere
	{
		public static Vector2 height = new Vector2(0.3f, 1.3f);
	}

	public static class Cloud
	{
		public static Vector2 density = new Vector2(0.8f, 8f);
		public static Vector2 speed = new Vector2(0f, 2.0f);
	}

	public static class Feature
	{
		public static Vector2 scale = new Vector2(0.6f, 4f);
		public static Vector2 tilt = new Vector2(-90f, 90f);
		/// <summary>
		/// Spacing and angling are single values, not ranges.
		/// </summary>
		public static float spacing = 7000f;
		public static float angling = 20f;
	}

	public static class Sun
	{
		public static Vector2 spread = new Vector2(200f, 400f);
		/// <summary>
		/// Both bounds are equal, so sampling this range always gives 0.01.
		/// </summary>
		public static Vector2 rate = new Vector2(0.01f, 0.01f);
	}

	public static class GasPlanet
	{
		public static Vector2 height = new Vector2(0.3f, 1f);
		public static Vector2 speed = new Vector2(0f, 1f);
		public static Vector2 turbulence = new Vector2(0f, 0.5f);
		public static Vector2 offsetY = new Vector2(0, 0.5f);
	}

	public static class Planet
	{
		public static Vector2 surfaceScale = new Vector2(1f, 2f);
		public static Vector2 waterHeight = new Vector2(0f, 1f);
		public static Vector2 techHeight = new Vector2(0f, 1f);
	}

	public static class Ring
	{
		public static Vector2 width = new Vector2(0f, 4f);
		public static Vector2 radius = new Vector2(0f, 4f);
	}

	public static class Moon
	{
		public static Vector2 size = new Vector2(0.1f, 0.3f);
	}

	public static class Nebula
	{
		/// <summary>
		/// Counts are stored as floats and need rounding wherever an integer is required.
		/// </summary>
		public static Vector2 count = new Vector2(0f, 12f);
		public static Vector2 brightness = new Vector2(0f, 3f);
		public static Vector2 speed = new Vector2(0.01f, 0.02f);
		public static Vector2 scale = new Vector2(0.8f, 2f);
		public static Vector2 tilt = new Vector2(-30f, 30f);
		public static Vector2 distortion = new Vector2(0f, 0.03f);
		/// <summary>
		/// SetFog lerps by fogAlpha: 0.5 gives 0.0015, 1 gives 0.003.
		/// </summary>
		public static Vector2 fogDensityMinMax = new Vector2(0f, 0.003f);
	}

	public static class Mist
	{
		public static Vector2 alpha = new Vector2(0f, 0.6f);
	}

	public static class Dust
	{
		public static Vector2 count = new Vector2(0f, 12f);
		public static Vector2 brightness = new Vector2(0f, 1f);
		public static Vector2 scale = new Vector2(0.25f, 1f);
		public static Vector2 tilt = new Vector2(-30f, 30f);
	}

	public static class Star
	{
		/// <summary>
		/// The count spans 2000 to 22000 stars.
		/// </summary>
		public static Vector2 count = new Vector2(2000f, 22000f);
		public static Vector2 symmetry = new Vector2(0f, 1f);
		public static Vector2 tilt = new Vector2(-30.0f, 30.0f);
	}
}
