/*
 * Interaction mode for laying chains of platforms. `startPosition` holds the open segment's start:
 * invalid when idle, an existing platform, or a free point not yet backed by a platform. Each
 * `ModeUpdate` finds what is under the cursor and computes the segment ends with
 * `calculateFinalPositions`. It then checks length, grounding and link rules and updates the
 * prompts and the two holograms. A left click picks a start or queues a place action, and a right
 * click cancels or queues a delete. The scroll wheel sets the reach for a free end while a segment
 * is open.
 */
using UnityEngine;
using UnityEngine.UIElements;

public class PlatformInteraction : InteractionMode
{
    private const float maxInteractionRange = 30;
    private const float minInteractionRange = 3;
    private const float interactionRangeStep = 1;

    /// <summary>
    /// One limit serves both as the idle reach and as the longest allowed segment.
    /// </summary>
    private const float maxSegmentLength = 15f;


    /// <summary>
    /// While idle the reach is fixed at 15; while a segment is open it is the scroll-set range
    /// between 3 and 30, starting at 30.
    /// </summary>
    private float currentInteractionRange
    {
        get
        {
            return startPosition.isInvalid() ? maxSegmentLength : _currentInteractionRange;
        }
    }

    private float _currentInteractionRange = maxInteractionRange;

    PlatformPointNetworkIdentifier startPosition = PlatformPointNetworkIdentifier.INVALID;

    // the surfaces a platform can stand on (those with a PlacementTargetProvider)
    public LayerMask placableLayers = ~0;

    public override void SetupMode(VisualElement root, string toolInfoElementName)
    {
        base.SetupMode(root, toolInfoElementName);
        
        var prefab = Resources.Load<PlatformHologram>("PlatformHologram");
        SUtil.ReleaseAssert(prefab != null, "");
        
        // Both holograms are created once and reused: one marks the segment start, the other its
        // end and the strip back to the start.
        platformHologramStart = Object.Instantiate(prefab);
        platformHologramEnd = Object.Instantiate(prefab);
        
        platformHologramStart.landing.SetActive(false);
        platformHologramStart.strip.SetActive(false);
        platformHologramEnd.landing.SetActive(false);
        platformHologramEnd.strip.SetActive(false);

    }

    public override ResearchId requiredResearch => ResearchId.Platforms;
    public override string GetUIID()
    {
        return "platform-mode";
    }

    public override string GetEnglishName()
    {
        return "Platform manipulation mode";
    }


    public override void DeactivateMode()
    {
        base.DeactivateMode();
        
        // Leaving the mode abandons any open segment and hides both holograms.
        startPosition = PlatformPointNetworkIdentifier.INVALID;
        platformHologramStart.landing.SetActive(false);
        platformHologramStart.strip.SetActive(false);
        platformHologramEnd.landing.SetActive(false);
        platformHologramEnd.strip.SetActive(false);
    
    }

