using UnityEngine;

public class rotatewaiticon : MonoBehaviour
{
	// Start is called before the first frame update
	void Start()
	{
		
	}

	// Update is called once per frame
	void Update()
	{
		
	}

	void FixedUpdate()
	{
		transform.Rotate(new Vector3(0, 0, -1));
	}
}
