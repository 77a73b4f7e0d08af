/*
 * Lists, creates and joins private Photon rooms, which can have an optional password. Private
 * rooms are recognised by a PRIV_ROOM_ name prefix. Update mirrors them into the scroll view,
 * keyed by each list element so the active toggle maps back to its RoomInfo. Creating a room sets
 * a flag that Update watches until the client is inside the room. Update then stores the password
 * as a room property and loads the match scene.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class PrivateRoomsManager: MonoBehaviour {
  public InputField CreateRoomNameInputField;
  public InputField CreateRoomPassInputField;
  public Button CreateRoomCreateButton;
  public InputField JoinRoomInputField;
  public Button JoinRoomCreateButton;
  public GameObject CreateRoomAnim;
  public GameObject JoinRoomAnim;
  public GameObject LobbyAnim;
  public ConnectAndWaitPlayers ConnectAndWait;
  public Button JoinRoomButton;
  public DynamicScrollView ScrollView;
  public ToggleGroup Group;
  private byte _maxRoomPlayers;
  private int _playerReconnectTime;
  private Dictionary < GameObject, RoomInfo > _currentRooms = new Dictionary < GameObject, RoomInfo > ();
  private RoomInfo _selectedRoom;
  private bool _isCreatingPrivateMatch;
  private void Update () {
    if (CreateRoomAnim.activeSelf) {
      if (CreateRoomNameInputField.text == string.Empty) {
        CreateRoomCreateButton.interactable = false;
      } else {
        CreateRoomCreateButton.interactable = true;
      }
    }
    if (JoinRoomAnim.activeSelf) {
      if (JoinRoomInputField.text == string.Empty) {
        JoinRoomCreateButton.interactable = false;
      } else {
        JoinRoomCreateButton.interactable = true;
      }
    }
    // The join button is enabled once any room toggle is active and is not disabled again here.
    if (Group.GetActive () != null) {
      if (!JoinRoomButton.interactable)
        JoinRoomButton.interactable = true;
    }
    if (_isCreatingPrivateMatch && PhotonNetwork.inRoom) {
      _isCreatingPrivateMatch = false;
      PhotonNetwork.player.WipeProps ();
      var pars = new ExitGames.Client.Photon.Hashtable ();
      // An empty password field leaves PWD unset, so JoinRoomByName later joins without asking for
      // one.
      if (CreateRoomPassInputField.text != string.Empty) {
        pars.Add ("PWD", CreateRoomPassInputField.text);
      }
      PhotonNetwork.room.SetCustomProperties (pars);
      ConnectAndWait.LoadingScreen.SetActive (true);
      if (PhotonNetwork.isMasterClient) {
        PhotonNetwork.LoadLevel ("mainMap");
      }
    }
    if (!PhotonNetwork.insideLobby)
      return;
    var roomsAvailable = PhotonNetwork.GetRoomList ();
    foreach (var room in roomsAvailable) {
      if (!room.Name.StartsWith ("PRIV_ROOM_"))
        continue;
      if (!_currentRooms.Values.Contains (room)) {
        // The list shows the name without the prefix, so PRIV_ROOM_alpha appears as alpha.
        var roomElement = ScrollView.AddNewElementRoom (room.Name.Replace ("PRIV_ROOM_", string.Empty));
        _currentRooms.Add (roomElement, room);
      }
    }
    // Removals are gathered first because a dictionary cannot be changed while it is being
    // enumerated.
    var roomsForRemove = new List < GameObject > ();
    foreach (var room in _currentRooms) {
      if (!roomsAvailable.Contains (room.Value))
        roomsForRemove.Add (room.Key);
    }
    foreach (var roomForRemove in roomsForRemove) {
      _currentRooms.Remove (roomForRemove);
      var scrollItem = roomForRemove.GetComponent < ScrollItem > ();
      scrollItem.OnRemoveMe ();
    }
  }
  public void JoinRoomByName () {
    // Throws if no toggle is active, or if the active toggle's object is not one of the listed
    // room elements.
    _selectedRoom = _currentRooms[Group.GetActive ().gameObject];
    var roomProperties = _selectedRoom.CustomProperties;
    // The room is joined directly when it has no properties, no PWD key or an empty PWD. Otherwise
    // the password panel opens and JoinRoomByPassword finishes the join.
    if ((roomProperties == null) || (!roomProperties.ContainsKey ("PWD")) || ((roomProperties.ContainsKey ("PWD")) && (roomProperties["PWD"].Equals (string.Empty)))) {
      ConnectAndWait.LoadingScreen.SetActive (true);
      PhotonNetwork.JoinRoom (_selectedRoom.Name);
    } else {
      LobbyAnim.SetActive (false);
      JoinRoomAnim.SetActive (true);
    }
  }
  public void JoinRoomByPassword () {
    var pass = JoinRoomInputField.text;
    var roomProperties = _selectedRoom.CustomProperties;
    if (roomProperties != null) {
      // A wrong password does nothing and leaves the panel open. _selectedRoom must already have
      // been set by JoinRoomByName.
      if ((roomProperties.ContainsKey ("PWD")) && (roomProperties["PWD"].Equals (pass))) {
        ConnectAndWait.LoadingScreen.SetActive (true);
        PhotonNetwork.JoinRoom (_selectedRoom.Name);
      }
    }
  }
  public void CreateAndJoinPrivateRoom () {
    // The room is named PRIV_ROOM_ plus the typed name. Listing PWD for the lobby makes the room
    // list carry the password that is checked when joining. A false return hides the loading
    // screen.
    if (PhotonNetwork.JoinOrCreateRoom ("PRIV_ROOM_" + CreateRoomNameInputField.text, new RoomOptions () {
        MaxPlayers = _maxRoomPlayers,
          PlayerTtl = _playerReconnectTime,
          CustomRoomPropertiesForLobby = new [] { "PWD" }
      }, null)) {
      _isCreatingPrivateMatch = true;
      Debug.Log ("The D2S: Creating match..");
    } else {
      ConnectAndWait.LoadingScreen.SetActive (false);
    }
  }
}
