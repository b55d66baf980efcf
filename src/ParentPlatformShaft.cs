/*
 * Carries colliding bodies with this platform by parenting them to it on contact and unparenting
 * them on exit, with Rigidbody interpolation off while they ride.
 */
using UnityEngine;

public class ParentPlatformShaft : MonoBehaviour {
  void OnCollisionEnter(Collision other) {
    other.transform.SetParent(transform);
    other.gameObject.GetComponent<Rigidbody>().interpolation = RigidbodyInterpolation.None;
  }

  void OnCollisionExit(Collision other) {
    other.transform.SetParent(null);
    other.gameObject.GetComponent<Rigidbody>().interpolation = RigidbodyInterpolation.Interpolate;
  }
}
