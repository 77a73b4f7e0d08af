// The host's part: the scene builders, in place of the scene files. Each builds the objects, names,
// components and inspector links that the scripts look up and call; no logic of the game lives here.
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace GameStart
{
    public static partial class Scenes
    {
        /// <summary>
        /// Ties each scene name to the method below that builds that scene's objects, so loading a
        /// scene by one of these names runs its builder.
        /// </summary>
        public static void Register()
        {
            SceneManager.Register("loginScene", LoginScene);
            SceneManager.Register("menuScene", MenuScene);
            SceneManager.Register("mainMap", MainMap);
        }

        // ---- helpers for building objects ----------------------------------------------

        static GameObject Node(string name, Transform parent = null, bool active = true)
        {
            var go = new GameObject(name);
            // Passing false keeps the new object's local position, rotation and scale as they are,
            // so a fresh node sits at its parent's origin instead of keeping its world pose.
            if (parent != null) go.transform.SetParent(parent, false);
            // Passing active false lets a builder add components and links before the object
            // wakes.
            go.SetActive(active);
            return go;
        }

        static T With<T>(GameObject go, Action<T> setup = null) where T : Component
        {
            var c = go.AddComponent<T>();
            // The setup runs only after AddComponent returns, so anything the component does when
            // it is added sees its default field values, not those set here.
            setup?.Invoke(c);
            return c;
        }

        static Canvas Canvas(string name, bool enabled = true)
        {
            var canvas = With<Canvas>(Node(name));
            canvas.enabled = enabled;
            return canvas;
        }

        static Text Label(string name, Transform parent, string text = "")
        {
            return With<Text>(Node(name, parent), t => t.text = text);
        }

        /// <summary>A text whose words come from the translation file under this key.</summary>
        static Text Localized(string name, Transform parent, string key)
        {
            var text = Label(name, parent);
            // The LocalizedText sits on the same object as the Text and carries only the key; the
            // Text starts with empty words.
            With<LocalizedText>(text.gameObject, l => l.key = key);
            return text;
        }

        static Button Button(string name, Transform parent, UnityAction onClick, string key = null)
        {
            var button = With<Button>(Node(name, parent));
            With<Image>(button.gameObject);
            if (onClick != null) button.onClick.AddListener(onClick);
            // The label is a child named after the button plus "Label": Button("Play", …, "play")
            // makes a child "PlayLabel" with the key "play".
            if (key != null) Localized(name + "Label", button.transform, key);
            return button;
        }

        static InputField Field(string name, Transform parent, UnityAction<string> onChange)
        {
            var field = With<InputField>(Node(name, parent));
            if (onChange != null) field.onValueChanged.AddListener(onChange);
            return field;
        }

        static Toggle Toggle(string name, Transform parent, UnityAction<bool> onChange, string key = null)
        {
            var toggle = With<Toggle>(Node(name, parent));
            if (onChange != null) toggle.onValueChanged.AddListener(onChange);
            if (key != null) Localized(name + "Label", toggle.transform, key);
            return toggle;
        }
    }
}
