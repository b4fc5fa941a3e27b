/*
 * Called after a keybind's press was accepted, before rebinding starts.
 */
public delegate void UIAfterKeybindPress(UISelectionKeybind keybind);
