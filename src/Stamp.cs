/*
 * Tracks whether a pickupable stamp carries ink and swaps its base material to match. Touching an
 * object tagged "InkPot", by trigger or by collision, inks an uninked stamp. Any collision that
 * its Pickupable reports through CollidedEvent removes the ink. The subscription is made in Start,
 * after Awake has fetched the Pickupable.
 */
using UnityEngine;

[RequireComponent( typeof( Pickupable ) )]
public class Stamp : MonoBehaviour
{
    [SerializeField]
    MeshRenderer _stampBase;

    [SerializeField]
    Material _inked;

    [SerializeField]
    Material _deInked;

    Pickupable _pickupable;

    public bool IsInked
    {
        get;
        private set;
    }

    private void Awake()
    {
        _pickupable = GetComponent<Pickupable>();
    }

    private void Start()
    {
        _pickupable.CollidedEvent += OnCollision;
    }

    void OnCollision( Collision collision )
    {
        if ( IsInked )
        {
            DeInk();
        }
    }

    void ApplyInk()
    {
        _stampBase.material = _inked;
        IsInked = true;
    }

    public void DeInk()
    {
        _stampBase.material = _deInked;
        IsInked = false;
    }
    private void OnTriggerEnter( Collider collider )
    {
        if ( collider.tag == "InkPot" && !IsInked )
        {
            ApplyInk();
        }
    }

    void OnCollisionEnter( Collision collision )
    {
        if ( collision.gameObject.tag == "InkPot" && !IsInked )
        {
            ApplyInk();
        }
    }
}