    public override unsafe void ModeUpdate()
    {
        var world = SystemHolder.instance.world;

        if (Input.mouseScrollDelta.y != 0)
        {
            // Each scroll event moves the range by one unit whatever its magnitude; for example,
            // 30 scrolled down becomes 29, and scrolled up stays 30.
            _currentInteractionRange = Mathf.Clamp(
                _currentInteractionRange + Mathf.Sign(Input.mouseScrollDelta.y) * interactionRangeStep,
                minInteractionRange, maxInteractionRange);
        }

        // the platform placed last comes from an action: once the world has it, it is the start
        if (!startPosition.isInvalid() && !startPosition.isPlatform)
        {
            // The lookup uses the stored point, so it finds nothing until the place action has
            // been applied, and the start stays a free point until then.
            var placed = PlatformLogic.tryGetPlatformAt(world, startPosition.u.position);
            if (placed != null)
            {
                startPosition = new PlatformPointNetworkIdentifier(placed);
            }
        }

        var targetPlatformBehaviour = getPlatformUnderCursor();
        var attachSurfaceAtCursor = Utils.GetAttachSurfaceAtCursor(interactorTransform.position,
            interactorTransform.forward, currentInteractionRange, placableLayers);
        var finalPositions = calculateFinalPositions(targetPlatformBehaviour, attachSurfaceAtCursor);

        Prop* targetPlatform = targetPlatformBehaviour != null ? targetPlatformBehaviour.tryGetProp() : null;
        Prop* startPlatform = startPosition.isPlatform ? startPosition.u.platform.tryGet(world) : null;
        bool placing = !startPosition.isInvalid();
        // While placing, a platform under the cursor counts only if `calculateFinalPositions`
        // accepted it as the end; for example, one more than 15 units from the start is ignored.
        if (placing && !finalPositions.endIdentifier.isPlatform)
        {
            targetPlatform = null;
        }

        // While placing, the target is checked as a link from the start platform; when idle, or
        // from a free start, the start argument is null.
        bool targetPlatformIsInvalidConnectionTarget = targetPlatform != null &&
            !PlatformLogic.canLink(world, placing ? startPlatform : null, targetPlatform);
        bool hasEnd = placing && finalPositions.start != Utils.INVALID_VECTOR3 && finalPositions.end != Utils.INVALID_VECTOR3;
        // Squared comparison against 225; platform ends past the limit were already dropped, so
        // this catches surface and air ends.
        bool segmentTooLong = hasEnd && (finalPositions.end - finalPositions.start).sqrMagnitude > maxSegmentLength * maxSegmentLength;
        // A platform start reads its grounded flag from the world; a free start uses the flag
        // stored when it was chosen, true for surface points and false for air points.
        bool startGrounded = startPosition.isPlatform
            ? startPlatform != null && startPlatform->data.platform.grounded
            : startPosition.grounded;
        // An air end is allowed only after a grounded start, so two floating points never follow
        // each other.
        bool tryingToPlaceSecondFloatingPlatform = hasEnd && !finalPositions.endIdentifier.isPlatform &&
                                                   !finalPositions.endIdentifier.grounded && !startGrounded;
        bool placementError = segmentTooLong || tryingToPlaceSecondFloatingPlatform ||
                              targetPlatformIsInvalidConnectionTarget;

        updateToolLabels(targetPlatform, targetPlatformIsInvalidConnectionTarget, attachSurfaceAtCursor, segmentTooLong,
            tryingToPlaceSecondFloatingPlatform);
        updateHolograms(targetPlatform != null ? targetPlatformBehaviour : null, finalPositions.start,
            finalPositions.end, placementError);

        if (Input.GetMouseButtonDown(0))
        {
            // When idle, a click starts from a linkable platform under the cursor, else from the
            // offset surface point; a click on an unlinkable platform or on nothing does nothing.
            if (!placing)
            {
                if (targetPlatform != null && !targetPlatformIsInvalidConnectionTarget)
                {
                    startPosition = new PlatformPointNetworkIdentifier(targetPlatform);
                }
                else if (targetPlatform == null && finalPositions.start != Utils.INVALID_VECTOR3)
                {
                    startPosition = new PlatformPointNetworkIdentifier((Vec3f)finalPositions.start, true);
                }
            }
            else if (hasEnd && !placementError)
            {
                // a new platform takes one Platform item, as a light takes a Light Unit
                int cost = (startPosition.isPlatform ? 0 : 1) + (finalPositions.endIdentifier.isPlatform ? 0 : 1);
                // Cost counts only new platforms. Two free points cost 2, extending an existing
                // platform to a new point costs 1, and linking two existing platforms costs 0. If
                // the inventory is short, nothing is queued and the segment stays open.
                if (world.data.inventory.getCount(InventoryItemPrototypeId.Platform) >= cost)
                {
                    SystemHolder.instance.inputActionManager.add(new PlacePlatformData
                    {
                        start = startPosition,
                        end = finalPositions.endIdentifier
                    });
                    // the new platform starts the next segment; connecting to an existing one ends the placing
                    startPosition = finalPositions.endIdentifier.isPlatform
                        ? PlatformPointNetworkIdentifier.INVALID
                        : finalPositions.endIdentifier;
                }
            }
        }
        else if (Input.GetMouseButtonDown(1))
        {
            // Right click cancels an open segment first; only when idle does it delete the
            // platform under the cursor.
            if (placing)
            {
                startPosition = PlatformPointNetworkIdentifier.INVALID;
            }
            else if (targetPlatform != null)
            {
                SystemHolder.instance.inputActionManager.add(new DeletePlatformData
                {
                    platform = new PropNetworkIdentifier(targetPlatform)
                });
            }
        }
    }

