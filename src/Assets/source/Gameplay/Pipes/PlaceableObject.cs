/*
 * Holds placement settings for a placeable object: the surface kinds it sits on, a name, the
 * layers it collides with, and a placed flag.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

using Random = UnityEngine.Random;

public class PlaceableObject : MonoBehaviour
{

    public PlacementTargetProvider.PlacementTypes placedOn = PlacementTargetProvider.PlacementTypes.None;


    public string placeableName = "default object";
    public LayerMask realObjectCollidesWith;


    private List<PlaceableObject> currentlyCollidingWith;

    public bool isPlaced;
}
