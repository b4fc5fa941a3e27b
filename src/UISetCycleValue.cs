/*
 * Writes a new index of a cycle option.
 */
public delegate void UISetCycleValue(int value);
