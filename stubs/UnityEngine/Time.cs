// Stand-in for Unity's Time: set by StandIn.Frame (1/60 s a frame).
namespace UnityEngine
{
	public static class Time
	{
		public static float deltaTime { get; internal set; }
		public static float time { get; internal set; }
	}
}
