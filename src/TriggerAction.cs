/*
 * Holds a serialized UnityEvent and a MonoBehaviour reference; Start and Update have empty bodies.
 */
using UnityEngine;
using UnityEngine.Events;

public class TriggerAction : MonoBehaviour 
{
	[SerializeField]
	private UnityEvent _types;
	[SerializeField]
	private MonoBehaviour _c;
    
	void Start () 
	{
		
	}
	
	void Update () 
	{
		
	}
}
