namespace Interactables
{
    // the kinds of interactable that LevelManager.InteractTransition plays a transition for
    public enum Type
    {
        PatternFindX
    }
}
