using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AI;
using KinematicCharacterController;
using Cinemachine;
using Platformer.Common;
using static Platformer.Components.SpawnPoint;

namespace Platformer.Components
{
  [RequireComponent(typeof(KinematicCharacterMotor))]
  [RequireComponent(typeof(BaseCharacterControllerInput))]
  public class BaseCharacterController3D : MonoBehaviour, ICharacterController
  {
    // Controller for characters using the Kinematic Character Controller Motor

    // ------------
    // Inspector Fields
    // ------------
    [HideInInspector]
    public KinematicCharacterMotor motor;
    [Header("Ground Movement")]
    public float boostDelay = 5f;
    public float maxGroundMoveSpeed = 10f;
    public float maxSprintMoveSpeed = 15f;
    public float maxBoostMoveSpeed = 20f;
    public float maxCrouchMoveSpeed = 5f;
    public float groundFriction = 15f;
    [Tooltip("Radius, Height, yOffset.")]
    public Vector3 standingDimensions = new Vector3(0.5f, 2f, 1f);
    [Tooltip("Radius, Height, yOffset.")]
    public Vector3 crouchDimensions = new Vector3(0.5f, 1f, 0.5f);
    [Header("Air Movement")]
    public float maxAirMoveSpeed = 6f;
    public float maxAirAccelerationSpeed = 5f;
    public float airFriction = 0.1f;
    public float swimmingSpeed = 4f;
    public float waterFriction = 3f;
    public float swimmingGravityMultiplier = 0.25f;
    public float swimmingRotationInterpolationSpeed = 2f;
    public float maxJumpHeight = 4f;
    public float minJumpHeight = 1f;
    public float timeToTop = 0.4f;
    public float maxWallSlideSpeed = 1f;
    [Header("Interpolation Settings")]
    public float rotationInterpolationSpeed = 10f;
    public float pathStepDistance = 1f;
    public float autoNavigateGiveDistance = 0.1f;
    [Header("Swimming Movement")]
    [Tooltip("The point at which the character set to the swimming state.")]
    public Transform submergedReferencePoint;
    public LayerMask waterLayer;
    public List<Collider> ignoredColliders = new List<Collider>();
    [Header("Jump")]
    public bool allowJumpingWhenSliding;
    // Wall jumping is when you're in the air and running into a wall
    public bool allowWallJump;
    [Tooltip("How long after leaving a platform can you still register a jump input?")]
    public float coyoteTime;
    [Tooltip("How long before landing can you still register a jump input?")]
    public float reverseCoyoteTime;
    [Header("Paths")]
    public CinemachineDollyCart cart;
    // Requires cart object reference to set inside of the motor script and functionality.
    public bool followCinemachinePath;
    public CinemachinePathBase path
    {
      get
      {
        if (cart != null) return cart.m_Path;
        else return null;
      }
      set
      {
        if (cart != null) cart.m_Path = value;
      }
    }
    [Header("Misc.")]
    [Tooltip("Turn on NavMesh-based automatic navigation.")]
    public bool autoNavigate;
    [Tooltip("The specified layer will not allow the player to slide or jump off (i.e. invisible walls)")]
    public LayerMask ignoreWallJumpLayer;
    [Tooltip("Orients the character towards the specified direction.")]
    public OrientTowards orientTowards = OrientTowards.None;
    public Vector3 gravityDirection;

    // Prevent character from rotating towards surface normal
    public bool rotationObstruction;
    [Tooltip("All sprites and meshes should be attached to the root.")]
    public Transform root;

    // ------------
    // Private fields
    // ------------
    private float maxJumpVelocity;
    private float minJumpVelocity;
    private Vector3 gravity;
    private bool followPath => cart != null && path != null && followCinemachinePath;
    private bool atPath => cart != null && !(motor.transform.position.onlyXZ() - cart.transform.position.onlyXZ()).isExceeding(0.33f);

    // ---- Motor input fields ----
    private Vector3 directionalInputVector;
    private Vector3 currentMoveInputVector;
    private Vector3 reorientedInput;
    private Vector3 cameraRotationVector;
    private bool jumpInput;
    private bool jumpInputHeld;
    private bool jumpRequested;
    private bool jumpCanceled;
    private bool jumpConsumed;
    private bool jumpedThisFrame;
    private float timeSinceLastAbleToJump;
    private bool canWallJump;
    private Vector3 wallJumpNormal;
    private float timeSinceJumpRequested = Mathf.Infinity;
    private GroundMovementState groundMovementState;
    private bool crouchInput;
    private bool shouldBeCrouching;
    private bool sprintInput;
    private bool shouldBeSprinting;
    private float boostTimer;
    private Vector3 internalVelocityAdd = Vector3.zero;
    private Vector3 internalVelocitySet = Vector3.zero;
    private Vector3 lastGroundedVelocity = Vector3.zero;
    private Collider[] probedColliders = new Collider[8];
    private Collider waterZone;
    // AUTONAVIGATION -------------
    private int navMeshCornerIndex;
    private bool atAutoNavPoint;
    private bool canJumpWhileAutoNavigating = true;
    private bool canCrouchWhileAutoNavigating = true;
    private bool autoNavShouldJump;
    private bool autoNavShouldCrouch;
    private Vector3[] navMeshPath;
    // ----------------------------
    private Vector3 lookAtPosition;
    private bool lookAt;
    private bool constantLookAt;
    private Quaternion currentCameraPlanarRotation;
    private Quaternion prevCutCameraPlanarRotation;
    private Vector3 prevCutMoveInputVector;
    private bool usingPrevCutInput;


