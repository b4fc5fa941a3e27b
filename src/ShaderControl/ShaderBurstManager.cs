/*
 * A ShaderManager subclass whose only addition is its own empty OdinCopy method.
 */
using UnityEngine;
using Minigames;

namespace ShaderControl
{
    public class ShaderBurstManager : ShaderManager
    {
        #region OdinMethods

        void OdinCopy()
        {
        }

        #endregion
    }
}
