/*
 * Renders the scene hierarchy as indented text and performs clicks, typing and choices on objects
 * named by slash-separated paths. Find starts at the roots from EngineLoop.Roots and hands them to
 * Match, which goes down one path part per level. Show writes either every active root or the one
 * found object through Write, which adds the Describe output of each enabled component. Click,
 * Type and Choose first check the target control with Reachable. They then run the gesture through
 * Deliver, which sets EventSystem.PointerOverUi for the length of the gesture.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using BrivaTec.MisaRia.Simulator.UI.Maps;
using ChartAndGraph;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace MisaRia.Player
{
    /// <summary>
    /// The screen as text (show) and the UI gestures (click, type, choose) on the objects a path names.
    /// </summary>
    public static class ScreenText
    {
        /// <summary>Finds the first active object that a path of names from a scene root leads to; "Name[2]" takes the third child of that name.</summary>
        public static GameObject Find(string path)
        {
            // Trimming slashes first makes "/Canvas/Panel/" and "Canvas/Panel" the same path.
            var parts = path.Trim('/').Split('/');
            // Gives null when no active object matches the whole path.
            return Match(EngineLoop.Roots().Select(r => r.transform), parts, 0)?.gameObject;
        }

        private static Transform Match(IEnumerable<Transform> candidates, string[] parts, int index)
        {
            // "Item[2]" splits into the name "Item" and the index 2, while a part with no trailing
            // bracketed number is taken whole as the name.
            var m = Regex.Match(parts[index], @"^(.*)\[(\d+)\]$");
            string name = m.Success ? m.Groups[1].Value : parts[index];
            var named = candidates.Where(t => t.name == name).ToList();
            if (m.Success)
            {
                // The index counts all same-named siblings, including inactive ones. "Item[1]"
                // picks the second Item even when the first is inactive, and it gives nothing if
                // that second Item is inactive.
                int i = int.Parse(m.Groups[2].Value);
                named = i < named.Count ? new List<Transform> { named[i] } : new List<Transform>();
            }
            // This is a depth-first search that backtracks. If one same-named candidate's subtree
            // lacks the rest of the path, the next candidate is tried, so the first full match in
            // hierarchy order wins.
            foreach (var t in named.Where(t => t.gameObject.activeInHierarchy))
            {
                if (index == parts.Length - 1)
                {
                    return t;
                }
                // Enumerating a Transform yields its direct children, which become the candidates
                // for the next path part.
                var found = Match(t.Cast<Transform>(), parts, index + 1);
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }

        public static string Show(string path)
        {
            var text = new StringBuilder();
            // A null path means the whole scene rather than a lookup.
            if (path == null)
            {
                // Roots and children are filtered on activeSelf, which hides a whole inactive
                // branch.
                foreach (var root in EngineLoop.Roots().Where(r => r.activeSelf))
                {
                    Write(root.transform, 0, text);
                }
            }
            else
            {
                var target = Find(path);
                if (target == null)
                {
                    return $"not found: {path}";
                }
                Write(target.transform, 0, text);
            }
            // Drops the newline after the last object, so an empty scene gives "".
            return text.ToString().TrimEnd('\n');
        }

        private static void Write(Transform t, int depth, StringBuilder text)
        {
            // Indents two spaces per level, so a grandchild line starts with four spaces.
            text.Append(' ', depth * 2).Append(t.name);
            foreach (var c in t.gameObject.GetComponents<Component>())
            {
                string state = Describe(c);
                if (!string.IsNullOrEmpty(state))
                {
                    text.Append(' ').Append(state);
                }
            }
            text.Append('\n');
            foreach (Transform child in t)
            {
                if (child.gameObject.activeSelf)
                {
                    Write(child, depth + 1, text);
                }
            }
        }

        /// <summary>
        /// Keeps at most three decimals, drops trailing zeros and always uses a dot: 1.23456 gives
        /// "1.235" and 2f gives "2".
        /// </summary>
        private static string F(float value) => value.ToString("0.###", CultureInfo.InvariantCulture);

        /// <summary>
        /// Escaping newlines keeps each object on one output line, and null text shows as "".
        /// </summary>
        private static string Quote(string text) => "\"" + (text ?? "").Replace("\n", "\\n") + "\"";

        private static string Disabled(Selectable control) => control.interactable ? "" : ", not interactable";

        private static string Describe(Component c)
        {
            // A disabled behaviour is left out entirely, even a disabled text or toggle.
            if (c is Behaviour behaviour && !behaviour.enabled)
            {
                return null;
            }
            switch (c)
            {
                case RawImage raw:
                    return $"[raw image: {TextureName(raw.texture)} alpha={F(raw.color.a)}]";
                case Image image:
                    // The fill is shown only for partial fills: 0.5 adds " fill=0.5", while a full
                    // image adds nothing.
                    string fill = image.fillAmount < 1f ? $" fill={F(image.fillAmount)}" : "";
                    return $"[image: {SpriteName(image.sprite)}{fill}{Icon(image)}]";
                case AnyChart chart:
                    return $"[chart: {chart.Describe()}]";
                case TMP_Text label:
                    return $"[text: {Quote(label.text)}]";
                case Button button:
                    // An interactable button adds nothing, so only the not-interactable state is
                    // marked.
                    return button.interactable ? null : "[button: not interactable]";
                case Toggle toggle:
                    return $"[toggle: {(toggle.isOn ? "on" : "off")}{Disabled(toggle)}]";
                case TMP_InputField input:
                    return $"[input: {Quote(input.text)}{Disabled(input)}]";
                case TMP_Dropdown dropdown:
                    // Prints the selected index followed by all option texts, e.g. [dropdown: 1 of
                    // "Low", "High"].
                    return $"[dropdown: {dropdown.value} of {string.Join(", ", dropdown.options.Select(o => Quote(o.text)))}{Disabled(dropdown)}]";
                case Slider slider:
                    return $"[slider: {F(slider.value)}{Disabled(slider)}]";
                default:
                    return null;
            }
        }

        /// <summary>
        /// Where an icon of a map stands: its local and anchored positions added (the stand-in keeps them apart, as no
        /// layout is computed), its scale, its turn and its colour.
        /// </summary>
        private static string Icon(Image image)
        {
            // Only images under a Map or MiniMap get placement details.
            if (image.GetComponentInParent<Map>() == null && image.GetComponentInParent<MiniMap>() == null)
            {
                return "";
            }
            var t = (RectTransform)image.transform;
            // A localPosition of (10, 0) and an anchoredPosition of (5, 3) print as "at (15, 3)".
            var at = (Vector2)t.localPosition + t.anchoredPosition;
            var c = image.color;
            return $" at ({F(at.x)}, {F(at.y)}) scale {F(t.localScale.x)} turn {F(t.localEulerAngles.z)} color ({F(c.r)}, {F(c.g)}, {F(c.b)})";
        }

        private static string TextureName(Texture texture)
            => texture == null ? "none" : $"{(string.IsNullOrEmpty(texture.name) ? "texture" : texture.name)} {texture.width}x{texture.height}";

        private static string SpriteName(Sprite sprite)
            => sprite == null ? "none" : string.IsNullOrEmpty(sprite.name) ? "sprite" : sprite.name;

        /// <summary>
        /// A left click: it goes to the nearest object from the target up that handles clicks, as Unity's
        /// event system sends it; a control that is not interactable takes no click.
        /// </summary>
        public static void Click(GameObject target)
        {
            var handler = target.transform;
            // Climbs to the nearest object, the target or one of its ancestors, that has a
            // Selectable or a click handler.
            while (handler != null && handler.GetComponent<Selectable>() == null && handler.GetComponent<IPointerClickHandler>() == null)
            {
                handler = handler.parent;
            }
            var control = handler?.GetComponent<Selectable>();
            // An inactive or non-interactable Selectable swallows the click. A handler object
            // without a Selectable is always reached.
            if (handler == null || control != null && !Reachable(control))
            {
                return;
            }
            Deliver(() =>
            {
                if (control is Button button)
                {
                    button.onClick.Invoke();
                }
                else if (control is Toggle toggle)
                {
                    // A toggle is flipped here, before the click handlers of the same object run.
                    toggle.isOn = !toggle.isOn;
                }
                var pointer = new PointerEventData(EventSystem.current) { button = PointerEventData.InputButton.Left };
                foreach (var receiver in handler.GetComponents<IPointerClickHandler>())
                {
                    // Only click handlers that are active and enabled receive the event.
                    if (receiver is Behaviour b && b.isActiveAndEnabled)
                    {
                        receiver.OnPointerClick(pointer);
                    }
                }
            });
        }

        /// <summary>Selects an input field, sets its text as typing would, then ends the edit.</summary>
        public static void Type(GameObject target, string text)
        {
            var field = target.GetComponent<TMP_InputField>();
            if (field == null)
            {
                Console.Out.WriteLine($"not an input field: {target.name}");
                return;
            }
            if (!Reachable(field))
            {
                return;
            }
            Deliver(() =>
            {
                // The field first gets onSelect with its old text, then its new text, then
                // onEndEdit with that new text.
                field.onSelect.Invoke(field.text);
                field.text = text;
                field.onEndEdit.Invoke(field.text);
            });
        }

        /// <summary>Picks a dropdown's option by index, or sets a slider's value.</summary>
        public static void Choose(GameObject target, string value)
        {
            var dropdown = target.GetComponent<TMP_Dropdown>();
            var slider = target.GetComponent<Slider>();
            if (dropdown == null && slider == null)
            {
                Console.Out.WriteLine($"not a dropdown or slider: {target.name}");
                return;
            }
            // Invariant parsing reads "0.5" the same way in any locale. Text that is not a number
            // prints a message and changes nothing.
            if (!float.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out float number))
            {
                Console.Out.WriteLine($"not a number: {value}");
                return;
            }
            // If a dropdown exists but is unreachable, a slider on the same object gets the value
            // instead.
            if (dropdown != null && Reachable(dropdown))
            {
                // The cast truncates toward zero, so "2.9" selects option 2.
                Deliver(() => dropdown.value = (int)number);
            }
            else if (slider != null && Reachable(slider))
            {
                Deliver(() => slider.value = number);
            }
        }

        /// <summary>
        /// False for an inactive object, a disabled component or interactable set to false.
        /// </summary>
        private static bool Reachable(Selectable control) => control.isActiveAndEnabled && control.interactable;

        /// <summary>Runs a UI gesture with the pointer over the UI, as EventSystem.IsPointerOverGameObject reports it.</summary>
        private static void Deliver(Action gesture)
        {
            EventSystem.PointerOverUi = true;
            try
            {
                gesture();
            }
            finally
            {
                // The flag is reset in finally, so it does not stay set if the gesture throws.
                EventSystem.PointerOverUi = false;
            }
        }
    }
}
