/*
 * Reads and writes Photon player custom properties. When no player is given it falls back to the
 * master client, and it can append a view id to each key so one base name holds separate values.
 * Writes go out through SetCustomProperties, and reads come from the player's CustomProperties
 * table.
 */
using ExitGames.Client.Photon;

namespace Assets.Scripts.General.Helpers
{
    public class PhotonHelper
    {
        public static void UpdateCustomProperty<T>(PhotonPlayer player, string propName, T propValue,
            int additionalPhotonViewId = -1)
        {
            if (player == null)
            {
                // If there is no master client either, such as outside a room, nothing is sent.
                player = PhotonNetwork.masterClient;
            }

            // A view id of -1 leaves the key as it is; any other id is appended as text, so
            // "TeamID" with id 7 becomes "TeamID7".
            propName += additionalPhotonViewId == -1 ? string.Empty : additionalPhotonViewId.ToString();

            var props = new Hashtable {{propName, propValue}};
            if (player != null)
                player.SetCustomProperties(props);
        }

        /// <summary>
        /// The stored object is cast straight to T, so a value stored as int but read as long
        /// throws instead of returning the default.
        /// </summary>
        public static T GetCustomPropertyOrDefault<T>(PhotonPlayer player,
            string propName, T defaultValue,
            int additionalPhotonViewId = -1)
        {
            if (player == null)
            {
                player = PhotonNetwork.masterClient;
            }

            propName += additionalPhotonViewId == -1 ? string.Empty : additionalPhotonViewId.ToString();

            if (player != null && player.CustomProperties.TryGetValue(propName, out var value))
                return (T)value;
            return defaultValue;
        }

        public static void UpdateCustomProperties(PhotonPlayer player,
            string[] propNames,
            object[] propValues,
            int additionalPhotonViewId = -1)
        {
            if (player == null)
            {
                player = PhotonNetwork.masterClient;
            }

            for (var i = 0; i < propNames.Length; i++)
            {
                // The suffix is written back into the caller's array, and this happens even when
                // nothing is sent afterwards; passing the same array twice appends the id twice.
                propNames[i] += additionalPhotonViewId == -1 ? string.Empty : additionalPhotonViewId.ToString();
            }

            if (player == null)
                return;

            // propValues is indexed by the same position as propNames, so it must be at least as
            // long.
            var customProps = player.CustomProperties ?? new Hashtable();

            for (int i = 0; i < propNames.Length; i++)
            {
                if (customProps.ContainsKey(propNames[i]))
                {
                    customProps[propNames[i]] = propValues[i];
                }
                else
                {
                    customProps.Add(propNames[i], propValues[i]);
                }
            }

            // The existing properties go out together with the new or replaced ones in a single
            // call.
            player.SetCustomProperties(customProps);
        }
    }
}