    // --------------
    // Public Fields
    // --------------

    [HideInInspector]
    public bool isInWallSlide;

    [HideInInspector]
    public Vector3 playerInputVector; // For animations

    // --------------
    // Public Methods
    // --------------

    /// <summary>
        /// The character's current State.
        /// </summary>
    public CharacterState currentCharacterState { get; private set; }

    /// <summary>
    /// Indicates if character is on ground and in a stable position
    /// </summary>
    public bool isOnStableGround => motor.GroundingStatus.IsStableOnGround;
    // checks if character is in a stable grounded position (e.g., not on a slope)

    // ------------------
    // Movement States
    // ------------------
    private bool isCrouching => groundMovementState == GroundMovementState.Crouching;
    private bool isSprinting => groundMovementState == GroundMovementState.Sprinting;
    private bool isBoosting => isSprinting && boostTimer > Audio.FMODEventController.SyncLengthToBeat(boostDelay, false);

    private void OnEnable()
    {
      Audio.FMODEventController.OnDownbeat += OnDownbeat;
    }

    private void OnDisable()
    {
      Audio.FMODEventController.OnDownbeat -= OnDownbeat;
    }

    private void OnDownbeat()
    {
      ResetJumpHeight();
    }
    
    public void SetInputs(ref CharacterControllerInputs inputs)
    {
      // Set control properties from inputs from the Character's "brain" (e.g., Player, AI).
      if (!autoNavigate)
      {
        // Normalizes player input
        Vector3 originalMoveInputVector = Vector3.ClampMagnitude(new Vector3(inputs.directionalInput.x, 0, inputs.directionalInput.y), Mathf.Min(1f, inputs.maxSpeed));
        // Re-orient move vector directon to be planar, relative to camera forward.
        Vector3 cameraForward = Vector3.ProjectOnPlane(inputs.cameraRotation * Vector3.forward, motor.CharacterUp).normalized;
        // Mirror main inputs.
        jumpInput = inputs.jumpInputDown;
        jumpInputHeld = inputs.jumpInputHeld;
        crouchInput = inputs.crouching;
        sprintInput = inputs.sprinting;

        if (cart != null)
        {
          cart.m_Position = GetPathClosestPoint();
        }

        // Prevent sprites from flipping backwards (e.g., if upside down).
        if (cameraForward.sqrMagnitude == 0f) cameraForward = Vector3.ProjectOnPlane(inputs.cameraRotation * Vector3.up, motor.CharacterUp).normalized;

        Quaternion planarRot = Quaternion.LookRotation(cameraForward, motor.CharacterUp);

        currentCameraPlanarRotation = planarRot;
        currentMoveInputVector = originalMoveInputVector;

        if (usingPrevCutInput)
        {
          float inputDiff = Vector3.Distance(prevCutMoveInputVector, originalMoveInputVector);

          if (inputDiff < 0.2f)
          {
            planarRot = prevCutCameraPlanarRotation;
          }
          else
          {
            usingPrevCutInput = false;
          }
        }

        // Takes care of orienting into the right state.
        switch (currentCharacterState)
        {
          case CharacterState.Default:
            {
              directionalInputVector = planarRot * originalMoveInputVector;
              RevectorPathDirectionalInput();
              cameraRotationVector = cameraForward;

              if (inputs.jumpInputDown)
              {
                timeSinceJumpRequested = 0f;
                jumpRequested = true;
              }

              if (inputs.jumpInputUp)
              {
                jumpCanceled = true;
              }

              if (inputs.sprinting)
              {
                shouldBeSprinting = true;

                // a crouch that is still held or blocked by a ceiling keeps its shrunk capsule until it stands up
                if (!isSprinting && !isCrouching)
                {
                  SetSprinting();
                }
              }
              else
              {
                shouldBeSprinting = false;
              }

              if (inputs.crouching)
              {
                shouldBeCrouching = true;

                if (!isCrouching)
                {
                  SetCrouching();
                }
              }
              else
              {
                shouldBeCrouching = false;
              }

              break;
            }
          case CharacterState.Swimming:
            {

              // Note; this should be inside normal move, 
              // but for simplicity purposes I will store it for now
              jumpRequested = inputs.jumpInputDown;

              // Convert from the motor's relative input to world input so it's always consistent with cam orientation.
              directionalInputVector = planarRot * originalMoveInputVector;
              RevectorPathDirectionalInput();
              cameraRotationVector = cameraForward;

              break;
            }
        }
      }
      else if (autoNavigate)
      {
        switch (currentCharacterState)
        {
          case CharacterState.Default:
          case CharacterState.Swimming:
            {
              // Disable player input
              jumpInput = false;
              crouchInput = false;
              shouldBeCrouching = false;
              directionalInputVector = Vector3.zero;

              if (inputs.validPath && !atAutoNavPoint)
              {
                navMeshPath = inputs.goToPoint.corners;
                // If a NavMeshPath exists...
                if (navMeshCornerIndex < inputs.goToPoint.corners.Length)
                {
                  // Get direction of path corner
                  Vector3 stepDifference = Vector3.ClampMagnitude((inputs.goToPoint.corners[navMeshCornerIndex] - this.transform.position).onlyXZ(), Mathf.Min(1f, inputs.maxSpeed));
                  Vector3 stepDirection = stepDifference.normalized;

                  if (currentCharacterState == CharacterState.Swimming)
                  {
                    if (inputs.goToPoint.corners[navMeshCornerIndex].y > this.transform.position.y)
                    {
                      autoNavShouldJump = true;
                    }
                  }

                  if (timeSinceLastAbleToJump <= coyoteTime)
                  {
                    if (!this.isOnStableGround)
                    {
                      if (Mathf.Abs(inputs.goToPoint.corners[navMeshCornerIndex].y - this.transform.position.y) < 0.2f)
                      {
                        autoNavShouldJump = true;
                      }
                    }
                  }

                  if (autoNavShouldJump)
                  {
                    if (canJumpWhileAutoNavigating)
                    {
                      jumpInput = true;
                      jumpRequested = true;
                    }
                    else
                    {
                      SetAtAutoNavPoint(true);
                      OnArriveAtAutonavPoint();
                    }

                    autoNavShouldJump = false;
                  }

                  if (autoNavShouldCrouch)
                  {
                    if (currentCharacterState != CharacterState.Swimming)
                    {
                      if (canCrouchWhileAutoNavigating)
                      {
                        crouchInput = true;
                        shouldBeCrouching = true;

                        if (!isCrouching)
                        {
                          SetCrouching();
                        }
                      }
                      else
                      {
                        SetAtAutoNavPoint(true);
                        OnArriveAtAutonavPoint();
                      }
                    }

                    autoNavShouldCrouch = false;
                  }

                  if (stepDifference.isExceeding(autoNavigateGiveDistance * 3f) && navMeshCornerIndex < inputs.goToPoint.corners.Length - 1)
                  {
                    directionalInputVector = stepDirection;
                  }
                  else if (stepDifference.isExceeding(autoNavigateGiveDistance) && navMeshCornerIndex >= inputs.goToPoint.corners.Length - 1)
                  {
                    directionalInputVector = stepDifference;
                  }
                  else
                  {
                    navMeshCornerIndex++;
                  }
                }
                else
                {
                  SetAtAutoNavPoint(true);
                  OnArriveAtAutonavPoint();
                }
              }

              break;
            }
        }
      }
    }

