/*
 * Layout ids grouped by controller type, so the same number in two nested classes refers to two
 * different layouts.
 */
namespace RewiredConsts {
    public static class Layout {
        public static class CustomController {
			public const int DEFAULT = 0;
        }

        public static class Joystick {
			public const int DEFAULT = 0;
			public const int DEFAULT1 = 1;
			public const int DEFAULT2 = 2;
			public const int DEFAULT3 = 3;
			public const int DEFAULT4 = 4;
			/// <summary>
			/// The joystick custom layout is 6 and the keyboard custom layout is 5, because each
			/// controller type numbers its layouts on its own.
			/// </summary>
			public const int CUSTOM = 6;
        }

        public static class Keyboard {
			public const int DEFAULT = 0;
			public const int PRESET1 = 1;
			public const int PRESET2 = 2;
			public const int PRESET3 = 3;
			public const int PRESET4 = 4;
			public const int CUSTOM = 5;
        }

        public static class Mouse {
			public const int DEFAULT = 0;
        }
    }
}
