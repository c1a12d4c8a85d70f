using UnityEngine;
using UnityEngine.UI;

public class updateversion : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {
        GetComponent<Text>().text = Application.productName + " " + Application.version;
    }

    // Update is called once per frame
    void Update()
    {
        
    }
}