    // Variables for Autonavigated movement

    public void SetAtAutoNavPoint(bool atPoint)
    {
      atAutoNavPoint = atPoint;
    }

    public bool GetAtAutoNavPoint()
    {
      return atAutoNavPoint;
    }

    public void SetCanJumpWhileAutoNavigating(bool canJump)
    {
      canJumpWhileAutoNavigating = canJump;
    }

    public void SetCanCrouchWhileAutoNavigating(bool canCrouch)
    {
      canCrouchWhileAutoNavigating = canCrouch;
    }

    public bool GetJumpRequested()
    {
      return jumpRequested || jumpInput;
    }

    public bool GetJumpHeld()
    {
      return jumpInputHeld;
    }

    public bool GetIsBoosting()
    {
      return isBoosting;
    }

    public Vector3 GetCurrentReorientedInputVector()
    {
      return reorientedInput;
    }

    public GroundMovementState GetGroundMovementState()
    {
      return groundMovementState;
    }

    public CharacterState GetCharacterState()
    {
      return currentCharacterState;
    }

    public void OnArriveAtAutonavPoint()
    {
    }

    #region ORIENTATION

    private void SetCrouching()
    {
      groundMovementState = GroundMovementState.Crouching;
      motor.SetCapsuleDimensions(crouchDimensions.x, crouchDimensions.y, crouchDimensions.z);

      root.localScale = new Vector3(1f, 0.5f, 1f);
    }

    private void SetSprinting()
    {
      groundMovementState = GroundMovementState.Sprinting;
      boostTimer = 0f;
    }

    #endregion

    #region UPDATE (character controller)

    #region UPDATE - ROTATION

