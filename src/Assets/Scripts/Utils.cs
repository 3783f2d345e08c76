/*
 * Helpers for cursor picking and placement. Most cast one ray from origin along direction, up to
 * maxDist, against the given layers, and read a component on the collider hit. A miss, or a hit
 * without that component, gives an invalid result, null or false. Two helpers turn a surface
 * normal into Euler angles and copy a prefab with its behaviours disabled.
 */
using UnityEngine;

public static class Utils {

	public static Vector3 INVALID_VECTOR3 = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue);

	/// <summary>
	/// LookRotation points local Z along the normal, and the extra 90 degrees about X turns local Y
	/// onto Z, so an object given these angles has its up axis along the normal.
	/// </summary>
	public static Vector3 alignObjectToSurface(Vector3 surfaceNormal) {
		var rot = Quaternion.LookRotation(surfaceNormal, new Vector3(0, 1, 0));
		rot = rot * Quaternion.Euler(90f, 0f, 0f);
		return rot.eulerAngles;
	}

	public static PlacementInfo GetAttachSurfaceAtCursor(Vector3 origin, Vector3 direction, float maxDist, LayerMask layersToCheck) {

		// valid stays false unless the collider hit carries a PlacementTargetProvider, which then
		// supplies the normal, position and allowed types.
		var info = new PlacementInfo();

		RaycastHit hit;
		var ray = new Ray(origin, direction);

		if(Physics.Raycast(ray, out hit, maxDist, layersToCheck)) {

			var target = hit.collider.GetComponent<PlacementTargetProvider>();

			if(target == null)
				return info;

			info.normal = target.GetPlacementNormal(hit.normal);
			info.position = target.GetPlacementPosition(hit.point);
			info.valid = true;
			info.placeTypes = target.AllowedPlacementTypes;
		}

		return info;

	}

	public class PlacementInfo {
		public bool valid;
		public Vector3 normal;
		public Vector3 position;
		public PlacementTargetProvider.PlacementTypes placeTypes;
	}

	/// <summary>
	/// actual is true only when the collider hit has a PipeBodySelectionRedirect whose redirectTo
	/// is set; otherwise the other fields stay null.
	/// </summary>
	public class PipeHit {
		public bool actual;
		public PipeBody pipe;
		public ConnectionPointBody farthest;
		public ConnectionPointBody closest;
	}

	public static PipeHit CheckPipeUnderCursor(Vector3 origin, Vector3 direction, float maxDist, LayerMask layersToCheck) {
		
		var info = new PipeHit();

		RaycastHit hit;
		var ray = new Ray(origin, direction);

		if(Physics.Raycast(ray, out hit, maxDist, layersToCheck)) {

			var target = hit.collider.GetComponent<PipeBodySelectionRedirect>();
			
			if(target == null)
				return info;

			// The collider hit is a proxy; the pipe is whatever redirectTo names, which may be
			// unset.
			var pipe = target.redirectTo;

			if(pipe != null) {
				info.pipe = pipe;
				info.farthest = pipe.GetFarthestPointFromLocation(hit.point);
				info.closest = pipe.GetClosestPointFromLocation(hit.point);

				info.actual = true;
			}
			
		}

		return info;

	}

	public static IAmMovable CheckMovableEndUnderCursor(Vector3 origin, Vector3 direction, float maxDist, LayerMask layersToCheck) {
		
		RaycastHit hit;
		var ray = new Ray(origin, direction);

		if(Physics.Raycast(ray, out hit, maxDist, layersToCheck)) {

			var found = hit.collider.GetComponent<IAmMovable>();
			if(found == null)
				return null;

			return found;
		} else {
			return null;
		}
		
	}

	public static bool IsPipeUnderCursor(Vector3 origin, Vector3 direction, float maxDist, LayerMask layersToCheck) {
		RaycastHit hit;
		var ray = new Ray(origin, direction);

		if(Physics.Raycast(ray, out hit, maxDist, layersToCheck)) {

			var target = hit.collider.GetComponent<PipeBodySelectionRedirect>();

			if(target == null)
				return false;

			if(target.redirectTo != null)
				return true;
		}
		return false;
	}
	
	
	public static bool IsMovableUnderCursor(Vector3 origin, Vector3 direction, float maxDist, LayerMask layersToCheck) {
		RaycastHit hit;
		var ray = new Ray(origin, direction);

		if(Physics.Raycast(ray, out hit, maxDist, layersToCheck)) {

			var target = hit.collider.GetComponent<IAmMovable>();

			if(target == null)
				return false;

			return true;
		}
		return false;
	} 
	
	
	public static bool IsPipeEndUnderCursor(Vector3 origin, Vector3 direction, float maxDist, LayerMask layersToCheck) {
		RaycastHit hit;
		var ray = new Ray(origin, direction);

		if(Physics.Raycast(ray, out hit, maxDist, layersToCheck)) {

			var target = hit.collider.GetComponent<ConnectionPointBody>();

			if(target == null)
				return false;

			return true;
		}
		return false;
	}

	/// <summary>
	/// The provider's CanNeededBePlacedHere decides whether the needed types fit.
	/// </summary>
	public static bool IsPlaceableAreaUnderCursor(Vector3 origin, Vector3 direction, float maxDist, LayerMask layersToCheck, PlacementTargetProvider.PlacementTypes needed) {

		RaycastHit hit;
		var ray = new Ray(origin, direction);

		if(Physics.Raycast(ray, out hit, maxDist, layersToCheck)) {

			var target = hit.collider.GetComponent<PlacementTargetProvider>();

			if(target == null)
				return false;

			return target.CanNeededBePlacedHere(needed);
		}

		return false;

	}

	/// <summary>
	/// The copy is made under a temporary inactive root, so it isn't active in the hierarchy, and
	/// no OnEnable runs, while its behaviours are still enabled.
	/// </summary>
	public static GameObject instantiateWithAllMonoBehavioursDisabled(GameObject prefab, Transform parent = null) {
		GameObject root = new GameObject();
		root.SetActive(false);
		var instance = Object.Instantiate(prefab, root.transform);

		// Passing true includes components on inactive children.
		var monos = instance.GetComponentsInChildren<MonoBehaviour>(true);
		foreach(var mono in monos)
			mono.enabled = false;
			
		// Reparenting must come before destroying the root, or the copy is destroyed with it; a
		// null parent leaves it at scene root.
		instance.transform.SetParent(parent);

		Object.Destroy(root);
		
		return instance;
	}

}
