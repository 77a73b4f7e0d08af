/*
 * Draws the chain as a two-point LineRenderer from this anchor to the hook. Tiling is half the
 * distance, so a 10-unit chain repeats its texture five times.
 */
using UnityEngine;

public class HookMover : MonoBehaviour
{
  public Renderer ChainMaterial;
  public GameObject HookObject;
  private LineRenderer _chain;

  void Start()
  {
  }

  private void SetUp()
  {
    _chain = GetComponent<LineRenderer>();
    _chain.positionCount = 2;
  }

  public void SetTextureSizes()
  {
    if (_chain == null)
      SetUp();
    _chain.SetPosition(0, transform.position);
    _chain.SetPosition(1, HookObject.transform.position);
    var dist = Calc.GetDistance(transform.position, HookObject.transform.position);
    ChainMaterial.material.mainTextureScale = new Vector2(dist/2, 1);
  }
}
