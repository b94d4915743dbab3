/*
 * Each entry into this state machine sets the Animator's Pattern integer to 0, 1 or 2 at random.
 */
using UnityEngine;

public class RandomPattern : StateMachineBehaviour
{
    public override void OnStateMachineEnter(Animator animator, int stateMachinePathHash)
    {
        int RandomNumber = Random.Range(0, 3);
        animator.SetInteger("Pattern", RandomNumber);
    }
}
