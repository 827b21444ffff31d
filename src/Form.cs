/*
 * Turns a pickupable object into a form that an inked stamp marks and an active submit box
 * accepts. A trigger contact with an inked Stamp swaps in the stamped material. A collision with
 * an active FormSubmitBox remembers that box. Once the form is both stamped and in a box, in
 * either order, a timer starts. Update advances the timer and hands the form to the box after the
 * submit duration. Leaving the box clears it, which pauses the handoff. Reset restores the
 * unstamped look and clears the submit state.
 */
using UnityEngine;

[RequireComponent(typeof(Pickupable))]
public class Form : MonoBehaviour
{
    public bool IsStamped { get; private set; }

    [SerializeField] private Material _unstamped;
    [SerializeField] private Material _stamped;
    [SerializeField] private MeshRenderer _form;
    [SerializeField] private float _submitDuration = 2f;

    private FormSubmitBox _inSubmitBox;
    private Pickupable _pickupable;
    private bool _isSubmitting;
    private float _submitElapsedTime = int.MinValue;

    private void Awake()
    {
        _pickupable = GetComponent<Pickupable>();
    }

    private void OnTriggerEnter(Collider trigger)
    {
        var stampable = trigger.GetComponentInParent<Stamp>();
        if (stampable != null && !IsStamped && stampable.IsInked)
        {
            SetStamped();
        }
    }

    private void OnCollisionEnter(Collision collision)
    {
        var formSubmit = collision.gameObject.GetComponentInParent<FormSubmitBox>();
        if (formSubmit != null && formSubmit.IsActive)
        {
            _inSubmitBox = formSubmit;
            if (IsStamped)
            {
                StartSubmit(formSubmit);
            }
        }
    }

    private void StartSubmit(FormSubmitBox formSubmit)
    {
        _submitElapsedTime = 0;
        _isSubmitting = true;
    }

    private void Update()
    {
        if (_isSubmitting && _inSubmitBox != null)
        {
            _submitElapsedTime += Time.deltaTime;
            // The test is strictly greater: with the default of 2 seconds, a timer that lands on
            // exactly 2.0 waits one more frame.
            if (_submitElapsedTime > _submitDuration)
            {
                _inSubmitBox.Submit(this);
            }
        }
    }

    private void OnCollisionExit(Collision collision)
    {
        var formSubmit = collision.gameObject.GetComponentInParent<FormSubmitBox>();
        if (formSubmit != null && formSubmit == _inSubmitBox)
        {
            _inSubmitBox = null;
        }
    }

    private void SetStamped()
    {
        IsStamped = true;
        _form.material = _stamped;
        // Handles a form stamped while it already rests in a box, which starts the timer at once.
        if (_inSubmitBox)
        {
            StartSubmit(_inSubmitBox);
        }
    }

    private void SetUnstamped()
    {
        _form.material = _unstamped;
        IsStamped = false;
    }

    public void Reset()
    {
        SetUnstamped();
        _isSubmitting = false;
        _inSubmitBox = null;
    }
}
