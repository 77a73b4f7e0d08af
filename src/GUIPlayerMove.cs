/*
 * Keeps a UI marker image for one unit in step with its world position and heading. On the first
 * physics step after a hero is picked, it clones a template image chosen by whether the unit is a
 * creep, a bot, locally owned, and on the picker's side, then moves that clone every step. Markers
 * of the other side show only while FOGTransmitter lists the unit's renderer among visibleTargets.
 * The clone is hidden on death and destroyed together with this component.
 */
using UnityEngine;
using UnityEngine.UI;


public class GUIPlayerMove : MonoBehaviour {
	
	public RectTransform PlayerImage;
	/// <summary>
	/// True when the local picker's TeamIndex is 0; compared with IsSentinel to tell own side from
	/// the other.
	/// </summary>
	private bool _pickedSent;
	private FOGTransmitter _fogTransmitter;
    private Controller _controller;
    PlayerCharacteristics _characteristics;

    // Use this for initialization
    void Start () {
        _controller = GetComponent<Controller>();
        _characteristics = GetComponent<PlayerCharacteristics>();
        _fogTransmitter = GameObject.Find("FOGObjectsTransmitter").GetComponent<FOGTransmitter>();
	}

    /// <summary>
    /// Shows the marker again after FixedUpdate may have hidden it on death.
    /// </summary>
    private void OnEnable()
    {
        if (PlayerImage != null)
        {
            PlayerImage.GetComponent<Image>().enabled = true;
        }
    }

    // Update is called once per frame
    void FixedUpdate () {
        // A dead unit hides its marker and skips positioning.
        if (_controller.IsDie)
        {
            if(PlayerImage != null)
                PlayerImage.GetComponent<Image>().enabled = false;
            return;
        }
        if (PlayerImage == null)
        {
            // No marker is made until Picker.pickedHero is set.
            if (Picker.pickedHero == null)
            {
                return;
            }
            GameObject playerArrow = null;
            _pickedSent = Picker.TeamIndex == 0;
            Vector3 localScale;
            // Non-bot creeps use the creep arrows at 0.4 scale; every other unit uses full-size
            // arrows.
            if (_characteristics.IsCreep && !_characteristics.IsBot) {
                playerArrow = GameObject.Find(_characteristics.IsSentinel != _pickedSent ? "CreepArrowEnemy" : "CreepArrow");
                localScale = new Vector3(0.4f, 0.4f, 0.4f);
            }
            else
            {
                // Only a locally owned, non-bot unit gets the plain PlayerArrow.
                if(_controller.PhotonViewObject.isMine && !_characteristics.IsBot)
                    playerArrow = GameObject.Find("PlayerArrow");
                else {
                    if (_characteristics.IsBot)
                    {
                        playerArrow = GameObject.Find(_characteristics.IsSentinel == _pickedSent ? "PlayerArrowOrange" : "PlayerArrowEnemyOrange");
                    }
                    else
                    {
                        playerArrow = GameObject.Find(_characteristics.IsSentinel == _pickedSent ? "PlayerArrowBlue" : "PlayerArrowEnemy");
                    }
                }
                localScale = new Vector3(1, 1, 1);
            }
            // If the template is missing, the attempt is repeated on the next step.
            if(playerArrow == null)
            {
                return;
            }
            GameObject clone = Instantiate(playerArrow);
            if(clone == null)
            {
                return;
            }
            clone.GetComponent<Image>().enabled = true;
            // Parenting to the template's parent places the clone in the same UI container.
            clone.transform.SetParent(playerArrow.transform.parent);
            clone.transform.localScale = localScale;
            PlayerImage = clone.GetComponent<RectTransform>();
        }
        if (PlayerImage != null)
        {
            SetPosition();
            // Own-side markers stay visible; other-side ones follow fog visibility on every step.
            if (_characteristics.IsSentinel != _pickedSent)
            {
                if(_fogTransmitter.visibleTargets.Contains(_characteristics.MainRenderer.transform))
                    PlayerImage.GetComponent<Image>().enabled = true;
                else
                    PlayerImage.GetComponent<Image>().enabled = false;
            }
        }
    }

    private void OnDestroy()
    {
        if(PlayerImage != null)
        {
            Destroy(PlayerImage.gameObject);
        }
    }

    /// <summary>
    /// Maps world x and z to the marker's local x and y with a 150 offset, and turns the marker
    /// opposite to the unit's yaw. Example: a unit at x 200, z 100 with yaw 90 gets local position
    /// (50, -50) and z rotation -90.
    /// </summary>
    private void SetPosition()
    {
		PlayerImage.localPosition = new Vector3(transform.position.x - 150, transform.position.z - 150, 0);
		PlayerImage.localEulerAngles = new Vector3(0, 0, transform.localEulerAngles.y * -1);
	}

}
