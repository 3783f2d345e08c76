/*
 * Draws a platform prop as one link in a chain joined by next and previous handles.
 * `updateVisuals` reads this platform, both neighbours and the platform after next from the world.
 * It stretches the strip towards the next platform and turns the landing towards the lower
 * neighbour. It runs on one frame in twelve per object. `resetVisualisation` also redraws both
 * neighbours, since their strips and landings depend on this platform.
 */
using UnityEngine;

public unsafe class PlatformBehaviour : PropBehaviour
{
    public PlatformBehaviour() : base(PropPrototypeId.Platform)
    {
    }

    public GameObject strip;
    public GameObject landing;

    public void Update()
    {
        const uint tickModBase = 12;
        if (((ulong)gameObject.GetInstanceID()) % tickModBase != SystemHolder.instance.world.data.currentTick % tickModBase) return;

        updateVisuals();
    }

    Prop* tryGetPlatform(PropHandle handle)
    {
        return SystemHolder.instance.world.tryGet(handle, PropPrototypeId.Platform);
    }

    public override void resetVisualisation()
    {
        updateVisuals();

        var self = tryGetPlatform(propHandle);
        if (self == null) return;

        var nextPlatform = SystemHolder.instance.syncer.propSyncer.tryGet(self->data.platform.next) as PlatformBehaviour;
        var prevPlatform = SystemHolder.instance.syncer.propSyncer.tryGet(self->data.platform.previous) as PlatformBehaviour;

        if (nextPlatform != null)
        {
            nextPlatform.updateVisuals();
        }

        if (prevPlatform != null)
        {
            prevPlatform.updateVisuals();
        }
    }

    void updateVisuals()
    {
        // Returns the other pointer when one is null, otherwise the one with the smaller y; at
        // equal height the second argument wins.
        Prop* getLowerPlatform(Prop* platformA, Prop* platformB)
        {
            if (platformA == null) return platformB;
            if (platformB == null) return platformA;

            if (platformA->position.y < platformB->position.y)
            {
                return platformA;
            }

            return platformB;
        }

        Prop* selfPlat = null;
        Prop* nextPlat = null;
        Prop* prevPlat = null;
        Prop* nextNextPlat = null;
        selfPlat = tryGetPlatform(propHandle);
        if (selfPlat != null)
        {
            prevPlat = tryGetPlatform(selfPlat->data.platform.previous);

            nextPlat = tryGetPlatform(selfPlat->data.platform.next);
            if (nextPlat != null)
            {
                nextNextPlat = tryGetPlatform(nextPlat->data.platform.next);
            }
        }

        // With no next platform there is nothing to bridge, so the strip is hidden.
        if (selfPlat == null || nextPlat == null)
        {
            strip.SetActive(false);
        }

        // An isolated platform leaves its landing as it was; past this check at least one
        // neighbour exists, so `lowPlat` is non-null.
        if (selfPlat == null || (nextPlat == null && prevPlat == null))
        {
            return;
        }

        var lowPlat = getLowerPlatform(nextPlat, prevPlat);
        SUtil.ReleaseAssert(lowPlat != null, "");

        if (nextPlat != null)
        {
            var nextLowPlat = getLowerPlatform(selfPlat, nextNextPlat);

            var startPos = (Vector3)nextPlat->position;
            var endPos = (Vector3)selfPlat->position;

            // Each strip end starts half a unit in from its platform along the flat direction
            // between them. It moves 0.4 further in where that platform's lower neighbour is the
            // other end; for example, both extra insets shorten the horizontal span by 1.8 instead
            // of 1.
            float startMul = 0.5f;
            float endMul = 0.5f;

            var startToEnd = (Vector3)(selfPlat->position - startPos);
            // y is zeroed so the insets stay horizontal and full length on slopes.
            startToEnd.y = 0;
            startToEnd.Normalize();

            var endToStart = (Vector3)(startPos - selfPlat->position);
            endToStart.y = 0;
            endToStart.Normalize();

            if (nextLowPlat == selfPlat)
            {
                startMul += 0.4f;
            }

            if (lowPlat == nextPlat)
            {
                endMul += 0.4f;
            }

            startPos += startToEnd * startMul;
            endPos += endToStart * endMul;


            strip.SetActive(true);

            strip.transform.position = endPos;
            strip.transform.LookAt(startPos);
            strip.transform.localScale = new Vector3(1, 1, Vector3.Distance(endPos, startPos));
        }

        // The landing keeps its tilt and only yaws to face the lower neighbour.
        var targetRotation = Quaternion.LookRotation(lowPlat->position - selfPlat->position);
        var landingEulerAngles = landing.transform.eulerAngles;
        landingEulerAngles.y = targetRotation.eulerAngles.y;
        landing.transform.eulerAngles = landingEulerAngles;
    }
}