    public void UpdateRotation(ref Quaternion currentRotation, float deltaTime)
    {
      switch (currentCharacterState)
      {
        case CharacterState.Default:
        case CharacterState.Swimming:
          {
            if (rotationInterpolationSpeed > 0)
            {
              Vector3 lookDirection;
            Vector3 currentDirection = motor.CharacterForward;

              // Slerping towards move direction
              Vector3 slerpedForward = Vector3.Slerp(motor.CharacterForward, directionalInputVector, 1 - Mathf.Exp(-rotationInterpolationSpeed * deltaTime));
              lookDirection = slerpedForward.normalized;

              // Looking at a position that updates over time
              if (lookAt)
              {
                // Calculates how much character should turn to incrementally turn to target

                // Slerping towards looking at position
                Vector3 lookAtDifference = lookAtPosition - motor.transform.position;
                Vector3 slerpedLookAt = Vector3.Slerp(currentDirection, lookAtDifference.normalized, 1 - Mathf.Exp(-rotationInterpolationSpeed * deltaTime));
                lookDirection = slerpedLookAt.normalized;

                // Turn off lookAt if within a certain distance of target
                Vector3 dirToTarget = lookAtPosition - this.motor.transform.position;
                dirToTarget = lookDirection - dirToTarget.normalized;

                if (dirToTarget.sqrMagnitude < .1f && !constantLookAt)
                {
                  DisableLookAtPosition();
                }
              }

              // Face character towards direction
              currentRotation = Quaternion.LookRotation(lookDirection, motor.CharacterUp);
            }

            // Options for character alignment
            if (orientTowards == OrientTowards.Gravity || !isOnStableGround)
            {
              // Tilt character based on gravity
              currentRotation =
              root.rotation =
                Quaternion.FromToRotation(currentRotation * Vector3.up, -gravity) * currentRotation;
            }
            else if (orientTowards == OrientTowards.Normal)
            {
              // Align to normal (e.g. for walking on walls)
              Vector3 slerpedNormal = Vector3.Slerp(root.up, motor.GroundingStatus.InnerGroundNormal, 1 - Mathf.Exp(-rotationInterpolationSpeed * deltaTime));
              Vector3 normalDifference = slerpedNormal.normalized;

              root.rotation =
                Quaternion.FromToRotation(currentRotation * Vector3.up, normalDifference) * currentRotation;
            }

            break;
          }
      }
    }
    #endregion //UpdateRotation

    #region UPDATE - VELOCITY

