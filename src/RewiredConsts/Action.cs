/*
 * Integer action ids for the Rewired input system. Each constant carries a
 * Rewired.Dev.ActionIdFieldInfo attribute that gives its category and a friendly name, and every
 * entry here is in the Default category. A value names an action only by its number, so it has to
 * match the id of the action set up in Rewired. The numbers do not follow declaration order and
 * skip values such as 3, 5 and 13, so never work out an id from where it sits in this class.
 */
namespace RewiredConsts {
    public static class Action {
			
		/// <summary>
		/// Horizontal and Vertical use ids 0 and 1, the lowest ids in the class.
		/// </summary>
		[Rewired.Dev.ActionIdFieldInfo(categoryName = "Default", friendlyName = "Horizontal")]
		public const int HORIZONTAL = 0;

		[Rewired.Dev.ActionIdFieldInfo(categoryName = "Default", friendlyName = "Vertical")]
		public const int VERTICAL = 1;

		[Rewired.Dev.ActionIdFieldInfo(categoryName = "Default", friendlyName = "Jump")]
		public const int JUMP = 8;

		[Rewired.Dev.ActionIdFieldInfo(categoryName = "Default", friendlyName = "Interact")]
		public const int INTERACT = 9;

		[Rewired.Dev.ActionIdFieldInfo(categoryName = "Default", friendlyName = "Interact")]
		public const int INTERACT2 = 22;

		[Rewired.Dev.ActionIdFieldInfo(categoryName = "Default", friendlyName = "Interact Left")]
		public const int INTERACT_LEFT = 10;

		[Rewired.Dev.ActionIdFieldInfo(categoryName = "Default", friendlyName = "Interact Left2")]
		public const int INTERACT_LEFT2 = 20;

		[Rewired.Dev.ActionIdFieldInfo(categoryName = "Default", friendlyName = "Interact Right")]
		public const int INTERACT_RIGHT = 11;

		[Rewired.Dev.ActionIdFieldInfo(categoryName = "Default", friendlyName = "Interact Right2")]
		public const int INTERACT_RIGHT2 = 21;

		[Rewired.Dev.ActionIdFieldInfo(categoryName = "Default", friendlyName = "Cancel")]
		public const int CANCEL = 12;

		[Rewired.Dev.ActionIdFieldInfo(categoryName = "Default", friendlyName = "Back")]
		public const int BACK = 14;

		[Rewired.Dev.ActionIdFieldInfo(categoryName = "Default", friendlyName = "Crouch")]
		public const int CROUCH = 15;

		/// <summary>
		/// Crouch (15) and Sprint (16) each have a separate toggle action, ids 27 and 28, so held
		/// input and toggled input are read as distinct actions.
		/// </summary>
		[Rewired.Dev.ActionIdFieldInfo(categoryName = "Default", friendlyName = "Toggle Crouch")]
		public const int TOGGLE_CROUCH = 27;

		[Rewired.Dev.ActionIdFieldInfo(categoryName = "Default", friendlyName = "Sprint")]
		public const int SPRINT = 16;

		[Rewired.Dev.ActionIdFieldInfo(categoryName = "Default", friendlyName = "Toggle Sprint")]
		public const int TOGGLE_SPRINT = 28;

		[Rewired.Dev.ActionIdFieldInfo(categoryName = "Default", friendlyName = "Quests")]
		public const int QUESTS = 19;

		[Rewired.Dev.ActionIdFieldInfo(categoryName = "Default", friendlyName = "Action0")]
		public const int MENU_PREV = 17;

		[Rewired.Dev.ActionIdFieldInfo(categoryName = "Default", friendlyName = "Action0")]
		public const int MENU_NEXT = 18;

		[Rewired.Dev.ActionIdFieldInfo(categoryName = "Default", friendlyName = "Top")]
		public const int TOP = 2;

		[Rewired.Dev.ActionIdFieldInfo(categoryName = "Default", friendlyName = "Low")]
		public const int LOW = 4;

        /// <summary>
        /// The look axes (23, 24) have ids separate from the raw mouse axes (25, 26).
        /// </summary>
        [Rewired.Dev.ActionIdFieldInfo(categoryName = "Default", friendlyName = "Horizontal Look")]
		public const int HORIZONTAL_LOOK = 23;

		[Rewired.Dev.ActionIdFieldInfo(categoryName = "Default", friendlyName = "Vertical Look")]
		public const int VERTICAL_LOOK = 24;

		[Rewired.Dev.ActionIdFieldInfo(categoryName = "Default", friendlyName = "MouseX")]
		public const int MOUSEX = 25;

		[Rewired.Dev.ActionIdFieldInfo(categoryName = "Default", friendlyName = "MouseY")]
		public const int MOUSEY = 26;
    }
}
