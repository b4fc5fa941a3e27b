namespace InGameCutsceneStuff
{
	// handling for when you don't have unity 2021+
	public static class DebugC
	{
		public static void Log(string log) { }
		public static void Warning(string log) { }
		public static void Error(string log) { }
	}
}
