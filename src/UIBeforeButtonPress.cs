/*
 * Asked when a button is pressed; false refuses the press.
 */
public delegate bool UIBeforeButtonPress(UISelectionButton button);
