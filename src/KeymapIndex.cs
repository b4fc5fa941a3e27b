/*
 * Which of an action's bindings a keybind entry shows and rebinds: the first or the second.
 */
public enum KeymapIndex
{
    Primary = 0,
    Secondary = 1
}
