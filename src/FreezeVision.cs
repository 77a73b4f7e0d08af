/*
 * Keeps this object Upper units below a target along the target's up axis, under the target's
 * parent. FixedUpdate renders only when no FieldOfView is attached, and an attached one is given
 * this component. An inactive target parks the object at the origin.
 */
using UnityEngine;

public class FreezeVision : MonoBehaviour
{
	public float Upper;
	public Transform FreezedPosition;
	private FieldOfView _fov;
	private Vector3 _lastPosition;

	private void Start()
	{
		_lastPosition = Vector3.zero;
		_fov = GetComponent<FieldOfView>();
		if (_fov)
		{
			_fov.FreezeVision = this;
		}
		transform.SetParent(FreezedPosition.parent);
	}

	private void FixedUpdate()
	{
		if (FreezedPosition.position != _lastPosition && !_fov)
		{
			Render();
		}
		if (FreezedPosition && !FreezedPosition.gameObject.activeSelf)
		{
			transform.position = Vector3.zero;
		}
	}

	public void Render()
	{
		if (FreezedPosition && FreezedPosition.gameObject.activeSelf)
		{
			transform.position = FreezedPosition.position - FreezedPosition.transform.up * Upper;
			_lastPosition = transform.position;
		}
	}
}
