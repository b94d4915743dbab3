/*
 * Declares an empty MonoBehaviour component with no fields or methods of its own.
 */
using UnityEngine;


namespace Games.OneStrokeProgramming
{
    public class OneStrokeProgrammingCoroutineObject : MonoBehaviour
    {
        
    }
}
