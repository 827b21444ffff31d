/*
 * Drives a player rigidbody through four states from named inputs: Moving, Jumping, FallingOver
 * and AwaitingGetUp. Update reads input, runs the power slider while Interact is held, and stores
 * at most one pending action. FixedUpdate carries out that action, applies movement and rotation,
 * and then clears it. Ground contacts are tracked from collision callbacks and decide whether
 * jumping and picking up are allowed. Fast impacts with the pickupable or obstructable layers,
 * including impacts reported by a carried item, knock the player over and drop the item; after a
 * timeout the player waits for movement input to stand up.
 */
using System.Collections.Generic;
using UnityEngine;
using Player.Input;
using System;
using System.Linq;
using UnityEngine.UI;

namespace Player
{
	[ RequireComponent( typeof( PlayerInput ) ) ]
	[ RequireComponent( typeof( Rigidbody ) ) ]
	public class PlayerController : MonoBehaviour
	{
		public enum State
		{
			Moving,
			Jumping,
			FallingOver,
			AwaitingGetUp,
		}

		State _state;

		public PlayerController.State CurrentState { get { return _state; } }

		public Team Team { get; private set; }

		public bool IsCarryingItem { get { return _pickedUpItem != null; } }

		/// <summary>
		/// Grounded needs at least one ground contact and the player's up axis within the slope
		/// angle of world up, as measured by DotDifferenceInDegrees.
		/// </summary>
		private bool IsGrounded { get { return _groundItems.Any() && DotDifferenceInDegrees( transform.up, Vector3.up ) < _groundSlopeAngle; } }

		[ SerializeField ]
		float _startSpeed = 1F;

		[ SerializeField ]
		float _maxSpeed = 5F;

		[ SerializeField ]
		float _accelerationIncrease = 5F;

		[ SerializeField ]
		float _accelerationDirectionChangeReset = 45F;

		[ SerializeField ]
		float _rotationSpeed = 360F;

		[ SerializeField ]
		float _minInput = 0.1f;

		[ SerializeField ]
		float _fallOverSpeedThreshold = 3F;

		[ SerializeField ]
		float _powerSliderShowDelay = 0.5f;

		[ SerializeField ]
		float _powerSliderFillDuration = 2F;

		[ SerializeField ]
		Slider _powerSlider;

		[ SerializeField ]
		float _jumpForce = 5F;

		[ SerializeField ]
		float _falloverForce = 5F;

		[ SerializeField ]
		float _fallOverDuration = 3F;

		[ SerializeField ]
		float _groundSlopeAngle = 35F;

		[ SerializeField ]
		Transform _hands;

		[ SerializeField ]
		DetectionArea _pickupArea;

		/// <summary>
		/// Holds one entry per ground-like contact, so a collider can appear several times.
		/// </summary>
		readonly List<Collider> _groundItems = new List<Collider>();

		[ SerializeField ]
		Material _teamAMaterial;

		[ SerializeField ]
		Material _teamBMaterial;

		[ SerializeField ]
		Text _nameText;

		[ SerializeField ]
		int _nameMaxLength = 10;

		Rigidbody _rigidBody;

		int _pickupableLayer;
		int _obstructableLayer;

		PlayerInput _playerInput;
		Vector3 _moveDirection;
		Vector3 _previousMoveDirection;
		float _currentSpeed;

		float _fallOverElapsedTime = int.MaxValue;
		float _powerSliderShowDelayElapsedTime;

		Pickupable _pickedUpItem;

		/// <summary>
		/// Written in Update, then consumed and cleared at the end of each FixedUpdate. A later
		/// assignment before that replaces an earlier one: releasing Interact in the same frame as
		/// pressing Jump keeps only the pickup or launch.
		/// </summary>
		private PlayerAction _pendingAction;

		public abstract class PlayerAction
		{
		}

		public class PickupAction : PlayerAction
		{
		}

		public class JumpAction : PlayerAction
		{
		}

		public class LaunchAction : PlayerAction
		{
			public float Force { get; set; }
		}

		public void SetTeam( Team team )
		{
			var material = team == Team.A ? _teamAMaterial : _teamBMaterial;

			foreach ( var meshRenderer in GetComponentsInChildren<MeshRenderer>() )
			{
				meshRenderer.material = material;
			}

			_nameText.color = material.color;

			Team = team;
		}

