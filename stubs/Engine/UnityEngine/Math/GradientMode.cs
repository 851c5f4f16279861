// Stand-in for the Unity engine: UnityEngine.GradientMode.
namespace UnityEngine
{
	public enum GradientMode
	{
		Blend = 0,
		Fixed = 1
	}
}
