/*
 * Runs the quick-time events of a setpiece through the shared Setpiece state. RhythmCommand, on a
 * hold command in lane 1, settles the current QTE's outcome if still open and starts the next,
 * taking its length and input mode from the command. Update counts the window down, records
 * presses inside it and fires the outcome once the window runs out. Execution order -1 lets it set
 * the press flags before the gameplay and UI scripts read them.
 */
using System;
using Rewired;
using UnityEngine;
using UnityEngine.Serialization;

namespace Rhythm
{
    [DefaultExecutionOrder(-1)]
    public class SetpieceQTEController : MonoBehaviour
    {
        public Setpiece setpiece;
        public RhythmController rhythmController;
        
        public void RhythmCommand(CommandInfo Info, GameObject Object)
        {
            if (Info.lane == 1 && Info.hold)
            {
                int index = GetTriggerIndexByQTEIndex(setpiece.qteIndex);
                if (index >= 0 && !setpiece.qteTriggers[index].wasCalled)
                {
                    // A hit Timed QTE already fired onSuccess on the press and set wasCalled, so
                    // only a hit Repeated QTE succeeds here; an unhit QTE fails.
                    if (setpiece.wasQteSuccessfullyHit && setpiece.qteInputMode == SetpieceQTEInputMode.Repeated)
                    {
                        Debug.Log("QTE " + setpiece.qteIndex + " SUCCESS");
                        setpiece.qteTriggers[index].onSuccess?.Invoke();
                    }
                    else if (!setpiece.wasQteSuccessfullyHit)
                    {
                        Debug.Log("QTE " + setpiece.qteIndex + " FAIL");
                        setpiece.qteTriggers[index].onFail?.Invoke();
                    }
                    setpiece.qteTriggers[index].wasCalled = true;
                }
                
                // Command times are milliseconds: start 1000 and end 2500 give a 1.5 s window.
                setpiece.qteTime = (Info.end - Info.start) * 0.001f;
                setpiece.qteInputMode = Info.finish ? SetpieceQTEInputMode.Repeated : SetpieceQTEInputMode.Timed;
                setpiece.wasQteSuccessfullyHit = false;
                setpiece.isInQteAndInputIsPressed = false;
                // Starts from -1, so the first command opens QTE 0.
                setpiece.qteIndex += 1;
                
                int nextIndex = GetTriggerIndexByQTEIndex(setpiece.qteIndex);
                if (nextIndex >= 0)
                    setpiece.qteTriggers[nextIndex].onStart.Invoke();
            }
        }

        void Start()
        {
            // A negative timer means no window is open, so presses before the first command count
            // for nothing.
            setpiece.qteTime = -1.0f;
            setpiece.qteIndex = -1;
            
            setpiece.wasQteSuccessfullyHit = false;
            setpiece.isInQteAndInputIsPressed = false;
        }

        void Update()
        {
            // Runs before the readiness check so the window keeps closing even without input.
            setpiece.qteTime -= Time.deltaTime;
            if (!ReInput.isReady)
                return;
            Player p = ReInput.players.GetPlayer(0);
            
            int index = GetTriggerIndexByQTEIndex(setpiece.qteIndex);
            if (p.GetButtonDownRaw("Top") || p.GetButtonDownRaw("Low"))
            {
                if (setpiece.qteTime >= 0.0f)
                {
                    // In a Timed QTE only the first press counts; in a Repeated one every press
                    // sets the pressed flag again, which drives the UI pulse.
                    if (!setpiece.wasQteSuccessfullyHit || setpiece.qteInputMode == SetpieceQTEInputMode.Repeated)
                    {
                        setpiece.wasQteSuccessfullyHit = true;
                        setpiece.isInQteAndInputIsPressed = true;
                        // Timed success fires on the press and marks the trigger called, so the
                        // timeout check below skips it.
                        if (setpiece.qteInputMode == SetpieceQTEInputMode.Timed && index >= 0)
                        {
                            Debug.Log("QTE " + setpiece.qteIndex + " SUCCESS");
                            setpiece.qteTriggers[index].onSuccess?.Invoke();
                            setpiece.qteTriggers[index].wasCalled = true;
                        }
                    }
                }
            }

            // When the window runs out, the outcome fires once, guarded by wasCalled.
            if (setpiece.qteTime < 0.0f && index >= 0 && !setpiece.qteTriggers[index].wasCalled)
            {
                if (setpiece.wasQteSuccessfullyHit && setpiece.qteInputMode == SetpieceQTEInputMode.Repeated)
                {
                    Debug.Log("QTE " + setpiece.qteIndex + " SUCCESS");
                    setpiece.qteTriggers[index].onSuccess?.Invoke();
                }
                else if (!setpiece.wasQteSuccessfullyHit)
                {
                    Debug.Log("QTE " + setpiece.qteIndex + " FAIL");
                    setpiece.qteTriggers[index].onFail?.Invoke();
                }
                setpiece.qteTriggers[index].wasCalled = true;
            }
        }

        public int GetTriggerIndexByQTEIndex(int Index)
        {
            for (int i = 0; i < setpiece.qteTriggers.Length; ++i)
                if (setpiece.qteTriggers[i].index == Index)
                    return i;
            return -1;
        }
    }
}
