/*
 * Marks a drop point for one team and form type. Its highlight sprite follows its active state,
 * and any form submitted here is passed to FormManager.
 */
using UnityEngine;

/// <summary>
/// Awake calls FormManager.Instance, so FormManager must have set it already.
/// </summary>
[ExecutionOrderAttributes.ExecuteAfter(typeof(FormManager))]
public class FormSubmitBox : MonoBehaviour
{
	[SerializeField] private SpriteRenderer _activeGraphic;
	[SerializeField] private Team _team;
	[SerializeField] private SubmitType _submitType;

	public bool IsActive { get; private set; }
	public Team Team { get { return _team; } }
	public SubmitType Type { get { return _submitType; } }

	public void Activate()
	{
		_activeGraphic.gameObject.SetActive(true);
		IsActive = true;
	}

	public void Deactivate()
	{
		// The flag is cleared before the sprite is hidden, the reverse of the order in Activate.
		IsActive = false;
		_activeGraphic.gameObject.SetActive(false);
	}
	
	public void Submit(Form form)
	{
		FormManager.Instance.Submit(this, form);
	}

	private void Awake()
	{
		FormManager.Instance.RegisterSubmitBox(this);
	}

	private void OnDestroy()
	{
		// The check avoids calling a manager that has already been destroyed, for example during
		// scene teardown.
		if (FormManager.Instance != null)
		{
			FormManager.Instance.UnregisterSubmitBox(this);
		}
	}
	
	public enum SubmitType
	{
		Department,
		OfficeResupply,
		Interspionage,
		DiplomaticMission,
		Rebudget
	}
}
