/*
 * Asked when a keybind is pressed; false refuses the press.
 */
public delegate bool UIBeforeKeybindPress(UISelectionKeybind keybind);
