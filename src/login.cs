using UnityEngine;

public class login : MonoBehaviour
{
    // set at sign-in: the signed-in user and the owner he acts for
    public static int loginowner;
    public static int loginid;
}