		public void SetName( string playerName )
		{
			// Truncates to the maximum length, so a 13-character name keeps its first 10
			// characters; a null name sets null text.
			_nameText.text = playerName?.Substring( 0, Math.Min( _nameMaxLength, playerName.Length ) );
		}

		void Awake()
		{
			_rigidBody = GetComponent<Rigidbody>();
			_playerInput = GetComponent<PlayerInput>();

			_pickupableLayer = LayerMask.NameToLayer( "Pickupable" );
			_obstructableLayer = LayerMask.NameToLayer( "Obstructable" );
		}

		void Start()
		{
			_powerSlider.gameObject.SetActive( false );
		}

		void Update()
		{
			switch ( _state )
			{
				case State.Moving:
					_previousMoveDirection = _moveDirection;
					_moveDirection = GetMovement();

					// Jump is queued only when empty-handed or when the carried item allows it;
					// grounding is checked later in TryJump.
					if ( _playerInput.GetAction( "Jump" ).State == ActionInput.States.Start )
					{
						if ( !IsCarryingItem || _pickedUpItem.CanJumpWhileCarried )
						{
							_pendingAction = new JumpAction();
						}
					}

					if ( _playerInput.GetAction( "Interact" ).State == ActionInput.States.Start )
					{
						if ( IsCarryingItem )
						{
							StartPowerSlider();
						}
					}
					else if ( _playerInput.GetAction( "Interact" ).State == ActionInput.States.Continue )
					{
						if ( IsCarryingItem )
						{
							UpdatePowerSlider();
						}
					}
					else if ( _playerInput.GetAction( "Interact" ).State == ActionInput.States.End )
					{
						if ( IsCarryingItem )
						{
							_pendingAction = new LaunchAction { Force = _powerSlider.value };
						}
						else
						{
							_pendingAction = new PickupAction();
						}
					}
					break;
				case State.Jumping:

					_previousMoveDirection = _moveDirection;
					_moveDirection = GetMovement();

					if ( _playerInput.GetAction( "Interact" ).State == ActionInput.States.Start )
					{
						if ( IsCarryingItem )
						{
							StartPowerSlider();
						}
					}
					else if ( _playerInput.GetAction( "Interact" ).State == ActionInput.States.Continue )
					{
						if ( IsCarryingItem )
						{
							UpdatePowerSlider();
						}
					}
					else if ( _playerInput.GetAction( "Interact" ).State == ActionInput.States.End && IsCarryingItem )
					{
						_pendingAction = new LaunchAction { Force = _powerSlider.value };
					}

					break;
				case State.FallingOver:
					{
						// Counts up from the 0 set in FallOver; after the duration the player
						// waits for movement input before moving again.
						_fallOverElapsedTime += Time.deltaTime;

						if ( _fallOverElapsedTime > _fallOverDuration )
						{
							ChangeState( State.AwaitingGetUp );
						}
					}
					break;
				case State.AwaitingGetUp:
					{
						_previousMoveDirection = _moveDirection;
						_moveDirection = GetMovement();

						if ( _moveDirection.magnitude > 0 )
						{
							ChangeState( State.Moving );
						}
					}
					break;
			}
		}

		void UpdatePowerSlider()
		{
			_powerSliderShowDelayElapsedTime += Time.deltaTime;
			if ( _powerSliderShowDelay < _powerSliderShowDelayElapsedTime )
			{
				if ( !_powerSlider.gameObject.activeSelf )
				{
					ActivatePowerSlider();
				}

				// The slider follows a triangle wave over elapsed time, which includes the show
				// delay. With a 2 s fill, at 1 s the value has risen to 0.5; at 3 s cycle 1 is
				// falling, time is 1 and the value is 1 - 0.5 = 0.5; when first shown just past
				// 0.5 s it reads about 0.25.
				int cycleIndex = Mathf.FloorToInt( _powerSliderShowDelayElapsedTime / _powerSliderFillDuration );
				bool isRising = cycleIndex % 2 == 0;
				float time = _powerSliderShowDelayElapsedTime - _powerSliderFillDuration * cycleIndex;
				float t = time / _powerSliderFillDuration;
				_powerSlider.value = isRising ? t : 1 - t;
			}
		}

		private void StartPowerSlider()
		{
			_powerSlider.value = 0;
			_powerSliderShowDelayElapsedTime = 0;
		}

