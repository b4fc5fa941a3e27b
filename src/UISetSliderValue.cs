/*
 * Writes a new value of a slider option.
 */
public delegate void UISetSliderValue(float value);
