/*
 * Contract for objects that are switched on or off by one Toggle call that takes the new state.
 */
namespace QTE
{
    public interface IQTEToggle
    {
        void Toggle(bool active);
    }
}