		private bool TryJump()
		{
			if ( IsGrounded )
			{
				// The jump impulse carries the current horizontal speed. It is computed before
				// ChangeState, which resets speed on leaving Moving.
				Vector3 jump = _moveDirection * _currentSpeed;
				jump.y = 1 * _jumpForce;

				_rigidBody.AddForce( jump, ForceMode.Impulse );

				ChangeState( State.Jumping );

				return true;
			}
			else
			{
				return false;
			}
		}

		private void LaunchCarriedItem( float power )
		{
			var direction = _rigidBody.transform.forward;
			var velocity = _moveDirection * _currentSpeed;

			// The current planar velocity is handed over, so the throw includes the player's own
			// motion.
			_pickedUpItem.TryLaunch( power, direction, velocity );

			_pickedUpItem = null;

			DeactivatePowerSlider();
		}

		private void ActivatePowerSlider()
		{
			_powerSlider.gameObject.SetActive( true );
		}

		private void DeactivatePowerSlider()
		{
			_powerSlider.gameObject.SetActive( false );
		}

		/// <summary>
		/// Among Released items on the pickupable layer inside the pickup area, picks the one
		/// nearest the hands and skips any item the player is standing on; works only when
		/// grounded.
		/// </summary>
		bool TryPickupItem()
		{
			if ( !IsGrounded )
			{
				return false;
			}

			Pickupable pickupable = null;
			var distance = 0F;

			var groundedPickupables = _groundItems.Select( g => g.GetComponentInParent<Pickupable>() ).ToList();

			foreach ( var item in _pickupArea.CurrentItems )
			{
				if ( item.gameObject.layer == _pickupableLayer )
				{
					var newPickupable = item.GetComponentInParent<Pickupable>();
					if ( newPickupable.IsPickupable && !groundedPickupables.Contains( newPickupable ) )
					{
						var d = Vector3.Distance( newPickupable.transform.position, _hands.position );
						if ( pickupable == null || d < distance )
						{
							pickupable = newPickupable;
							distance = d;
						}
					}
				}
			}

			// The item gets OnExternalCollision as its callback, so its impacts while carried can
			// knock this player over.
			if ( pickupable != null && pickupable.TryStartPickup( _rigidBody, OnExternalCollision ) )
			{
				_pickedUpItem = pickupable;

				return true;
			}

			return false;
		}

		Vector3 GetMovement()
		{
			var axes = _playerInput.GetAxes( "Movement" ).Axes;
			// Applies a per-axis dead zone: with _minInput 0.1, input (0.05, 0.8) becomes (0, 0,
			// 0.8), and the vertical input axis maps to world z.
			return new Vector3( Mathf.Abs( axes.x ) > _minInput ? axes.x : 0F, 0F, Mathf.Abs( axes.y ) > _minInput ? axes.y : 0F );
		}

		void FixedUpdate()
		{
			switch ( _state )
			{
				case State.Moving:

					if ( _pendingAction is PickupAction )
					{
						TryPickupItem();
					}

					if ( _pendingAction is LaunchAction launch )
					{
						LaunchCarriedItem( launch.Force );
					}

					if ( _pendingAction is JumpAction )
					{
						TryJump();
					}

					if ( _moveDirection.magnitude > 0 )
					{
						// A turn smaller than the reset angle since the previous Update keeps
						// accelerating; a sharper turn drops back to the start speed.
						if ( DotDifferenceInDegrees( _moveDirection, _previousMoveDirection ) < _accelerationDirectionChangeReset )
						{
							AccelerateSpeed( Time.deltaTime );
						}
						else
						{
							ResetAcceleration();
						}

						var movePosition = _rigidBody.position + _moveDirection * _currentSpeed * Time.deltaTime;
						_rigidBody.MovePosition( movePosition );

						var targetRotation = GetTargetRotation( _rigidBody.rotation, _moveDirection, _rotationSpeed * Time.deltaTime );
						_rigidBody.MoveRotation( targetRotation );
					}
					else
					{
						ResetAcceleration();
					}

					break;
				case State.FallingOver:

					break;
				case State.Jumping:

					if ( _pendingAction is LaunchAction airLaunch )
					{
						LaunchCarriedItem( airLaunch.Force );
					}

					if ( _moveDirection.magnitude > 0 )
					{
						var jumpRotation = GetTargetRotation( _rigidBody.rotation, _moveDirection, _rotationSpeed * Time.deltaTime );
						_rigidBody.MoveRotation( jumpRotation );
					}

					break;
			}

			_pendingAction = null;
		}

