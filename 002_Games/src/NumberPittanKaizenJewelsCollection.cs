/*
 * Exposes the jewel objects assigned in the Inspector as the array itself, not a copy.
 */
using Games.NumberPittan;
using UnityEngine;

public class NumberPittanKaizenJewelsCollection : MonoBehaviour
{
    [SerializeField] private GameObject[] jewels;

    public GameObject[] GetJewels()
    {
        return jewels;
    }
}
