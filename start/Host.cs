// The host's part: the typed commands. Each command is followed by one frame; `wait` runs more.
using System;
using System.Globalization;
using System.Linq;
using System.Text;
using CnControls;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace GameStart
{
    /// <summary>
    /// Drives the game from typed text: each Run call performs one command on what is visible and
    /// advances the engine by frames.
    /// </summary>
    public class Host
    {
        /// <summary>
        /// Resets the engine and the network process and installs the prefab pool before the scenes
        /// are registered. It also clears the shown-ad record, so ads listed by a later show come
        /// only from this session.
        /// </summary>
        public Host()
        {
            Engine.Reset();
            PhotonNetwork.NewProcess();
            PhotonNetwork.PrefabPool = new Prefabs();
            GoogleMobileAds.ShownAds.List.Clear();
            Scenes.Register();
        }

        public bool Quit { get { return Engine.QuitRequested; } }

        /// <summary>Loads the first scene and runs its first frame.</summary>
        public string Load(string scene)
        {
            Engine.LoadNow(scene);
            Engine.Frame();
            return "";
        }

        /// <summary>Runs one typed command and returns what it prints.</summary>
        public string Run(string line)
        {
            // Words are split on spaces with empty entries dropped, so "click   Quit" reads like
            // "click Quit". The second word, when present, is the object name most commands look
            // up.
            var words = line.Trim().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0) return "";
            var name = words.Length > 1 ? words[1] : null;
            try
            {
                switch (words[0])
                {
                    case "click":
                        var button = Find<Button>(name);
                        // A failed check returns at once and runs no frame. Only a command that
                        // reaches the end of the switch is followed by the single closing frame.
                        if (button == null || !button.enabled || !button.interactable) return "no active button " + name + "\n";
                        button.onClick.Invoke();
                        break;
                    case "type":
                        var field = Find<InputField>(name);
                        if (field == null || !field.interactable) return "no active input field " + name + "\n";
                        // Everything after the field name is the text, so "type LoginFieldText my
                        // name" enters "my name". onEndEdit is then raised as if the player had
                        // finished typing.
                        var text = string.Join(" ", words.Skip(2));
                        field.text = text;
                        field.onEndEdit.Invoke(text);
                        break;
                    case "toggle":
                        var toggle = Find<Toggle>(name);
                        if (toggle == null || !toggle.interactable) return "no active toggle " + name + "\n";
                        // Only a third word of exactly "on" turns it on; "toggle RememberMe" and
                        // "toggle RememberMe off" both turn it off.
                        toggle.isOn = words.Length > 2 && words[2] == "on";
                        break;
                    case "choose":
                        var dropdown = Find<Dropdown>(name);
                        if (dropdown == null || !dropdown.interactable) return "no active dropdown " + name + "\n";
                        var index = int.Parse(words[2], CultureInfo.InvariantCulture);
                        // The index is checked against the options: with three options, "choose X
                        // 3" reports no choice 3 and changes nothing.
                        if (index < 0 || index >= dropdown.options.Count) return "no choice " + index + " in " + name + "\n";
                        dropdown.value = index;
                        break;
                    case "press":
                        var pressed = GameObject.Find(name);
                        // press and release go through EventSystem, so an object can stay held
                        // across several commands until a release names it.
                        if (pressed == null || !ScreenText.Visible(pressed)) return "no active object " + name + "\n";
                        EventSystem.Press(pressed);
                        break;
                    case "release":
                        var released = GameObject.Find(name);
                        if (released == null || !EventSystem.Release(released)) return name + " is not pressed\n";
                        break;
                    case "tap":
                        if (Camera.main == null) return "no camera\n";
                        // The finger is down for one frame and lifted before the closing frame, so
                        // a tap spans two frames.
                        var finger = Input.Press(ScreenPoint(words[1], words[2]));
                        Engine.Frame();
                        Input.Lift(finger);
                        break;
                    case "drag":
                        if (Camera.main == null) return "no camera\n";
                        Vector2 from = ScreenPoint(words[1], words[2]), to = ScreenPoint(words[3], words[4]);
                        var dragging = Input.Press(from);
                        Engine.Frame();
                        // With DragFrames at 5, a drag from screen x 0 to 100 first spends a frame
                        // on the press. It then moves the finger to 20, 40, 60, 80 and 100, one
                        // frame each, and lifts it before the closing frame.
                        for (int i = 1; i <= DragFrames; i++)
                        {
                            Input.MoveTo(dragging, from + (to - from) * ((float)i / DragFrames));
                            Engine.Frame();
                        }
                        Input.Lift(dragging);
                        break;
                    case "stick":
                        var stick = UnityEngine.Object.FindObjectOfType<SimpleJoystick>();
                        if (stick == null) return "no joystick\n";
                        stick.Hold(Number(words[1]), Number(words[2]));
                        break;
                    case "wait":
                        // wait runs its own frames and returns before the closing frame. With no
                        // number, float.Parse gets null and the command ends in the catch below.
                        Engine.Run(Number(name));
                        return "";
                    case "show":
                        // A frame runs first so the text reflects the last command.
                        Engine.Frame();
                        return ScreenText.Show(name);
                    case "peer":
                        var who = words[2];
                        // Any other second word only prints the usage line. The peer's name in the
                        // third word is read even then, so a missing one ends in the catch.
                        var said = name == "join" ? PhotonServer.PeerJoin(who)
                            : name == "leave" ? PhotonServer.PeerLeave(who)
                            : name == "room" ? PhotonServer.PeerRoom(who, words.Length > 3 ? words[3] : null)
                            : "peer join|leave|room NAME";
                        Engine.Frame();
                        return said + "\n";
                    case "quit":
                        // No frame follows quit.
                        Application.Quit();
                        return "";
                    default:
                        return "unknown command " + words[0] + "\n";
                }
            }
            catch (Exception e) when (e is FormatException || e is IndexOutOfRangeException || e is ArgumentNullException)
            {
                // Missing words (IndexOutOfRangeException), numbers that do not parse
                // (FormatException) and an absent number word (ArgumentNullException) all print
                // this line. Other exceptions pass to the caller.
                return "cannot read: " + line + "\n";
            }
            Engine.Frame();
            return "";
        }

        /// <summary>A drag moves the finger over this many frames.</summary>
        const int DragFrames = 5;

        /// <summary>
        /// Numbers use the invariant culture, so "2.5" is read with a dot whatever the machine's
        /// locale.
        /// </summary>
        static float Number(string word) { return float.Parse(word, CultureInfo.InvariantCulture); }

        /// <summary>The screen point over the world point (X, 0, Z), seen through Camera.main.</summary>
        static Vector2 ScreenPoint(string x, string z) { return Camera.main.WorldToScreenPoint(new Vector3(Number(x), 0, Number(z))); }

        /// <summary>A component on the object that NAME (a name or a path) names, if that object is on screen.</summary>
        public static T Find<T>(string name) where T : Component
        {
            // A missing name finds nothing, so "click" alone reports no active button.
            if (name == null) return null;
            var go = GameObject.Find(name);
            // An object that exists but is hidden counts as absent, so these commands act only on
            // what a player could see.
            if (go == null || !ScreenText.Visible(go)) return null;
            return go.GetComponent<T>();
        }
    }

    /// <summary>
    /// What the screen shows: texts, buttons, fields, toggles, lists, images, sliders and music of every visible object,
    /// where each visible unit stands, and (for the whole scene) where the main camera is, the ads shown and the sounds played since the last show.
    /// </summary>
    public static class ScreenText
    {
        /// <summary>
        /// Visible means active in the hierarchy with no disabled Canvas on the object or any
        /// ancestor. A disabled canvas hides its subtree even though those objects stay active.
        /// </summary>
        public static bool Visible(GameObject go)
        {
            if (!go.activeInHierarchy) return false;
            for (var t = go.transform; t != null; t = t.parent)
            {
                var canvas = t.GetComponent<Canvas>();
                if (canvas != null && !canvas.enabled) return false;
            }
            return true;
        }

        public static string Show(string name)
        {
            var sb = new StringBuilder();
            // Without a name every parentless object is a root; with one, only that object is, and
            // a missing one prints "nothing named".
            var roots = name == null
                ? Engine.Objects.Where(g => g.transform.parent == null).ToList()
                : new[] { GameObject.Find(name) }.Where(g => g != null).ToList();
            if (roots.Count == 0) return name == null ? "(nothing on screen)\n" : "nothing named " + name + "\n";
            foreach (var root in roots) Print(root.transform, 0, sb);
            if (name == null)
            {
                if (Camera.main != null) sb.Append(Camera.main.name + ":" + At(Camera.main.transform.position) + "\n");
                foreach (var ad in GoogleMobileAds.ShownAds.List) sb.Append("ad shown: " + ad + "\n");
                // The list is emptied after printing, so each ad appears in one show only. Sounds
                // are likewise taken only by a full-screen show.
                GoogleMobileAds.ShownAds.List.Clear();
            }
            var played = name == null ? AudioSource.TakePlayed() : null;
            if (played != null && played.Count > 0) sb.Append("sounds: ").Append(string.Join(", ", played)).Append('\n');
            return sb.ToString();
        }

        static void Print(Transform t, int depth, StringBuilder sb)
        {
            var go = t.gameObject;
            // An inactive object or a disabled canvas cuts off its whole subtree.
            if (!go.activeSelf) return;
            var canvas = go.GetComponent<Canvas>();
            if (canvas != null && !canvas.enabled) return;
            var line = Describe(go);
            if (line != null) sb.Append(new string(' ', depth * 2)).Append(line).Append('\n');
            // Children of an object that printed nothing keep its depth, so a bare container adds
            // no indent: a button under an empty panel prints at the panel's level.
            foreach (Transform child in t) Print(child, line != null ? depth + 1 : depth, sb);
        }

        /// <summary>
        /// A unit: an object that walks (a NavMeshAgent) or is animated with no walker above it, shown
        /// when it has no renderer or an enabled one (fog of war switches them off).
        /// </summary>
        static bool IsUnit(GameObject go)
        {
            bool walks = go.GetComponent<NavMeshAgent>() != null;
            // An animated object under a walker is skipped, so a walking unit's model is not
            // listed as a second unit.
            if (!walks && (go.GetComponent<Animator>() == null || go.GetComponentInParent<NavMeshAgent>() != null)) return false;
            var renderers = go.GetComponentsInChildren<Renderer>();
            // Fog of war disables renderers, so a unit whose renderers are all off gets no
            // position.
            return renderers.Length == 0 || renderers.Any(r => r.enabled);
        }

        /// <summary>
        /// Only x and z are printed, with one decimal: (0, 0, -105) prints " at 0.0, -105.0".
        /// </summary>
        static string At(Vector3 p) { return " at " + p.x.ToString("0.0", CultureInfo.InvariantCulture) + ", " + p.z.ToString("0.0", CultureInfo.InvariantCulture); }

        static string Describe(GameObject go)
        {
            var parts = new StringBuilder();
            var input = go.GetComponent<InputField>();
            var button = go.GetComponent<Button>();
            var toggle = go.GetComponent<Toggle>();
            var text = go.GetComponent<Text>();
            var image = go.GetComponent<Image>();
            var dropdown = go.GetComponent<Dropdown>();
            var audio = go.GetComponent<AudioSource>();
            var slider = go.GetComponent<Slider>();
            // Input field, toggle, dropdown and button exclude one another in that order, so a
            // toggle that also has a Button shows only (on) or (off).
            if (input != null) parts.Append("[" + input.text + "]");
            else if (toggle != null) parts.Append(toggle.isOn ? "(on)" : "(off)");
            else if (dropdown != null) parts.Append("{" + (dropdown.value < dropdown.options.Count ? dropdown.options[dropdown.value].text : "") + "}");
            else if (button != null) parts.Append(button.enabled && button.interactable ? "<button>" : "<button, disabled>");
            // An input field's text is already in the brackets, so its Text is not repeated. A
            // Text on the same object as a button adds the quoted text after <button>.
            if (text != null && text.enabled && text.text.Length > 0 && input == null) parts.Append((parts.Length > 0 ? " " : "") + "\"" + text.text + "\"");
            if (image != null && image.enabled && image.sprite != null)
                parts.Append(" image " + (image.sprite.name.Length > 0 ? image.sprite.name : image.sprite.texture.width + "x" + image.sprite.texture.height));
            // Fill appears only below 1, as fill 0.25 for a quarter-filled image.
            if (image != null && image.enabled && image.fillAmount < 1f) parts.Append(" fill " + image.fillAmount.ToString("0.00", CultureInfo.InvariantCulture));
            // A tower bar at full health prints 1300/1300.
            if (slider != null) parts.Append(" " + slider.value.ToString("0", CultureInfo.InvariantCulture) + "/" + slider.maxValue.ToString("0", CultureInfo.InvariantCulture));
            if (audio != null && audio.enabled && audio.isPlaying) parts.Append(" playing " + (audio.clip != null ? audio.clip.name : "sound"));
            if (IsUnit(go)) parts.Append(At(go.transform.position));
            // Objects with nothing to describe return null and print no line.
            return parts.Length == 0 ? null : go.name + ": " + parts.ToString().Trim();
        }
    }
}
