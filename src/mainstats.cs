/*
 * Holds one shared text, sendsmserror, which starts empty.
 */
using UnityEngine;

public class mainstats : MonoBehaviour
{
    public static string sendsmserror = "";
}
