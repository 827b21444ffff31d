/*
 * Holds inspector references for an actor's name, favour count and transfer controls; it has no
 * behaviour.
 */
using UnityEngine;
using UnityEngine.UI;

namespace SUGAR.UI
{
	public class ActorOverview : MonoBehaviour
	{
		[SerializeField] private Text _actorName;
		[SerializeField] private Text _favoursAmount;
		[SerializeField] private InputField _favoursTransferAmount;
		[SerializeField] private Button _favoursTransferButton;
	}
}