    /// <summary>
        /// Updates the character's velocity for the current state.
        /// </summary>
    public void UpdateVelocity(ref Vector3 currentVelocity, float deltaTime)
    {
      ResetAnimVariables();
      playerInputVector = directionalInputVector;

      // Locals
      Vector3 targetMovementVelocity = Vector3.zero;

      switch (currentCharacterState)
      {
        case CharacterState.Default: //PLATFORMER - and Default
          {
            if (motor.GroundingStatus.IsStableOnGround)
            {
              // Real velocity on ground, instead of expected velocity.
              currentVelocity = motor.GetDirectionTangentToSurface(currentVelocity, motor.GroundingStatus.GroundNormal) * currentVelocity.magnitude;

              Vector3 reoriented = Vector3.Cross(this.directionalInputVector, this.motor.CharacterUp);
              this.reorientedInput = Vector3.Cross(motor.GroundingStatus.GroundNormal, reoriented).normalized * directionalInputVector.magnitude;
              // Reorient inputVector to be on the ground, instead of relative

              // Calculate target velocity
              if (isCrouching)
              {
                targetMovementVelocity = reorientedInput * maxCrouchMoveSpeed;
              }
              else if (isSprinting)
              {
                if (isBoosting)
                {
                  targetMovementVelocity = reorientedInput * maxBoostMoveSpeed;
                }
                else
                {
                  targetMovementVelocity = reorientedInput * maxSprintMoveSpeed;
                }

                // To stop yourself losing all speed when you jump, prevent body from dropping.
                if (boostTimer == 0) currentVelocity = targetMovementVelocity = Vector3.zero;
                boostTimer += Time.deltaTime;
              }
              else
              {
                targetMovementVelocity = reorientedInput * maxGroundMoveSpeed;
              }

              // Similarly to the air, interpolate movement//lerp
              currentVelocity = Vector3.Lerp(currentVelocity, targetMovementVelocity, 1 - Mathf.Exp(-groundFriction * deltaTime));
              lastGroundedVelocity = targetMovementVelocity;
            }
            else
            {
              // Add to the return velocity.
              if (directionalInputVector.sqrMagnitude > 0f)
              {
                // Move only at max speed.
                if (Vector3.Dot(targetMovementVelocity, currentVelocity) < 0 || lastGroundedVelocity.magnitude < maxAirMoveSpeed)
                {
                  targetMovementVelocity = directionalInputVector * maxAirMoveSpeed;
                }
                else
                {
                  // Prevent air control for cutting your momentum.
                  targetMovementVelocity = directionalInputVector * lastGroundedVelocity.magnitude;
                }

                // Prevent allow movement up slopes.
                if (motor.GroundingStatus.FoundAnyGround)
                {
                  // Planar vector tangent to surface
                  Vector3 planarVectorTangentToSurface = Vector3.Cross(Vector3.Cross(motor.CharacterUp, motor.GroundingStatus.GroundNormal), motor.CharacterUp).normalized;

                  // Allow (relative) movement along the surface and preventing the "upwards" vector, of which represents the player's head
                  targetMovementVelocity = Vector3.ProjectOnPlane(targetMovementVelocity, planarVectorTangentToSurface);
                }

                // Calculated the additional velocity to add, while stripping the gravity vector
                Vector3 velocityToAdd = Vector3.ProjectOnPlane(targetMovementVelocity - currentVelocity, gravity);

                // Add this velocity to the old one.
                currentVelocity += deltaTime * maxAirAccelerationSpeed * velocityToAdd;
              }

              // To allow falling faster, data-drive this take on Celeste by
              // slowing down movement completely at some point OR adding a component
              // which applies upwards force or something.
              if (jumpCanceled && Vector3.Dot(currentVelocity, motor.CharacterUp) > minJumpVelocity)
              {
                currentVelocity -= (Vector3.Project(currentVelocity, motor.CharacterUp) - (motor.CharacterUp * minJumpVelocity));
              }

              // Add gravity.
              currentVelocity += gravity * deltaTime;

              // Add general friction. (higher fps = better, but overall a bad implementation)
              currentVelocity *= (1f / (1f + (airFriction * deltaTime)));

              // Limit the wall slide speed.
              if (canWallJump && Vector3.Dot(currentVelocity, motor.CharacterUp) < -maxWallSlideSpeed)
              {
                isInWallSlide = true;
                currentVelocity -= (Vector3.Project(currentVelocity, motor.CharacterUp) + (motor.CharacterUp * maxWallSlideSpeed));
              }
            }


            bool shouldJump = false;

            jumpedThisFrame = false;
            timeSinceJumpRequested += deltaTime;

            if (jumpRequested)
            {
              if (canWallJump)
              {
                shouldJump = true;
              }
              else if (!jumpConsumed)
              {
                // change between isOnStableGround and FoundGround in 3dplat prefab
                if (!allowJumpingWhenSliding ? motor.GroundingStatus.IsStableOnGround : motor.GroundingStatus.FoundAnyGround) // If we're on the ground
                {
                  shouldJump = true;
                }
                else if (timeSinceLastAbleToJump <= coyoteTime) // Coyote Timing!
                {
                  shouldJump = true;
                }
              }
            }


            if (shouldJump)
            {
              // Define direction of jump.
              Vector3 jumpDir = motor.CharacterUp;
              // Wall jump
              if (canWallJump)
              {
                jumpDir = wallJumpNormal;
              }
              // Jump off unstable ground along its normal.
              else if (motor.GroundingStatus.FoundAnyGround && !motor.GroundingStatus.IsStableOnGround)
              {
                jumpDir = motor.GroundingStatus.GroundNormal;
              }

              motor.ForceUnground();
              // Jump with modified speed based.
              if (Audio.FMODEventController.GetDownbeatLeniencyNormalized(0.5f, true))
              {
                currentVelocity += maxJumpVelocity * jumpDir - Vector3.Project(currentVelocity, motor.CharacterUp);
              }
              else
              {
                currentVelocity += 0.75f * maxJumpVelocity * jumpDir - Vector3.Project(currentVelocity, motor.CharacterUp);
              }

              jumpRequested = false;
              jumpConsumed = true;
              jumpedThisFrame = true;
            }
            canWallJump = false; // bug: wall jumps can be infinite along a y-plane. This fixes that.


            // Add velocity dynamically.
            if (internalVelocityAdd.sqrMagnitude > 0f)
            {
              currentVelocity += internalVelocityAdd;
              internalVelocityAdd = Vector3.zero;
            }

            // Set velocity dynamically.
            if (internalVelocitySet.sqrMagnitude > 0f)
            {
              currentVelocity = internalVelocitySet;
              internalVelocitySet = Vector3.zero;
            }

            break;
          }
        case CharacterState.Swimming:
          {
            // Format verticalInput
            float verticalInputFormat = 0f + ((jumpInputHeld) ? 1f : 0f) + ((crouchInput) ? -1f : 0f);
            targetMovementVelocity = (directionalInputVector + (motor.CharacterUp * verticalInputFormat)).normalized * swimmingSpeed;
            // Interpolate movement
            Vector3 soughtVelocity = Vector3.Lerp(currentVelocity, targetMovementVelocity, 1f - Mathf.Exp(-(swimmingRotationInterpolationSpeed) * deltaTime));

            // Vertical movement when player pressing jump
            if (jumpInput)
            {
              soughtVelocity += (motor.CharacterUp * minJumpVelocity) - Vector3.Project(currentVelocity, motor.CharacterUp);
            }
            // Vertical movement when player pressing crouch
            else if (crouchInput)
            {
              soughtVelocity += (motor.CharacterUp * -minJumpVelocity) - Vector3.Project(currentVelocity, motor.CharacterUp);
            }

            // Vertical movement of character
            Vector3 _positionDifference = (submergedReferencePoint.position - motor.TransientPosition);
            Vector3 _snapReferenceP = motor.TransientPosition + (soughtVelocity * deltaTime) + _positionDifference;
            Vector3 _closestP = Physics.ClosestPoint(
                      _snapReferenceP,
                      waterZone,
                      waterZone.transform.position,
                      waterZone.transform.rotation);
            bool hasReachedTarget = (_closestP != _snapReferenceP);

            if (hasReachedTarget == true)
            {
              Vector3 surfaceNormal = (_snapReferenceP - _closestP).normalized;
              soughtVelocity = Vector3.ProjectOnPlane(soughtVelocity, surfaceNormal);
              if (jumpInputHeld)
              {
                soughtVelocity += (motor.CharacterUp * minJumpVelocity) - Vector3.Project(currentVelocity, motor.CharacterUp);
              }
            }
            else
            {
              soughtVelocity += (deltaTime * swimmingGravityMultiplier) * gravity;
            }

            // Apply sought velocity and gravity
            currentVelocity = soughtVelocity;
            break;
          }
      }
    }
    #endregion // UPDATE - VELOCITY

