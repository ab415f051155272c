/*
 * Rocks the object about Y at 50°/s, reversing whenever its rotation quaternion's y passes 0.8 or
 * 0.3.
 */
using UnityEngine;

public class MeshRendererExample : MonoBehaviour {

	private float dir = 1;

	void Update () 
	{
        transform.Rotate(new Vector3(0, dir, 0) * 50.0f * Time.deltaTime);

       
        if (transform.rotation.y > 0.8)
            dir = -1;
        if(transform.rotation.y < 0.3)
            dir = 1;
            
	}
}
