/*
 * Drives the UI from typed commands and prints it back as text. Execute parses a line, finds the
 * component type by its simple name, takes the index-th active instance from Find, and Apply then
 * sets a field's control or calls a method by reflection. Screen prints each visible text, control
 * value or image, labelled like "SettingsWindow[0]" in the same Find order, so a printed label can
 * be typed back as a target. Errors come back as text starting with "!".
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using UnityStandIn;
using Object = UnityEngine.Object;

namespace LanrolinPlayer
{
    /// <summary>
    /// The user's typed lines: <c>Type[i].member value…</c> calls a method (a button's click) or sets a field's input
    /// field, toggle, slider or dropdown (raising its change event); <c>screen</c> prints the texts of the active UI.
    /// </summary>
    public static class TypedInput
    {
        /// <summary>
        /// For "SettingsWindow[0]._languageDropdown Russian" the groups are the type, the index 0,
        /// the member and the argument "Russian". The argument group is absent when nothing follows
        /// the member.
        /// </summary>
        static readonly Regex Command = new Regex(@"^(\w+)\[(\d+)\]\.(\w+)(?:\s+(.*))?$");
        const BindingFlags Members = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

        /// <summary>Runs one line; returns what it answers (an error starts with "!").</summary>
        public static string Execute(string line)
        {
            Match match = Command.Match(line.Trim());
            if (!match.Success) return $"! not understood: {line}";
            Type type = FindType(match.Groups[1].Value);
            if (type == null) return $"! no such type: {match.Groups[1].Value}";
            int index = int.Parse(match.Groups[2].Value);
            List<Component> found = Find(type).ToList();
            // The index counts only instances on active objects, so the same command can reach a
            // different component once windows open or close.
            if (index >= found.Count) return $"! {type.Name}[{index}] is not on the screen ({found.Count} found)";
            Component target = found[index];
            string member = match.Groups[3].Value;
            string argument = match.Groups[4].Success ? match.Groups[4].Value.Trim() : null;
            try
            {
                return Apply(target, member, argument);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e);
                return $"! {member} failed: {(e.InnerException ?? e).Message}";
            }
            catch (Exception e)
            {
                return $"! {e.Message}";
            }
        }

        public static IEnumerable<Component> Find(Type type) =>
            Host.SceneObjects().Where(go => go.activeInHierarchy).SelectMany(go => go.GetComponents<Component>()).Where(type.IsInstanceOfType);

        /// <summary>
        /// Searches the app's assembly before UnityEngine's and takes the first Component type with
        /// a matching simple name, so a name found in both resolves to the app's type.
        /// </summary>
        static Type FindType(string name) =>
            new[] { typeof(LanrolinApplication).Assembly, typeof(GameObject).Assembly }
                .SelectMany(a => a.GetTypes()).FirstOrDefault(t => t.Name == name && typeof(Component).IsAssignableFrom(t));

        static string Apply(Component target, string member, string argument)
        {
            // Walks up the base types with DeclaredOnly because GetField with NonPublic does not
            // return a base class's private fields. A field found here wins over a method with the
            // same name.
            for (Type t = target.GetType(); t != null; t = t.BaseType)
            {
                FieldInfo field = t.GetField(member, Members | BindingFlags.DeclaredOnly);
                if (field != null) return SetControl(field.GetValue(target), member, argument, value => field.SetValue(target, value), field.FieldType);
            }
            // Among overloads it prefers the parameter count closest to one when there is an
            // argument, or zero when there is none. OrderBy is stable, so ties keep reflection
            // order.
            MethodInfo method = target.GetType().GetMethods(Members).Where(m => m.Name == member)
                .OrderBy(m => Math.Abs(m.GetParameters().Length - (argument == null ? 0 : 1))).FirstOrDefault();
            if (method == null) return $"! {target.GetType().Name} has no {member}";
            object[] args = Arguments(method.GetParameters(), argument);
            object result = method.Invoke(target, args);
            // A Task result is not awaited: the reply only says the call started.
            return result is Task ? $"{member}: started" : $"{member}: done";
        }

        static string SetControl(object control, string member, string argument, Action<object> setField, Type fieldType)
        {
            switch (control)
            {
                // An input field gets the argument, or empty text if there is none; a toggle with
                // no argument flips its state.
                case TMP_InputField input: input.text = argument ?? ""; break;
                case Toggle toggle: toggle.isOn = argument == null ? !toggle.isOn : ParseBool(argument); break;
                case Slider slider: slider.value = float.Parse(argument, CultureInfo.InvariantCulture); break;
                case TMP_Dropdown dropdown:
                    // A numeric argument is the option index; otherwise the option's text is
                    // looked up, so "1" and "Russian" pick the same language entry.
                    dropdown.value = int.TryParse(argument, out int i) ? i : dropdown.options.FindIndex(o => o.text == argument);
                    break;
                case Dropdown dropdown:
                    dropdown.value = int.TryParse(argument, out int j) ? j : dropdown.options.FindIndex(o => o.text == argument);
                    break;
                case Button button:
                    // A button is clicked only when it is active, enabled and interactable;
                    // otherwise the press is refused with an error.
                    if (!button.isActiveAndEnabled || !button.interactable) return $"! {member} can't be pressed now";
                    button.onClick.Invoke();
                    return $"{member}: pressed";
                default:
                    // Any other field is overwritten with the argument parsed for the field's
                    // declared type.
                    setField(Parse(argument, fieldType));
                    break;
            }
            return $"{member}: {argument}";
        }

        static object[] Arguments(ParameterInfo[] parameters, string argument)
        {
            // With no parameters, Invoke takes null. One parameter receives the whole argument,
            // spaces included. More parameters take space-separated words, and once the words run
            // out each remaining parameter gets its default or null.
            if (parameters.Length == 0) return null;
            if (parameters.Length == 1) return new[] { argument == null && parameters[0].HasDefaultValue ? parameters[0].DefaultValue : Parse(argument, parameters[0].ParameterType) };
            string[] parts = (argument ?? "").Split(' ', StringSplitOptions.RemoveEmptyEntries);
            return parameters.Select((p, i) => i < parts.Length ? Parse(parts[i], p.ParameterType) : p.HasDefaultValue ? p.DefaultValue : null).ToArray();
        }

        static bool ParseBool(string text) => text == "1" || text.Equals("on", StringComparison.OrdinalIgnoreCase) || text.Equals("true", StringComparison.OrdinalIgnoreCase);

        /// <summary>A typed value: numbers, flags, text, vectors "x,y", and input contexts "phase [value]".</summary>
        static object Parse(string text, Type type)
        {
            if (type == typeof(string)) return text ?? "";
            // A bool with no text means true, so naming a plain bool field without an argument
            // sets it.
            if (type == typeof(bool)) return ParseBool(text ?? "true");
            if (type == typeof(int)) return int.Parse(text, CultureInfo.InvariantCulture);
            if (type == typeof(float)) return float.Parse(text, CultureInfo.InvariantCulture);
            if (type.IsEnum) return Enum.Parse(type, text, true);
            if (type == typeof(Vector2)) return ParseVector(text);
            if (type == typeof(InputAction.CallbackContext))
            {
                // No text means "performed" with value 1. "started 0.5" gives a float value and
                // "performed 1,0" a Vector2, chosen by the comma.
                string[] parts = (text ?? "performed").Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
                var phase = (InputActionPhase)Enum.Parse(typeof(InputActionPhase), parts[0], true);
                string value = parts.Length > 1 ? parts[1] : null;
                if (value == null) return InputAction.Context("typed", phase, 1f);
                return value.Contains(',') ? InputAction.Context("typed", phase, ParseVector(value)) : InputAction.Context("typed", phase, float.Parse(value, CultureInfo.InvariantCulture));
            }
            throw new ArgumentException($"can't type a {type.Name}");
        }

        static Vector2 ParseVector(string text)
        {
            string[] xy = text.Split(',');
            return new Vector2(float.Parse(xy[0], CultureInfo.InvariantCulture), float.Parse(xy[1], CultureInfo.InvariantCulture));
        }

        /// <summary>The texts of the UI a user sees now: hidden windows (a transparent CanvasGroup) and inactive objects left out.</summary>
        public static string Screen()
        {
            var text = new StringBuilder();
            var counters = new Dictionary<Component, string>();
            foreach (GameObject root in Host.SceneObjects().Where(go => go.transform.parent == null && go.activeInHierarchy))
                Describe(root, "", text, counters);
            return text.ToString();
        }

        static void Describe(GameObject go, string owner, StringBuilder text, Dictionary<Component, string> names)
        {
            if (!go.activeSelf) return;
            CanvasGroup group = go.GetComponent<CanvasGroup>();
            // A CanvasGroup with alpha 0 or less hides its whole subtree from the printout.
            if (group != null && group.alpha <= 0f) return;
            // The first app-assembly component that is not a Selectable labels the lines for this
            // object and its children until a deeper one replaces it. Objects above any such
            // component print with an empty label.
            Component own = go.GetComponents<Component>().FirstOrDefault(c => c.GetType().Assembly == typeof(LanrolinApplication).Assembly && c is not Selectable);
            if (own != null) owner = Name(own);
            foreach (Component c in go.GetComponents<Component>())
            {
                // Text inside an input field is skipped because the field itself prints as [text].
                // An Image prints its sprite size, or "<no image>" when it has no sprite and is
                // pure red.
                string value = c switch
                {
                    TMP_InputField input => $"[{input.text}]",
                    TMP_Text tmp when tmp.GetComponentInParent<TMP_InputField>() == null => tmp.text,
                    Text t => t.text,
                    Toggle toggle => toggle.isOn ? "(on)" : "(off)",
                    Slider slider => slider.value.ToString("0.##", CultureInfo.InvariantCulture),
                    TMP_Dropdown dropdown => dropdown.options.Count > 0 ? $"<{dropdown.options[dropdown.value].text}>" : "<>",
                    Dropdown dropdown => dropdown.options.Count > 0 ? $"<{dropdown.options[dropdown.value].text}>" : "<>",
                    Image image when image.sprite != null => $"<image {image.sprite.rect.width}x{image.sprite.rect.height}>",
                    Image image when image.color == Color.red => "<no image>",
                    _ => null
                };
                if (!string.IsNullOrEmpty(value)) text.AppendLine($"{owner} {go.name}: {value}");
            }
            foreach (Transform child in go.transform) Describe(child.gameObject, owner, text, names);
        }

        static string Name(Component component)
        {
            int index = Find(component.GetType()).ToList().IndexOf(component);
            // The index comes from the same Find order that Execute uses, so a "Type[i]" printed
            // here addresses this component.
            return $"{component.GetType().Name}[{index}]";
        }
    }
}
