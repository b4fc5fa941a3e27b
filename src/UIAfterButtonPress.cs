/*
 * Called after a button's press was accepted.
 */
public delegate void UIAfterButtonPress(UISelectionButton button);