    /// <summary>
    /// While placing, the length and grounding errors take priority over the target in the left
    /// prompt, and an invalid link target leaves it empty; the right prompt is then always cancel.
    /// </summary>
    private unsafe void updateToolLabels(Prop* targetPlatform, bool targetPlatformIsInvalidConnectionTarget, Utils.PlacementInfo attachSurfaceAtCursor, bool segmentTooLong, bool tryingToPlaceSecondFloatingPlatform)
    {
        if (startPosition.isInvalid())
        {
            if (targetPlatform != null)
            {
                if (targetPlatformIsInvalidConnectionTarget)
                {
                    ChangeLeftClickPrompt("");
                }
                else
                {
                    ChangeLeftClickPrompt("LMB: extend platform");
                }
                ChangeRightClickPrompt("RMB: delete platform");
            }
            else if (attachSurfaceAtCursor.valid)
            {
                ChangeLeftClickPrompt("LMB: start platform");
                ChangeRightClickPrompt("");
            }
            else
            {
                ChangeLeftClickPrompt("");
                ChangeRightClickPrompt("");
            }
        }
        else
        {
            if (segmentTooLong)
            {
                ChangeLeftClickPrompt("Segment too long");
            }
            else if(tryingToPlaceSecondFloatingPlatform)
            {
                ChangeLeftClickPrompt("Next segment must be grounded");
            }
            else if (targetPlatform != null)
            {
                if (targetPlatformIsInvalidConnectionTarget)
                {
                    ChangeLeftClickPrompt("");
                }
                else
                {
                    ChangeLeftClickPrompt("LMB: connect platform");
                }
            }
            else if (attachSurfaceAtCursor.valid)
            {
                ChangeLeftClickPrompt("LMB: place platform");
            }
            else
            {
                ChangeLeftClickPrompt("");
            }
            ChangeRightClickPrompt("RMB: cancel platform");
        }
    }

    /// <summary>
    /// An invalid position leaves its hologram where it was and only hides parts. The start landing
    /// shows only for a free start, and the end landing only when no platform is targeted.
    /// </summary>
    void updateHolograms(PlatformBehaviour targetPlatformBehaviour, Vector3 finalStart, Vector3 finalEnd, 
        bool placementError)
    {
        if (finalStart != Utils.INVALID_VECTOR3)
        {
            platformHologramStart.transform.position = finalStart;
        }

        if (finalEnd != Utils.INVALID_VECTOR3)
        {
            platformHologramEnd.transform.position = finalEnd;
            platformHologramEnd.strip.transform.position = finalEnd;
            // The end strip is rooted at the end, faced back at the start, and stretched along z
            // by their distance.
            platformHologramEnd.strip.transform.LookAt(finalStart);
            platformHologramEnd.strip.transform.localScale = new Vector3(1,1, Vector3.Distance(finalStart, finalEnd));
        }

        platformHologramStart.landing.SetActive(finalStart != Utils.INVALID_VECTOR3 & !startPosition.isPlatform);
        platformHologramEnd.landing.SetActive(finalEnd != Utils.INVALID_VECTOR3 &
                                              targetPlatformBehaviour == null);
        platformHologramEnd.strip.SetActive(finalEnd != Utils.INVALID_VECTOR3);

        platformHologramStart.setError(placementError);
        platformHologramEnd.setError(placementError);
    }

    PlatformHologram platformHologramStart;
    PlatformHologram platformHologramEnd;