    #endregion // UPDATE

    #region PUBLIC UTILITIES
    public void SetPosition(Vector3 position)
    {
      // Called for respawning purposes
      motor.SetPosition(position);
    }

    public void SetDirection(float direction)
    {
      // In case player respawns out of forward direction (e.g. death zone / checkpoint)
      motor.SetRotation(Quaternion.Euler(0f, direction, 0f));
    }

    public void PlaceAtSpawnPoint(SpawnPoint sp, Vector3 dirOffset = default(Vector3), float camOffset = 0f)
    {
      Quaternion rotation = Quaternion.Euler(0f, sp.direction, 0f);
      motor.SetPosition(sp.position + rotation * dirOffset + (camOffset * (Camera.main.transform.forward)));
      motor.SetRotation(rotation);
    }

    public void EnableLookAtPosition(Vector3 position, bool constant = false)
    {
      lookAtPosition = position;
      lookAt = true;
      constantLookAt = constant;
    }

    public void DisableLookAtPosition()
    {
      lookAt = false;
      constantLookAt = false;
    }

    public void AddVelocity(Vector3 velocity)
    {
      switch (currentCharacterState)
      {
        case CharacterState.Default:
          {
            // For velocity saving issues; additive velocity will add to last jump velocity.
            // Currently, jump velocity is not stored (but should be stored for performance reasons)
            motor.ForceUnground();
            internalVelocityAdd += velocity;
            break;
          }
      }
    }

    public void SetVelocity(Vector3 velocity)
    {
      jumpRequested = false;

      switch (currentCharacterState)
      {
        case CharacterState.Default:
          {
            motor.ForceUnground();
            internalVelocitySet = velocity;
            break;
          }
      }
    }

    #endregion

    #region BEFORE CHARACTER UPDATE LOGIC
    /// <summary>
        /// (Called before the character begins its movement update)
        /// </summary>
    public void BeforeCharacterUpdate(float deltaTime)
    {
      // Handles aligning character with the correct height and state.

      // Check if character is in water
      if (motor.CharacterOverlap(
            motor.TransientPosition,
            motor.TransientRotation,
            probedColliders,
            this.waterLayer,
            QueryTriggerInteraction.Collide) > 0
        && probedColliders[0] != null)
      {
        // Check if body should go into swimming state.
        if (
          Physics.ClosestPoint(
            this.submergedReferencePoint.position,
            probedColliders[0],
            probedColliders[0].transform.position,
            probedColliders[0].transform.rotation
            ) == this.submergedReferencePoint.position)
        {
          if (currentCharacterState == CharacterState.Default)
          {
            TransitionToState(CharacterState.Swimming);
            waterZone = probedColliders[0];
          }
        }
        else
        {
          if (currentCharacterState == CharacterState.Swimming)
          {
            TransitionToState(CharacterState.Default);
          }
        }
      }
    }
    #endregion

    #region AFTER CHARACTER UPDATE LOGIC
    /// <summary>
        /// (Called after the character has finished its movement update)
        /// </summary>
    public void AfterCharacterUpdate(float deltaTime)
    {
      switch (currentCharacterState)
      {
        case CharacterState.Default:
          {
            // Reset time since last jump request to stop sustained jump press
            if (jumpRequested)
            {
              if (timeSinceJumpRequested > reverseCoyoteTime)
              {
                jumpRequested = false;
              }
            }

            // Coyote timing and reverse coyote timing
            if (!allowJumpingWhenSliding ? motor.GroundingStatus.IsStableOnGround : motor.GroundingStatus.FoundAnyGround) // If we're on the ground
            {
              if (!jumpedThisFrame)
              {
                jumpConsumed = false;
              }

              timeSinceLastAbleToJump = 0f;
            }
            else
            {
              // Keep track of time since we were last able to jump (for coyote time)
              timeSinceLastAbleToJump += deltaTime;
            }

            // Crouching
            // - Uncrouching should be delayed until you're able to uncrouch
            if (isCrouching && !shouldBeCrouching)
            {
              motor.SetCapsuleDimensions(standingDimensions.x, standingDimensions.y, standingDimensions.z);

              // Attempt to uncrouch
              if (motor.CharacterCollisionsOverlap(
                  motor.TransientPosition,
                  motor.TransientRotation,
                  probedColliders) > 0)
              {
                // If obstructed, stay crouching
                motor.SetCapsuleDimensions(crouchDimensions.x, crouchDimensions.y, crouchDimensions.z);
              }
              else
              {
                // Update scale
                root.localScale = new Vector3(1f, 1f, 1f);
                groundMovementState = GroundMovementState.Default;
              }
            }

            if (isSprinting && !shouldBeSprinting)
            {
              // Stop sprinting
              groundMovementState = GroundMovementState.Default;
              boostTimer = 0f;
            }

            jumpCanceled = false; // Reset jump switch to prevent sustained velocity addition

            // Automatically moves the cart object along the path from closest point.
            if (!followPath && path != null)
            {
              cart.m_Position = GetPathClosestPoint();
            }
            break;
          }
        case CharacterState.Swimming:
          {
            // Automatically moves the cart object along the path from closest point.
            if (!followPath && path != null)
            {
              cart.m_Position = GetPathClosestPoint();
            }

            break;
          }
      }
    }
    #endregion // AFTER UPDATE

