/*
 * Reads the current value of a slider option.
 */
public delegate float UIGetSliderValue();
