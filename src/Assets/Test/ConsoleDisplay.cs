using UnityEngine;
using UnityEngine.UI;

namespace Assets.Test
{
    /// <summary>
    /// Shows the last connection note of the match (ConsoleString) on its Text.
    /// </summary>
    public class ConsoleDisplay : MonoBehaviour
    {
        public static string ConsoleString = string.Empty;

        private Text _text;

        private void Start()
        {
            _text = GetComponent<Text>();
        }

        private void Update()
        {
            if (_text.text != ConsoleString)
            {
                _text.text = ConsoleString;
            }
        }
    }
}