    #region STATES

    /// <summary>
    /// This is called whenever transitioning to a new state
    /// </summary>
    public void TransitionToState(CharacterState newState)
    {
      CharacterState tmpInitialState = currentCharacterState;

      OnStateExit(tmpInitialState, newState);
      currentCharacterState = newState;
      OnStateEnter(newState, tmpInitialState);
    }

    /// <summary>
    /// Event that handles logic when entering a new state
    /// </summary>
    public void OnStateEnter(CharacterState state, CharacterState fromState)
    {
      switch (state)
      {
        case CharacterState.Default:
          break;
        case CharacterState.Swimming:
          {
            motor.SetGroundSolvingActivation(false);
            break;
          }
      }
    }

    /// <summary>
    /// Event that handles logic when exiting a new state
    /// </summary>
    public void OnStateExit(CharacterState state, CharacterState toState)
    {
      switch (state)
      {
        case CharacterState.Default:
          break;
        case CharacterState.Swimming:
          {
            motor.SetGroundSolvingActivation(true);
            break;
          }
      }
    }
    #endregion

    #region COLLISIONS

    // Gets called when character moves into an object.
    public void OnMovementHit(Collider hitCollider, Vector3 hitNormal, Vector3 hitPoint, ref HitStabilityReport hitStabilityReport)
    {
      if (currentCharacterState == CharacterState.Default)
      {
        autoNavShouldJump = false;
        autoNavShouldCrouch = false;

        if (!autoNavigate)
        {
          if (allowWallJump && !motor.GroundingStatus.FoundAnyGround && !hitStabilityReport.IsStable)
          {
            if (IsColliderValidForWallJump(hitCollider))
            {
              canWallJump = true;
              wallJumpNormal = hitNormal;
            }
          }
        }
        else
        {
          if (navMeshPath != null)
          {
            if (motor.GroundingStatus.IsStableOnGround && !hitStabilityReport.IsStable)
            {
              if (navMeshCornerIndex > 0 && navMeshCornerIndex < navMeshPath.Length)
              {
                if (navMeshPath[navMeshCornerIndex - 1].y < (navMeshPath[navMeshCornerIndex].y - motor.MaxStepHeight))
                {
                  autoNavShouldJump = true;
                }
                else
                {
                  NavMeshHit hit;
                  int mask = 1 << NavMesh.GetAreaFromName("Crouch");
                  if (NavMesh.Raycast(transform.position, transform.position - gravDir * motor.Capsule.height * 2, out hit, mask))
                  {
                    autoNavShouldCrouch = true;
                  }
                }
              }
            }
          }
        }
      }
    }

    public bool IsColliderValidForCollisions(Collider coll)
    {
      // Prevent collider from triggering a side effect such as scoring a point.
      if (ignoredColliders.Contains(coll))
      {
        return false;
      }
      return true;
    }

    public bool IsColliderValidForWallJump(Collider coll)
    {
      // Allows for walls to be "invisible" doors? or colliders.
      int layer_value = LayerMask.GetMask(new string[] { LayerMask.LayerToName(coll.gameObject.layer) });
      if (layer_value == ignoreWallJumpLayer.value)
      {
        return false;
      }
      return true;
    }

    public void OnDiscreteCollisionDetected(Collider hitCollider)
    {
    }

    public void OnGroundHit(Collider hitCollider, Vector3 hitNormal, Vector3 hitPoint, ref HitStabilityReport hitStabilityReport)
    {
    }

    public void ProcessHitStabilityReport(Collider hitCollider, Vector3 hitNormal, Vector3 hitPoint, Vector3 atCharacterPosition, Quaternion atCharacterRotation, ref HitStabilityReport hitStabilityReport)
    {

    }

    /// <summary>
    /// (Called by KinematicCharacterMotor during its update cycle)
    /// This is called after the character has finished its movement update
    /// </summary>
    public void PostGroundingUpdate(float deltaTime)
    {
      if (motor.GroundingStatus.IsStableOnGround && !motor.LastGroundingStatus.IsStableOnGround)
      {
        OnLanded();
      }
      else if (!motor.GroundingStatus.IsStableOnGround && motor.LastGroundingStatus.IsStableOnGround)
      {
        OnLeaveStableGround();
      }
    }


