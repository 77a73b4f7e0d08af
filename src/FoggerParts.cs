/*
 * Makes this renderer's visibility follow a main renderer on each physics tick. At Start the main
 * renderer can be a sibling named FogShower, and syncing is skipped while IsDependsOnOnline is set
 * and the view is owned locally.
 */
using UnityEngine;

public class FoggerParts : MonoBehaviour
{
	private void Start()
	{
		this._thisRender = base.GetComponent<Renderer>();
		if (this.IsFindMainRendererSelf)
		{
			Transform parent = base.transform.parent;
			if (parent == null)
			{
				return;
			}
			Transform fogShower = parent.Find("FogShower");
			if (fogShower)
			{
				this.MainRender = fogShower.GetComponent<Renderer>();
			}
		}
	}

	private void FixedUpdate()
	{
		if (this.IsDependsOnOnline && this.OnlineCheckerView.isMine)
		{
			return;
		}
		this._thisRender.enabled = this.MainRender.enabled;
	}

	public PhotonView OnlineCheckerView;

	public bool IsFindMainRendererSelf;

	public bool IsDependsOnOnline;

	public Renderer MainRender;

	private Renderer _thisRender;
}