    /// <summary>
    /// Invalid vectors mean no point; `end` is always set from `endIdentifier`'s position.
    /// </summary>
    struct FinalPositions
    {
        public Vector3 start;
        public Vector3 end;
        public PlatformPointNetworkIdentifier endIdentifier;
    }
    /// <summary>
    /// The end falls back in order: an existing platform under the cursor within 15 units, then an
    /// offset surface point, then a point in the air at the current reach along the view ray. When
    /// idle, only a start on a free surface is computed, never an end.
    /// </summary>
    private unsafe FinalPositions calculateFinalPositions(PlatformBehaviour targetPlatformBehaviour, Utils.PlacementInfo attachSurfaceAtCursor)
    {
        var world = SystemHolder.instance.world;
        
        var ret = new FinalPositions();
        ret.start = Utils.INVALID_VECTOR3;
        ret.end = Utils.INVALID_VECTOR3;
        ret.endIdentifier = PlatformPointNetworkIdentifier.INVALID;
        
        if (startPosition.isInvalid())
        {
            // starting new segment
            if (attachSurfaceAtCursor.valid && targetPlatformBehaviour == null)
            {
                // A surface start is offered only when no platform is targeted, since clicking a
                // platform extends it instead.
                ret.start = calculateOffsetPosition(attachSurfaceAtCursor);
            }
        }
        else
        {
            // continuing existing segment
            
            ret.start = startPosition.isPlatform
                ? (startPosition.u.platform.tryGet(world) != null ? (Vector3)startPosition.u.platform.tryGet(world)->position : Utils.INVALID_VECTOR3)
                : (Vector3)startPosition.u.position;
            
            // A platform start that no longer resolves leaves `start` invalid, so no end is
            // computed and the segment shows nothing.
            if (ret.start != Utils.INVALID_VECTOR3)
            {
                if (targetPlatformBehaviour != null && targetPlatformBehaviour.tryGetProp() != null)
                {
                    ret.endIdentifier =
                        new PlatformPointNetworkIdentifier(targetPlatformBehaviour.tryGetProp());
                    var targetPos = ret.endIdentifier.getPosition(world);
                    // A platform farther than 15 units is dropped so the surface or air fallback
                    // takes over; for example, 16 units away fails because 256 > 225.
                    if (targetPos == Utils.INVALID_VECTOR3 || (targetPos - ret.start).sqrMagnitude > maxSegmentLength * maxSegmentLength)
                    {
                        ret.endIdentifier = PlatformPointNetworkIdentifier.INVALID;
                    }
                }

                if (ret.endIdentifier.getPosition(world) == Utils.INVALID_VECTOR3 && attachSurfaceAtCursor.valid)
                {
                    ret.endIdentifier =
                        new PlatformPointNetworkIdentifier((Vec3f)calculateOffsetPosition(attachSurfaceAtCursor), true);
                }
            }
        }

        // The air fallback applies only while placing; its grounded flag is false, which the
        // floating check in `ModeUpdate` relies on.
        if (ret.start != Utils.INVALID_VECTOR3 && !startPosition.isInvalid() && ret.endIdentifier.getPosition(world) == Utils.INVALID_VECTOR3)
        {
            ret.endIdentifier =
                new PlatformPointNetworkIdentifier((Vec3f)(interactorTransform.position +
                                                   (interactorTransform.forward * currentInteractionRange)), false);
        }

        ret.end = ret.endIdentifier.getPosition(world);

        return ret;
    }

    private static Vector3 calculateOffsetPosition(Utils.PlacementInfo attachSurface)
    {
        
        var pointOffsetByNormal = 0f;

        // The offset shrinks as the surface gets flatter: 1 unit off a wall (normal y 0), 0.1 off
        // a floor or ceiling (|y| 1), and 0.55 at |y| 0.5.
        var n = Mathf.Abs(attachSurface.normal.y);
        pointOffsetByNormal = Mathf.Lerp(1f, 0.1f, n);
        
        var targetPos = attachSurface.position + (attachSurface.normal * pointOffsetByNormal);
        return targetPos;
    }

    PlatformBehaviour getPlatformUnderCursor()
    {
        // Only Furniture-layer colliders count, and the platform component is looked for on the
        // hit collider's parent; a collider with no parent gives null.
        if (Physics.Raycast(new Ray(interactorTransform.position, interactorTransform.forward), out var hit,
                currentInteractionRange, LayerMask.GetMask("Furniture")))
        {
            if (hit.collider.gameObject.transform.parent != null)
            {
                return hit.collider.gameObject.transform.parent.gameObject.GetComponent<PlatformBehaviour>();
            }
        }

        return null;
    }
}
