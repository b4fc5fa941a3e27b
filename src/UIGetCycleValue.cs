/*
 * Reads the current index of a cycle option.
 */
public delegate int UIGetCycleValue();
