/*
 * Moves a form to this object's position, first creating one from the prefab when no form is
 * given.
 */
using UnityEngine;

public class FormSpawner : MonoBehaviour
{
	[SerializeField] private Form _spawn;

	public void Spawn(Form form)
	{
		form.transform.position = transform.position;
	}

	public void Spawn()
	{
		Form spawn = Instantiate(_spawn);
		Spawn(spawn);
	}
}
