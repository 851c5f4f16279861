// Stand-in for the Unity engine: ParticleSystem, its modules and ParticleSystemRenderer. No particle is simulated or
// drawn; Play/Stop/Pause keep the state (a non-looping system stops after its duration plus start lifetime of game
// time), and module values are kept on the system.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum ParticleSystemSimulationSpace
	{
		Local,
		World,
		Custom
	}

	public enum ParticleSystemScalingMode
	{
		Hierarchy,
		Local,
		Shape
	}

	public enum ParticleSystemStopBehavior
	{
		StopEmittingAndClear,
		StopEmitting
	}

	public enum ParticleSystemCurveMode
	{
		Constant,
		Curve,
		TwoCurves,
		TwoConstants
	}

	public enum ParticleSystemGradientMode
	{
		Color,
		Gradient,
		TwoColors,
		TwoGradients,
		RandomColor
	}

	public enum ParticleSystemShapeType
	{
		Sphere = 0,
		Hemisphere = 2,
		Cone = 4,
		Box = 5,
		Mesh = 6,
		Circle = 10,
		Edge = 12
	}

	public enum ParticleSystemRenderMode
	{
		Billboard,
		Stretch,
		HorizontalBillboard,
		VerticalBillboard,
		Mesh,
		None
	}

	[Serializable]
	public struct MinMaxCurve
	{
		public ParticleSystemCurveMode mode;
		public float constantMin;
		public float constantMax;
		public float curveMultiplier;
		public AnimationCurve curveMin;
		public AnimationCurve curveMax;

		public MinMaxCurve(float constant)
		{
			mode = ParticleSystemCurveMode.Constant;
			constantMin = 0f;
			constantMax = constant;
			curveMultiplier = 1f;
			curveMin = null;
			curveMax = null;
		}

		public MinMaxCurve(float min, float max)
		{
			mode = ParticleSystemCurveMode.TwoConstants;
			constantMin = min;
			constantMax = max;
			curveMultiplier = 1f;
			curveMin = null;
			curveMax = null;
		}

		public MinMaxCurve(float multiplier, AnimationCurve curve)
		{
			mode = ParticleSystemCurveMode.Curve;
			constantMin = 0f;
			constantMax = 0f;
			curveMultiplier = multiplier;
			curveMin = null;
			curveMax = curve;
		}

		public float constant
		{
			get { return constantMax; }
			set { constantMax = value; }
		}

		public AnimationCurve curve
		{
			get { return curveMax; }
			set { curveMax = value; }
		}

		public float Evaluate(float time)
		{
			return Evaluate(time, 1f);
		}

		public float Evaluate(float time, float lerpFactor)
		{
			switch (mode)
			{
				case ParticleSystemCurveMode.TwoConstants:
					return Mathf.Lerp(constantMin, constantMax, lerpFactor);
				case ParticleSystemCurveMode.Curve:
					return curveMax == null ? 0f : curveMax.Evaluate(time) * curveMultiplier;
				case ParticleSystemCurveMode.TwoCurves:
					float a = curveMin == null ? 0f : curveMin.Evaluate(time);
					float b = curveMax == null ? 0f : curveMax.Evaluate(time);
					return Mathf.Lerp(a, b, lerpFactor) * curveMultiplier;
				default:
					return constantMax;
			}
		}

		public static implicit operator MinMaxCurve(float constant)
		{
			return new MinMaxCurve(constant);
		}
	}

	[Serializable]
	public struct MinMaxGradient
	{
		public ParticleSystemGradientMode mode;
		public Color colorMin;
		public Color colorMax;
		public Gradient gradientMin;
		public Gradient gradientMax;

		public MinMaxGradient(Color color)
		{
			mode = ParticleSystemGradientMode.Color;
			colorMin = Color.black;
			colorMax = color;
			gradientMin = null;
			gradientMax = null;
		}

		public MinMaxGradient(Color min, Color max)
		{
			mode = ParticleSystemGradientMode.TwoColors;
			colorMin = min;
			colorMax = max;
			gradientMin = null;
			gradientMax = null;
		}

		public MinMaxGradient(Gradient gradient)
		{
			mode = ParticleSystemGradientMode.Gradient;
			colorMin = Color.black;
			colorMax = Color.black;
			gradientMin = null;
			gradientMax = gradient;
		}

		public Color color
		{
			get { return colorMax; }
			set { colorMax = value; }
		}

		public Gradient gradient
		{
			get { return gradientMax; }
			set { gradientMax = value; }
		}

		public Color Evaluate(float time)
		{
			return Evaluate(time, 1f);
		}

		/// <summary>
		/// TwoGradients and RandomColor fall to the default and return colorMax, where Unity
		/// evaluates the gradients.
		/// </summary>
		public Color Evaluate(float time, float lerpFactor)
		{
			switch (mode)
			{
				case ParticleSystemGradientMode.TwoColors:
					return Color.Lerp(colorMin, colorMax, lerpFactor);
				case ParticleSystemGradientMode.Gradient:
					return gradientMax == null ? Color.black : gradientMax.Evaluate(time);
				default:
					return colorMax;
			}
		}

		public static implicit operator MinMaxGradient(Color color)
		{
			return new MinMaxGradient(color);
		}

		public static implicit operator MinMaxGradient(Gradient gradient)
		{
			return new MinMaxGradient(gradient);
		}
	}

	[Serializable]
	public struct Burst
	{
		public float time;
		public short minCount;
		public short maxCount;
		public int cycleCount;
		public float repeatInterval;

		public Burst(float time, short count)
		{
			this.time = time;
			minCount = count;
			maxCount = count;
			cycleCount = 1;
			repeatInterval = 0.01f;
		}

		public Burst(float time, short minCount, short maxCount)
		{
			this.time = time;
			this.minCount = minCount;
			this.maxCount = maxCount;
			cycleCount = 1;
			repeatInterval = 0.01f;
		}
	}

	public sealed class ParticleSystem : Component
	{
		[Serializable]
		internal sealed class Settings
		{
			public float duration = 5f;
			public bool loop = true;
			public bool prewarm;
			public MinMaxCurve startDelay = new MinMaxCurve(0f);
			public MinMaxCurve startLifetime = new MinMaxCurve(5f);
			public MinMaxCurve startSpeed = new MinMaxCurve(5f);
			public MinMaxCurve startSize = new MinMaxCurve(1f);
			public MinMaxCurve startRotation = new MinMaxCurve(0f);
			public MinMaxGradient startColor = new MinMaxGradient(Color.white);
			public MinMaxCurve gravityModifier = new MinMaxCurve(0f);
			public ParticleSystemSimulationSpace simulationSpace;
			public float simulationSpeed = 1f;
			public ParticleSystemScalingMode scalingMode = ParticleSystemScalingMode.Local;
			public bool playOnAwake = true;
			public int maxParticles = 1000;
			public bool emissionEnabled = true;
			public MinMaxCurve rateOverTime = new MinMaxCurve(10f);
			public MinMaxCurve rateOverDistance = new MinMaxCurve(0f);
			public List<Burst> bursts = new List<Burst>();
			public bool shapeEnabled = true;
			public ParticleSystemShapeType shapeType = ParticleSystemShapeType.Cone;
			public float shapeRadius = 1f;
			public float shapeAngle = 25f;
			public float shapeArc = 360f;
			public Vector3 shapeScale = Vector3.one;
			public Vector3 shapePosition;
			public Vector3 shapeRotation;
			public bool noiseEnabled;
			public MinMaxCurve noiseStrength = new MinMaxCurve(1f);
			public float noiseFrequency = 0.5f;
			public MinMaxCurve noiseScrollSpeed = new MinMaxCurve(0f);
			public bool noiseDamping = true;
			public int noiseOctaveCount = 1;
			public bool colorOverLifetimeEnabled;
			public MinMaxGradient colorOverLifetime = new MinMaxGradient(Color.white);
			public bool sizeOverLifetimeEnabled;
			public MinMaxCurve sizeOverLifetime = new MinMaxCurve(1f);
			public bool velocityOverLifetimeEnabled;
			public MinMaxCurve velocityX = new MinMaxCurve(0f);
			public MinMaxCurve velocityY = new MinMaxCurve(0f);
			public MinMaxCurve velocityZ = new MinMaxCurve(0f);
			public bool rotationOverLifetimeEnabled;
			public MinMaxCurve angularVelocity = new MinMaxCurve(0f);
			public bool textureSheetEnabled;
			public int textureSheetTilesX = 1;
			public int textureSheetTilesY = 1;
			public MinMaxCurve textureSheetFrameOverTime = new MinMaxCurve(0f);
			public bool trailsEnabled;
			public MinMaxCurve trailsLifetime = new MinMaxCurve(1f);
		}

		[SerializeField] internal Settings m_Settings = new Settings();
		[SerializeField] bool m_UseAutoRandomSeed = true;
		[SerializeField] uint m_RandomSeed;
		[NonSerialized] bool m_Playing;
		[NonSerialized] bool m_Paused;
		[NonSerialized] bool m_Emitting;
		[NonSerialized] float m_StartedAt;
		[NonSerialized] float m_PausedTime;
		[NonSerialized] int m_Emitted;

		public MainModule main
		{
			get { return new MainModule(this); }
		}

		public EmissionModule emission
		{
			get { return new EmissionModule(this); }
		}

		public ShapeModule shape
		{
			get { return new ShapeModule(this); }
		}

		public NoiseModule noise
		{
			get { return new NoiseModule(this); }
		}

		public ColorOverLifetimeModule colorOverLifetime
		{
			get { return new ColorOverLifetimeModule(this); }
		}

		public SizeOverLifetimeModule sizeOverLifetime
		{
			get { return new SizeOverLifetimeModule(this); }
		}

		public VelocityOverLifetimeModule velocityOverLifetime
		{
			get { return new VelocityOverLifetimeModule(this); }
		}

		public RotationOverLifetimeModule rotationOverLifetime
		{
			get { return new RotationOverLifetimeModule(this); }
		}

		public TextureSheetAnimationModule textureSheetAnimation
		{
			get { return new TextureSheetAnimationModule(this); }
		}

		public TrailModule trails
		{
			get { return new TrailModule(this); }
		}

		float Elapsed
		{
			get { return m_Paused ? m_PausedTime : Time.time - m_StartedAt; }
		}

		void Expire()
		{
			// Delay and lifetime are read as constantMax alone, so curve modes add their stored
			// constant rather than the curve, and game time is not scaled by simulationSpeed as in
			// Unity. Example: loop off, duration 5, startDelay 0, startLifetime 5 stops play 10
			// seconds after Play.
			if (m_Playing && !m_Paused && !m_Settings.loop && Elapsed >= m_Settings.duration + m_Settings.startDelay.constant + m_Settings.startLifetime.constant)
			{
				m_Playing = false;
				m_Emitting = false;
			}
		}

		public bool isPlaying
		{
			get
			{
				Expire();
				return m_Playing && !m_Paused;
			}
		}

		public bool isEmitting
		{
			get
			{
				Expire();
				return m_Emitting && !m_Paused && (m_Settings.loop || Elapsed < m_Settings.duration + m_Settings.startDelay.constant);
			}
		}

		public bool isStopped
		{
			get
			{
				Expire();
				return !m_Playing && !m_Paused;
			}
		}

		public bool isPaused
		{
			get { return m_Paused; }
		}

		public int particleCount
		{
			// Only particles added by Emit count, capped at maxParticles; rateOverTime and bursts
			// never add any, and a stopped or paused system reports 0, unlike Unity, where
			// emission fills the count and paused particles remain.
			get { return isPlaying ? Math.Min(m_Emitted, m_Settings.maxParticles) : 0; }
		}

		public float time
		{
			get
			{
				if (!m_Playing && !m_Paused)
				{
					return 0f;
				}
				float elapsed = Elapsed;
				return m_Settings.loop && m_Settings.duration > 0f ? elapsed % m_Settings.duration : Mathf.Min(elapsed, m_Settings.duration);
			}
			set
			{
				m_StartedAt = Time.time - value;
				m_PausedTime = value;
			}
		}

		public uint randomSeed
		{
			get { return m_RandomSeed; }
			set { m_RandomSeed = value; }
		}

		public bool useAutoRandomSeed
		{
			get { return m_UseAutoRandomSeed; }
			set { m_UseAutoRandomSeed = value; }
		}

		[Obsolete]
		public bool loop
		{
			get { return m_Settings.loop; }
			set { m_Settings.loop = value; }
		}

		[Obsolete]
		public float duration
		{
			get { return m_Settings.duration; }
		}

		[Obsolete]
		public bool playOnAwake
		{
			get { return m_Settings.playOnAwake; }
			set { m_Settings.playOnAwake = value; }
		}

		[Obsolete]
		public Color startColor
		{
			get { return m_Settings.startColor.color; }
			set { m_Settings.startColor = new MinMaxGradient(value); }
		}

		[Obsolete]
		public float startSize
		{
			get { return m_Settings.startSize.constant; }
			set { m_Settings.startSize = new MinMaxCurve(value); }
		}

		[Obsolete]
		public float startSpeed
		{
			get { return m_Settings.startSpeed.constant; }
			set { m_Settings.startSpeed = new MinMaxCurve(value); }
		}

		[Obsolete]
		public float startLifetime
		{
			get { return m_Settings.startLifetime.constant; }
			set { m_Settings.startLifetime = new MinMaxCurve(value); }
		}

		[Obsolete]
		public float startDelay
		{
			get { return m_Settings.startDelay.constant; }
			set { m_Settings.startDelay = new MinMaxCurve(value); }
		}

		[Obsolete]
		public float startRotation
		{
			get { return m_Settings.startRotation.constant; }
			set { m_Settings.startRotation = new MinMaxCurve(value); }
		}

		[Obsolete]
		public float gravityModifier
		{
			get { return m_Settings.gravityModifier.constant; }
			set { m_Settings.gravityModifier = new MinMaxCurve(value); }
		}

		[Obsolete]
		public float playbackSpeed
		{
			get { return m_Settings.simulationSpeed; }
			set { m_Settings.simulationSpeed = value; }
		}

		[Obsolete]
		public int maxParticles
		{
			get { return m_Settings.maxParticles; }
			set { m_Settings.maxParticles = value; }
		}

		[Obsolete]
		public ParticleSystemSimulationSpace simulationSpace
		{
			get { return m_Settings.simulationSpace; }
			set { m_Settings.simulationSpace = value; }
		}

		[Obsolete]
		public bool enableEmission
		{
			get { return m_Settings.emissionEnabled; }
			set { m_Settings.emissionEnabled = value; }
		}

		[Obsolete]
		public float emissionRate
		{
			get { return m_Settings.rateOverTime.constant; }
			set { m_Settings.rateOverTime = new MinMaxCurve(value); }
		}

		IEnumerable<ParticleSystem> Systems(bool withChildren)
		{
			if (!withChildren)
			{
				return new[] { this };
			}
			return gameObject.GetComponentsInChildren<ParticleSystem>(true);
		}

		public void Play()
		{
			Play(true);
		}

		public void Play(bool withChildren)
		{
			foreach (var ps in Systems(withChildren))
			{
				ps.PlayOne();
			}
		}

		void PlayOne()
		{
			Expire();
			if (m_Paused)
			{
				m_Paused = false;
				m_StartedAt = Time.time - m_PausedTime;
			}
			else if (!m_Playing)
			{
				m_StartedAt = Time.time;
				m_Emitted = 0;
			}
			m_Playing = true;
			m_Emitting = true;
		}

		public void Stop()
		{
			Stop(true, ParticleSystemStopBehavior.StopEmitting);
		}

		public void Stop(bool withChildren)
		{
			Stop(withChildren, ParticleSystemStopBehavior.StopEmitting);
		}

		/// <summary>
		/// stopBehavior is ignored: both behaviors end play and drop the count at once, so IsAlive
		/// is false right after Stop, whereas Unity's StopEmitting keeps existing particles alive
		/// until they die.
		/// </summary>
		public void Stop(bool withChildren, ParticleSystemStopBehavior stopBehavior)
		{
			foreach (var ps in Systems(withChildren))
			{
				ps.m_Playing = false;
				ps.m_Paused = false;
				ps.m_Emitting = false;
				ps.m_Emitted = 0;
			}
		}

		public void Pause()
		{
			Pause(true);
		}

		public void Pause(bool withChildren)
		{
			foreach (var ps in Systems(withChildren))
			{
				if (ps.isPlaying)
				{
					ps.m_PausedTime = ps.Elapsed;
					ps.m_Paused = true;
				}
			}
		}

		public void Clear()
		{
			Clear(true);
		}

		public void Clear(bool withChildren)
		{
			foreach (var ps in Systems(withChildren))
			{
				ps.m_Emitted = 0;
			}
		}

		public bool IsAlive()
		{
			return IsAlive(true);
		}

		/// <summary>
		/// A system counts as alive while playing or paused, with no regard to particles, unlike
		/// Unity, where it stays alive until its last particle dies.
		/// </summary>
		public bool IsAlive(bool withChildren)
		{
			foreach (var ps in Systems(withChildren))
			{
				if (ps.isPlaying || ps.m_Paused)
				{
					return true;
				}
			}
			return false;
		}

		public void Emit(int count)
		{
			// Emit only adds to a counter: while stopped it does not show in particleCount, and
			// the next Play from a stop resets it to 0, while Unity spawns the particles either
			// way.
			m_Emitted += count;
		}

		public void Simulate(float t)
		{
			Simulate(t, true, true);
		}

		public void Simulate(float t, bool withChildren)
		{
			Simulate(t, withChildren, true);
		}

		public void Simulate(float t, bool withChildren, bool restart)
		{
			foreach (var ps in Systems(withChildren))
			{
				float from = restart ? 0f : ps.Elapsed;
				ps.m_PausedTime = from + t;
				ps.m_Paused = true;
				ps.m_Playing = true;
			}
		}

		public struct MainModule
		{
			readonly ParticleSystem m_System;

			internal MainModule(ParticleSystem system)
			{
				m_System = system;
			}

			Settings S
			{
				get { return m_System.m_Settings; }
			}

			public float duration
			{
				get { return S.duration; }
				set { S.duration = value; }
			}

			public bool loop
			{
				get { return S.loop; }
				set { S.loop = value; }
			}

			public bool prewarm
			{
				get { return S.prewarm; }
				set { S.prewarm = value; }
			}

			public MinMaxCurve startDelay
			{
				get { return S.startDelay; }
				set { S.startDelay = value; }
			}

			public MinMaxCurve startLifetime
			{
				get { return S.startLifetime; }
				set { S.startLifetime = value; }
			}

			public MinMaxCurve startSpeed
			{
				get { return S.startSpeed; }
				set { S.startSpeed = value; }
			}

			public MinMaxCurve startSize
			{
				get { return S.startSize; }
				set { S.startSize = value; }
			}

			public MinMaxCurve startRotation
			{
				get { return S.startRotation; }
				set { S.startRotation = value; }
			}

			public MinMaxGradient startColor
			{
				get { return S.startColor; }
				set { S.startColor = value; }
			}

			public MinMaxCurve gravityModifier
			{
				get { return S.gravityModifier; }
				set { S.gravityModifier = value; }
			}

			public ParticleSystemSimulationSpace simulationSpace
			{
				get { return S.simulationSpace; }
				set { S.simulationSpace = value; }
			}

			public float simulationSpeed
			{
				get { return S.simulationSpeed; }
				set { S.simulationSpeed = value; }
			}

			public ParticleSystemScalingMode scalingMode
			{
				get { return S.scalingMode; }
				set { S.scalingMode = value; }
			}

			public bool playOnAwake
			{
				get { return S.playOnAwake; }
				set { S.playOnAwake = value; }
			}

			public int maxParticles
			{
				get { return S.maxParticles; }
				set { S.maxParticles = value; }
			}
		}

		public struct EmissionModule
		{
			readonly ParticleSystem m_System;

			internal EmissionModule(ParticleSystem system)
			{
				m_System = system;
			}

			Settings S
			{
				get { return m_System.m_Settings; }
			}

			public bool enabled
			{
				get { return S.emissionEnabled; }
				set { S.emissionEnabled = value; }
			}

			public MinMaxCurve rateOverTime
			{
				get { return S.rateOverTime; }
				set { S.rateOverTime = value; }
			}

			public float rateOverTimeMultiplier
			{
				get { return S.rateOverTime.constant; }
				// Reads and writes constantMax in every mode; Unity maps the multiplier to
				// curveMultiplier for curve modes, which stays untouched here. Example: in Curve
				// mode, setting 3 leaves the curve scaled by its old multiplier.
				set
				{
					var curve = S.rateOverTime;
					curve.constant = value;
					S.rateOverTime = curve;
				}
			}

			public MinMaxCurve rateOverDistance
			{
				get { return S.rateOverDistance; }
				set { S.rateOverDistance = value; }
			}

			[Obsolete]
			public MinMaxCurve rate
			{
				get { return S.rateOverTime; }
				set { S.rateOverTime = value; }
			}

			public int burstCount
			{
				get { return S.bursts.Count; }
			}

			public void SetBursts(Burst[] bursts)
			{
				S.bursts = new List<Burst>(bursts);
			}

			public int GetBursts(Burst[] bursts)
			{
				int n = Math.Min(bursts.Length, S.bursts.Count);
				S.bursts.CopyTo(0, bursts, 0, n);
				return n;
			}
		}

		public struct ShapeModule
		{
			readonly ParticleSystem m_System;

			internal ShapeModule(ParticleSystem system)
			{
				m_System = system;
			}

			Settings S
			{
				get { return m_System.m_Settings; }
			}

			public bool enabled
			{
				get { return S.shapeEnabled; }
				set { S.shapeEnabled = value; }
			}

			public ParticleSystemShapeType shapeType
			{
				get { return S.shapeType; }
				set { S.shapeType = value; }
			}

			public float radius
			{
				get { return S.shapeRadius; }
				set { S.shapeRadius = value; }
			}

			public float angle
			{
				get { return S.shapeAngle; }
				set { S.shapeAngle = value; }
			}

			public float arc
			{
				get { return S.shapeArc; }
				set { S.shapeArc = value; }
			}

			public Vector3 scale
			{
				get { return S.shapeScale; }
				set { S.shapeScale = value; }
			}

			public Vector3 position
			{
				get { return S.shapePosition; }
				set { S.shapePosition = value; }
			}

			public Vector3 rotation
			{
				get { return S.shapeRotation; }
				set { S.shapeRotation = value; }
			}
		}

		public struct NoiseModule
		{
			readonly ParticleSystem m_System;

			internal NoiseModule(ParticleSystem system)
			{
				m_System = system;
			}

			Settings S
			{
				get { return m_System.m_Settings; }
			}

			public bool enabled
			{
				get { return S.noiseEnabled; }
				set { S.noiseEnabled = value; }
			}

			public MinMaxCurve strength
			{
				get { return S.noiseStrength; }
				set { S.noiseStrength = value; }
			}

			public float strengthMultiplier
			{
				get { return S.noiseStrength.constant; }
				// As with rateOverTimeMultiplier, only constantMax changes here, never
				// curveMultiplier.
				set
				{
					var curve = S.noiseStrength;
					curve.constant = value;
					S.noiseStrength = curve;
				}
			}

			public float frequency
			{
				get { return S.noiseFrequency; }
				set { S.noiseFrequency = value; }
			}

			public MinMaxCurve scrollSpeed
			{
				get { return S.noiseScrollSpeed; }
				set { S.noiseScrollSpeed = value; }
			}

			public bool damping
			{
				get { return S.noiseDamping; }
				set { S.noiseDamping = value; }
			}

			public int octaveCount
			{
				get { return S.noiseOctaveCount; }
				set { S.noiseOctaveCount = value; }
			}
		}

		public struct ColorOverLifetimeModule
		{
			readonly ParticleSystem m_System;

			internal ColorOverLifetimeModule(ParticleSystem system)
			{
				m_System = system;
			}

			public bool enabled
			{
				get { return m_System.m_Settings.colorOverLifetimeEnabled; }
				set { m_System.m_Settings.colorOverLifetimeEnabled = value; }
			}

			public MinMaxGradient color
			{
				get { return m_System.m_Settings.colorOverLifetime; }
				set { m_System.m_Settings.colorOverLifetime = value; }
			}
		}

		public struct SizeOverLifetimeModule
		{
			readonly ParticleSystem m_System;

			internal SizeOverLifetimeModule(ParticleSystem system)
			{
				m_System = system;
			}

			public bool enabled
			{
				get { return m_System.m_Settings.sizeOverLifetimeEnabled; }
				set { m_System.m_Settings.sizeOverLifetimeEnabled = value; }
			}

			public MinMaxCurve size
			{
				get { return m_System.m_Settings.sizeOverLifetime; }
				set { m_System.m_Settings.sizeOverLifetime = value; }
			}
		}

		public struct VelocityOverLifetimeModule
		{
			readonly ParticleSystem m_System;

			internal VelocityOverLifetimeModule(ParticleSystem system)
			{
				m_System = system;
			}

			Settings S
			{
				get { return m_System.m_Settings; }
			}

			public bool enabled
			{
				get { return S.velocityOverLifetimeEnabled; }
				set { S.velocityOverLifetimeEnabled = value; }
			}

			public MinMaxCurve x
			{
				get { return S.velocityX; }
				set { S.velocityX = value; }
			}

			public MinMaxCurve y
			{
				get { return S.velocityY; }
				set { S.velocityY = value; }
			}

			public MinMaxCurve z
			{
				get { return S.velocityZ; }
				set { S.velocityZ = value; }
			}
		}

		public struct RotationOverLifetimeModule
		{
			readonly ParticleSystem m_System;

			internal RotationOverLifetimeModule(ParticleSystem system)
			{
				m_System = system;
			}

			public bool enabled
			{
				get { return m_System.m_Settings.rotationOverLifetimeEnabled; }
				set { m_System.m_Settings.rotationOverLifetimeEnabled = value; }
			}

			public MinMaxCurve z
			{
				get { return m_System.m_Settings.angularVelocity; }
				set { m_System.m_Settings.angularVelocity = value; }
			}
		}

		public struct TextureSheetAnimationModule
		{
			readonly ParticleSystem m_System;

			internal TextureSheetAnimationModule(ParticleSystem system)
			{
				m_System = system;
			}

			Settings S
			{
				get { return m_System.m_Settings; }
			}

			public bool enabled
			{
				get { return S.textureSheetEnabled; }
				set { S.textureSheetEnabled = value; }
			}

			public int numTilesX
			{
				get { return S.textureSheetTilesX; }
				set { S.textureSheetTilesX = value; }
			}

			public int numTilesY
			{
				get { return S.textureSheetTilesY; }
				set { S.textureSheetTilesY = value; }
			}

			public MinMaxCurve frameOverTime
			{
				get { return S.textureSheetFrameOverTime; }
				set { S.textureSheetFrameOverTime = value; }
			}
		}

		public struct TrailModule
		{
			readonly ParticleSystem m_System;

			internal TrailModule(ParticleSystem system)
			{
				m_System = system;
			}

			public bool enabled
			{
				get { return m_System.m_Settings.trailsEnabled; }
				set { m_System.m_Settings.trailsEnabled = value; }
			}

			public MinMaxCurve lifetime
			{
				get { return m_System.m_Settings.trailsLifetime; }
				set { m_System.m_Settings.trailsLifetime = value; }
			}
		}
	}

	public sealed class ParticleSystemRenderer : Renderer
	{
		public ParticleSystemRenderMode renderMode;
		public float lengthScale = 2f;
		public float velocityScale;
		public float cameraVelocityScale;
		public float maxParticleSize = 0.5f;
		public float minParticleSize;
		public float sortingFudge;
		Mesh m_Mesh;
		Material m_TrailMaterial;

		public Mesh mesh
		{
			get { return m_Mesh; }
			set { m_Mesh = value; }
		}

		public Material trailMaterial
		{
			get { return m_TrailMaterial; }
			set { m_TrailMaterial = value; }
		}
	}
}
