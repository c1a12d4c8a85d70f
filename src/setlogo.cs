using UnityEngine;

public class setlogo : MonoBehaviour
{
    public GameObject logodreamticket;
    public GameObject logotask;

    // Start is called before the first frame update
    void Start()
    {
    }

    // Update is called once per frame
    void Update()
    {
    }
}