		private void AccelerateSpeed( float deltaTime )
		{
			// Speed grows linearly and is capped: 1 + 5 × 0.02 = 1.1 after one 0.02 s physics step
			// with default settings.
			_currentSpeed = Mathf.Min( _currentSpeed + _accelerationIncrease * deltaTime, _maxSpeed );
		}

		/// <summary>
		/// Maps the dot product linearly onto 0..180 rather than taking an arc cosine. For unit
		/// vectors, dot 1 gives 0, 0 gives 90 and -1 gives 180, while 0.5 gives 45 where the true
		/// angle is 60.
		/// </summary>
		public static float DotDifferenceInDegrees( Vector3 a, Vector3 b )
		{
			return 180F - ( 90F * ( 1F + Vector3.Dot( a, b ) ) );
		}

		void ResetAcceleration()
		{
			_currentSpeed = _startSpeed;
		}

		private Quaternion GetTargetRotation( Quaternion currentRotation, Vector3 direction, float amount )
		{
			var targetRotation = Quaternion.LookRotation( _moveDirection, Vector3.up );
			return Quaternion.RotateTowards( currentRotation, targetRotation, amount );
		}

		void OnExternalCollision( Collision pickupableCollision )
		{
			if ( ShouldFallOver( pickupableCollision ) )
			{
				FallOver( pickupableCollision );
			}
		}

		void OnCollisionEnter( Collision collision )
		{
			var impactedWall = false;
			foreach ( var contact in collision.contacts )
			{
				// A contact whose normal lies within the slope angle of up counts as ground; any
				// other contact counts as a wall hit.
				float dot = DotDifferenceInDegrees( contact.normal, Vector3.up );
				if ( dot < _groundSlopeAngle )
				{
					_groundItems.Add( collision.collider );
				}
				else
				{
					impactedWall = true;
				}
			}

			switch ( _state )
			{
				case State.Moving:
					if ( impactedWall && ShouldFallOver( collision ) )
					{
						FallOver( collision );
					}
					break;
				case State.FallingOver:
					break;
				case State.Jumping:
					// Landing ends the jump once a ground contact exists and the player is
					// upright.
					if ( IsGrounded )
					{
						ChangeState( State.Moving );
					}
					break;
			}
		}

		void OnCollisionExit( Collision collision )
		{
			// Removes every entry of the collider, as one was added per ground contact.
			_groundItems.RemoveAll( item => item == collision.collider );
		}

		bool ShouldFallOver( Collision collision )
		{
			// Only a player moving faster than the threshold falls, and only against the
			// pickupable or obstructable layers.
			return _currentSpeed > _fallOverSpeedThreshold && IsObstructableLayer( collision.gameObject.layer );
		}

		bool IsObstructableLayer( int layer )
		{
			return layer == _pickupableLayer || layer == _obstructableLayer;
		}

		void ChangeState( State state )
		{
			// Cleanup depends on the state being left: leaving Moving resets speed and zeroes the
			// move direction, and other states need none.
			switch ( _state )
			{
				case State.Moving:
					ResetAcceleration();
					_moveDirection = Vector3.zero;
					break;
				case State.FallingOver:
					break;
			}

			_state = state;
		}

		void FallOver( Collision collision )
		{
			// ChangeState runs first, so a player leaving Moving has its speed reset before the
			// item is dropped with zero launch power.
			ChangeState( State.FallingOver );
			_fallOverElapsedTime = 0F;

			TryDropCarriedItem();

			var impactPoint = collision.contacts[ 0 ].point;
			var diff = impactPoint - transform.position;
			// The push points away from the first contact, with its vertical part set to 1 before
			// scaling; the default _falloverForce of 5 gives an upward impulse of 5.
			diff = -diff.normalized;
			diff.y = 1F;

			var force = diff * _falloverForce;

			_rigidBody.AddForceAtPosition( force, impactPoint, ForceMode.Impulse );

			var pickupable = collision.gameObject.GetComponent<Pickupable>();
			// A Released pickupable that was struck is knocked away too.
			if ( pickupable != null && pickupable.IsPickupable )
			{
				pickupable.Hit( impactPoint );
			}
		}

		private bool TryDropCarriedItem()
		{
			if ( IsCarryingItem )
			{
				DeactivatePowerSlider();
				// Zero power launches with the item's minimum force and torque.
				LaunchCarriedItem( 0F );

				return true;
			}
			else
			{
				return false;
			}
		}
	}
}
