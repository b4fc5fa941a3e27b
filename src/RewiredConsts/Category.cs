/*
 * Action category ids: DEFAULT 0, RHYTHM 1, CONSTANT 2. Every action in Action uses the Default
 * category.
 */
namespace RewiredConsts {
    public static class Category {
		public const int DEFAULT = 0;
		public const int RHYTHM = 1;
		public const int CONSTANT = 2;
    }
}
