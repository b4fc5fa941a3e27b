/*
 * Temporarily changes the default blend of every active Cinemachine brain, then restores it.
 * SetBlend saves each brain's current default and applies the next entry of blendsOnEnter.
 * ReturnBlend puts the saved defaults back two frames later. SetBlend must run first, because it
 * builds the brain list and the saved list, which are paired by position.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Cinemachine;

public class SetpieceMoveCamOnEnable : MonoBehaviour
{
    public List<CinemachineBlendDefinition> blendsOnEnter = new List<CinemachineBlendDefinition>();
    int blendsIndex;
    List<CinemachineBrain> brains = new List<CinemachineBrain>();
    List<CinemachineBlendDefinition> blendsOnExit;
    List<CameraOperator> operators = new List<CameraOperator>();

    private void Update()
    {
    }

    public void SetBlend()
    {
        FindBrains();

        blendsOnExit = new List<CinemachineBlendDefinition>();
        for (int i = 0; i < brains.Count; i++)
        {
            blendsOnExit.Add(brains[i].m_DefaultBlend);

            //Set a blend based on index
            brains[i].m_DefaultBlend = blendsOnEnter[blendsIndex];
        }

        //Debug: Check for set blends
        CinemachineBlendDefinition blend = blendsOnEnter[blendsIndex];
        Debug.Log("Blends have been set to: " + blend.m_Style);


        // The index advances and then sticks on the last entry: with three entries, successive
        // calls apply entries 0, 1, 2, 2, 2. blendsOnEnter therefore needs at least one entry.
        blendsIndex = Mathf.Clamp(blendsIndex + 1, 0, blendsOnEnter.Count - 1);
    }

    //Object must be in an enabled state for brains to be found during list set-up
    void FindBrains()
    {
        brains = new List<CinemachineBrain>();

        // FindObjectsOfType skips inactive objects, so brains on disabled cameras are neither
        // changed nor restored.
        CinemachineBrain[] allBrains = FindObjectsOfType<CinemachineBrain>();
        foreach (CinemachineBrain brain in allBrains)
        {
            brains.Add(brain);
        }
    }

    void FindOperators()
    {
        operators = new List<CameraOperator>();

        CameraOperator[] allOps = FindObjectsOfType<CameraOperator>();
        foreach (CameraOperator op in allOps)
        {
            operators.Add(op);
        }    
    }

    public void ReturnBlend()
    {
        StartCoroutine(DelayFinish());
    }

    IEnumerator DelayFinish()
    {
        // Restoring waits until the end of the next frame, so camera changes made in this frame
        // and the next still use the entry blend.
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();

        for (int i = 0; i < brains.Count; i++)
        {
            brains[i].m_DefaultBlend = blendsOnExit[i];
        }
    }
}
