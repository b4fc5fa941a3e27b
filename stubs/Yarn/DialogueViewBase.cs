// Stand-in for Yarn Spinner's Unity integration: the base of the components a DialogueRunner
// presents lines and options on.
using System;
using UnityEngine;

namespace Yarn.Unity
{
    public abstract class DialogueViewBase : MonoBehaviour
    {
        /// <summary>Set by the runner while it runs a dialogue on this view.</summary>
        internal Action onReadyForNextLine;

        public virtual void DialogueStarted()
        {
        }

        public virtual void DialogueComplete()
        {
        }

        /// <summary>Present the line; call onDialogueLineFinished once it is fully shown.</summary>
        public virtual void RunLine(LocalizedLine dialogueLine, Action onDialogueLineFinished)
        {
            onDialogueLineFinished();
        }

        /// <summary>Another view asked to move on before this one finished presenting the line.</summary>
        public virtual void InterruptLine(LocalizedLine dialogueLine, Action onDialogueLineFinished)
        {
            onDialogueLineFinished();
        }

        public virtual void DismissLine(Action onDismissalComplete)
        {
            onDismissalComplete();
        }

        /// <summary>Show the options; call onOptionSelected with the chosen option's DialogueOptionID.</summary>
        public virtual void RunOptions(DialogueOption[] dialogueOptions, Action<int> onOptionSelected)
        {
        }

        public virtual void OnLineStatusChanged(LocalizedLine dialogueLine)
        {
        }

        /// <summary>Asks the runner to dismiss the current line and go on.</summary>
        public void ReadyForNextLine()
        {
            onReadyForNextLine?.Invoke();
        }
    }
}
