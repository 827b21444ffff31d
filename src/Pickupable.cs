/*
 * Lets a rigidbody be lifted, carried, thrown or knocked away through a three-state cycle.
 * TryStartPickup moves a Released item to PickingUp and gives it an upward impulse. FixedUpdate
 * then attaches it to the carrier with a FixedJoint once a minimum delay has passed and it has
 * stopped rising. TryLaunch returns it to Released; from PickedUp it also removes the joint and
 * throws it one physics step later. While the item is not Released, reported collisions go to the
 * carrier's callback, and every reported collision also raises CollidedEvent.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[RequireComponent( typeof( Rigidbody ) )]
public class Pickupable : MonoBehaviour
{
	[ SerializeField ]
	float _pickupForce = 1F;

	[ SerializeField ]
	float _pickupMinDelay = 0.1F;

	[ SerializeField ]
	float _minLaunchForce = 1F;

	[ SerializeField ]
	float _maxLaunchForce = 10F;

	[ SerializeField ]
	float _minLaunchTorque;

	[ SerializeField ]
	float _maxLaunchTorque = 10F;

	[ SerializeField ]
	float _relativeVelocityDampFactor = 3F;

	[ SerializeField ]
	float _hitForce = 5f;

	[ SerializeField ]
	bool _canJumpWhileCarried;

	[ SerializeField ]
	[ Range( 90F, -90F ) ]
	float _launchAngle = 45f;

	private Rigidbody _rigidbody;
	private Rigidbody _carrier;

	private FixedJoint _joint;
	private Action<Collision> _carrierOnCollision;

	/// <summary>
	/// Seconds since TryStartPickup, counted in FixedUpdate only while PickingUp.
	/// </summary>
	float _pickupDelayElapsedTime;

	private float _mass;

	private State _state = State.Released;

	private enum State
	{
		PickingUp,
		PickedUp,
		Released
	}

	public bool IsPickupable
	{
		get { return _state == State.Released; }
	}

	public bool CanJumpWhileCarried
	{
		get { return _canJumpWhileCarried; }
	}

	public Rigidbody LastCarrier { get; private set; }

	public event Action<Collision> CollidedEvent;

	void Awake()
	{
		_rigidbody = GetComponent<Rigidbody>();
	}

	/// <summary>
	/// Only a Released item can be taken. The carrier gets collision callbacks until the item is
	/// launched.
	/// </summary>
	public bool TryStartPickup( Rigidbody carrier, Action<Collision> onCollision )
	{
		if ( _state == State.Released )
		{
			_state = State.PickingUp;

			_pickupDelayElapsedTime = 0F;
			LastCarrier = carrier;
			_carrier = carrier;
			_carrierOnCollision = onCollision;

			// The upward impulse starts the lift; the joint is attached later, near the top of
			// this hop.
			_rigidbody.AddForce( Vector3.up * _pickupForce, ForceMode.Impulse );
			return true;
		}
		else
		{
			return false;
		}
	}

	private void FixedUpdate()
	{
		switch ( _state )
		{
			case State.PickingUp:
				{
					_pickupDelayElapsedTime += Time.deltaTime;
					// Without the delay, an item still at rest has zero vertical velocity and
					// could pass the falling check before the upward impulse took effect.
					if ( _pickupDelayElapsedTime > _pickupMinDelay )
					{
						if ( _rigidbody.velocity.y <= 0 )
						{
							CompletePickup();
						}
					}
				}
				break;
		}
	}

	private void CompletePickup()
	{
		ConnectJoint();

		_state = State.PickedUp;
	}

	public void TryLaunch( float launchForceWeight, Vector3 direction, Vector3 relativeVelocity )
	{
		switch ( _state )
		{
			case State.PickingUp:
				{
					// A lift in progress is cancelled: no joint exists yet, so the item is only
					// released.
					_state = State.Released;
				}
				break;
			case State.PickedUp:
				{
					StartCoroutine( DisconnectAndLaunch( launchForceWeight, direction, relativeVelocity ) );
					// The state changes at once, before the coroutine's delayed part runs, so the
					// item is pickupable again immediately.
					_state = State.Released;
				}
				break;
			case State.Released:
				Debug.LogWarning( "Trying to launch already released item" );
				break;
		}
	}

	public void Hit( Vector3 contactPoint )
	{
		switch ( _state )
		{
			case State.PickingUp:
			case State.PickedUp:
				break;
			case State.Released:
				{
					// Pushes the item horizontally away from the contact point and forces an
					// upward component of 1 before scaling; with _hitForce 5 the vertical impulse
					// is 5.
					Vector3 direction = _rigidbody.position - contactPoint;
					direction.y = 1F;
					_rigidbody.AddForceAtPosition( direction * _hitForce, contactPoint, ForceMode.Impulse );
				}
				break;
		}
	}

	private IEnumerator DisconnectAndLaunch( float launchForceWeight, Vector3 direction, Vector3 relativeVelocity )
	{
		DisconnectJoint();
		// Cleared now, so a carrier that picks the item up during the wait below keeps it.
		_carrier = null;
		_carrierOnCollision = null;
		yield return new WaitForFixedUpdate();

		// Mathf.Lerp clamps the weight to 0..1; weight 0.5 gives 1 + 0.5 × 9 = 5.5 with the
		// default forces.
		float launchForce = Mathf.Lerp( _minLaunchForce, _maxLaunchForce, launchForceWeight );
		float launchTorque = Mathf.Lerp( _minLaunchTorque, _maxLaunchTorque, launchForceWeight );

		Vector3 randomTorqueDirection = new Vector3( UnityEngine.Random.Range( -1F, 1F ), UnityEngine.Random.Range( -1F, 1F ), UnityEngine.Random.Range( -1F, 1F ) );

		// The vertical part of the caller's direction is replaced by the angle over 90, so 45
		// gives 0.5 and -90 gives -1. The carrier's velocity is added after division by the damp
		// factor, so 6 / 3 = 2.
		direction.y = _launchAngle / 90F;
		_rigidbody.AddForce( direction * launchForce + relativeVelocity / _relativeVelocityDampFactor, ForceMode.Impulse );
		_rigidbody.AddRelativeTorque( randomTorqueDirection * launchTorque, ForceMode.Impulse );
	}

	private void ConnectJoint()
	{
		_joint = gameObject.AddComponent<FixedJoint>();
		_joint.connectedBody = _carrier;
		// The real mass is saved before it is lowered so that DisconnectJoint can restore it; the
		// two calls must stay paired.
		_mass = _rigidbody.mass;
		_rigidbody.mass = 0.01f;
	}

	private void DisconnectJoint()
	{
		Destroy( _joint );
		_rigidbody.mass = _mass;
	}

	void OnCollisionEnter( Collision collision )
	{
		// The collided object's nearest rigidbody tells whether the contact came from the carrier
		// itself.
		var otherCarrier = collision.gameObject.GetComponentInParent<Rigidbody>();

		switch ( _state )
		{
			case State.PickingUp:
			case State.Released:
				OnCollided( collision );
				break;
			case State.PickedUp:
				// While carried, contacts with the carrier, or with objects that have no
				// rigidbody, are not reported.
				if ( otherCarrier != null && otherCarrier != _carrier )
				{
					OnCollided( collision );
				}
				break;
		}
	}

	void OnCollided( Collision collision )
	{
		switch ( _state )
		{
			case State.PickingUp:
			case State.PickedUp:
				// Both non-released states need a carrier callback; it is cleared on launch.
				_carrierOnCollision( collision );
				break;
			case State.Released:
				break;
		}

		// Raised for every reported collision, including those in the Released state.
		CollidedEvent?.Invoke( collision );
	}
}