    public void SetJumpHeight(float maxHeight, float minHeight, float time)
    {
      float syncedTime = time;

      if (Audio.FMODEventController.hasValidEvent)
      {
        syncedTime = Audio.FMODEventController.SyncLengthToBeat(time, true) * 0.45f;
      }

      gravity = -(2 * maxHeight) / Mathf.Pow(syncedTime, 2) * gravDir;
      maxJumpVelocity = gravity.magnitude * syncedTime;
      minJumpVelocity = Mathf.Sqrt(2 * gravity.magnitude * minHeight);
    }

    public void SetGravityDirection(Vector3 gravityDir)
    {
      gravityDirection = gravityDir;
      motor.ForceUnground();
      ResetJumpHeight();
    }

    public void ResetJumpHeight()
    {
      float syncedTime = timeToTop;

      if (Audio.FMODEventController.hasValidEvent)
      {
        syncedTime = Audio.FMODEventController.SyncLengthToBeat(timeToTop, true) * 0.45f;
      }

      gravity = -(2 * maxJumpHeight) / Mathf.Pow(syncedTime, 2) * gravDir;
      maxJumpVelocity = gravity.magnitude * syncedTime;
      minJumpVelocity = Mathf.Sqrt(2 * gravity.magnitude * minJumpHeight);
    }

    public void ResetNavMeshCorners()
    {
      navMeshCornerIndex = 0;
    }

    protected void OnLanded()
    {
      // Left empty for context
    }

    protected void OnLeaveStableGround()
    {
      // Left empty for context
    }
    #endregion

    #region Utilities
    /// <summary>
        /// Re-corrects the character's move input towards the path's position,
        /// because otherwise it'll get right back off and the movement will look really bad.
        /// </summary>
    protected void RevectorPathDirectionalInput()
    {
      if (followPath)
      {
        cart.m_Position = GetPathMovementDirection(directionalInputVector);
        directionalInputVector = Vector3.Project(directionalInputVector.onlyXZ(), (motor.transform.position - cart.transform.position).onlyXZ().normalized);
        directionalInputVector = new Vector3(
            Mathf.Sign(directionalInputVector.x) != Mathf.Sign(motor.transform.position.x - cart.transform.position.x) ? directionalInputVector.x : 0,
            Mathf.Sign(directionalInputVector.y) != Mathf.Sign(motor.transform.position.y - cart.transform.position.y) ? directionalInputVector.y : 0,
            Mathf.Sign(directionalInputVector.z) != Mathf.Sign(motor.transform.position.z - cart.transform.position.z) ? directionalInputVector.z : 0);
      }
    }

    /// <summary>
    /// Returns the in-between cart object's magnitude, to move the cart object in the direction that the player input is going in.
    /// Use local vector variables, you're not going to need this past this function.
    /// 
    /// This is also not a vector, because unless you're using a path to create the 3D space you're 
    /// trying to move in, you're not going to be able to easily put the player character
    /// via a gradient vector.
    /// 
    /// Hard to describe. You could input a vector if necessary, but this is currently hard coded
    /// since we're using a 2.5D camera and will be following input on the Z axis from there on out.
    /// </summary>
    protected float GetPathMovementDirection(Vector3 input)
    {
      float startPosition = cart.m_Position;
      Vector3 finalPosition = path.EvaluatePosition(startPosition > pathStepDistance ? startPosition - pathStepDistance : startPosition + pathStepDistance);
      Vector3 stepToCharacter = (motor.transform.position - finalPosition).onlyXZ().normalized;

      input = Vector3.Project(input, stepToCharacter.normalized);
      Vector3 projection = stepToCharacter - input;

      return Mathf.Clamp(input.isExceeding(0.1f) ? (!stepToCharacter.isExceeding(projection.magnitude) ? startPosition + pathStepDistance : startPosition - pathStepDistance) : startPosition, 0.5f, cart.m_Path.PathLength - 0.5f);
    }

    /// <summary>
    /// This gets the expected cart position based on the closest point.
    /// Closest point doesn't work super well. We need a better method to
    /// get the next step in the player direction.
    /// </summary>
    protected float GetPathClosestPoint()
    {
      if (path != null)
      {
        float position = path.FindClosestPoint(transform.position, 0, -1, 5);
        return path.FromPathNativeUnits(position, cart.m_PositionUnits);
      }

      return 0;
    }

    protected void ResetAnimVariables()
    {
      isInWallSlide = false;
    }
    #endregion

    private void Start()
    {
      motor = GetComponent<KinematicCharacterMotor>();
      motor.CharacterController = this;
      reorientedInput = Vector3.zero;

      ResetJumpHeight();

      TransitionToState(CharacterState.Default);
    }

    private void OnValidate()
    {
      motor = GetComponent<KinematicCharacterMotor>();
      SetGravityDirection(gravDir);
    }

    private Vector3 gravDir
    {
      get
      {
        return new Vector3(gravityDirection.normalized.x, gravityDirection.normalized.y, gravityDirection.normalized.z);
      }
    }

    public void OnCameraCut()
    {
      prevCutCameraPlanarRotation = currentCameraPlanarRotation;
      prevCutMoveInputVector = currentMoveInputVector;
      usingPrevCutInput = true;
    }
  }
}
