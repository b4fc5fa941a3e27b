/*
 * Adds press detection to a Rewired Player that reads the controller elements currently bound to
 * an action, instead of the action's own value. It reports true only on the frame an element goes
 * from released to pressed. The two overloads run the same check, one finding the action by id and
 * one by name. Each stops at the first bound element that fires and skips element types other than
 * axes and buttons.
 */
using Rewired;
using Rewired.Data.Mapping;

public static class ReWiredPlayerExtension
{
    public static bool GetButtonDownRaw(this Player player, int actionId)
    {
        foreach (var inputSource in player.GetCurrentInputSources(actionId))
        {
            var elementId = inputSource.actionElementMap.elementIdentifierId;
            var element = inputSource.controller.GetElementById(elementId);
            if (element is Controller.Axis axis)
            {
                // An axis counts as pressed only when it crosses 0.2 upward this frame. Previous
                // 0.1 with current 0.3 returns true, previous 0.25 with current 0.9 does not, and
                // a negative deflection never fires.
                if (axis.value >= 0.2f && axis.valuePrev < 0.2f)
                {
                    return true;
                }
            }
            else if (element is Controller.Button button)
            {
                // A button fires only on the frame it goes down, not while it is held.
                if (button.value && !button.valuePrev)
                {
                    return true;
                }
            }
        }
        return false;
    }

    public static bool GetButtonDownRaw(this Player player, string actionName)
    {
        foreach (var inputSource in player.GetCurrentInputSources(actionName))
        {
            var elementId = inputSource.actionElementMap.elementIdentifierId;
            var element = inputSource.controller.GetElementById(elementId);
            if (element is Controller.Axis axis)
            {
                if (axis.value >= 0.2f && axis.valuePrev < 0.2f)
                {
                    return true;
                }
            }
            else if (element is Controller.Button button)
            {
                if (button.value && !button.valuePrev)
                {
                    return true;
                }
            }
        }
        return false;
    }
}
