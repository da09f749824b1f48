using UnityEngine;

/// <summary>
/// Holds no state and does nothing each frame.
/// </summary>
public class EnvironmentalFlail : MonoBehaviour
{
	void Start ()
    {
	}
	
	// Update is called once per frame
	void Update ()
    {
	}
}
