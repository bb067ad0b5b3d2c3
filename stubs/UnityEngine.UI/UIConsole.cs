// Stand-in for the player's finger and eyes on Unity's UI: console words click, toggle, type and screen (not Unity API).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using TMPro;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public static class UIConsole
    {
        // click PATH [seconds]   pointer down (held that long), up and click on the object, as a finger on the screen
        // toggle PATH on|off     sets the Toggle (onValueChanged fires when it changes)
        // type PATH text...      sets a TMP_InputField's text (onValueChanged, onEndEdit) or a Dropdown's value (a number)
        // scroll PATH dy          drags the list of the ScrollRect at (or above) PATH by dy (> 0: the content moves up)
        // screen                 prints every shown text, input, button, toggle and dropdown with its object path
        public static void Register()
        {
            EngineHost.RegisterCommand("click", Click);
            EngineHost.RegisterCommand("toggle", ToggleCommand);
            EngineHost.RegisterCommand("type", TypeCommand);
            EngineHost.RegisterCommand("scroll", Scroll);
            EngineHost.RegisterCommand("screen", args => Console.Write(Screen()));
        }

        public static string PathOf(Transform t)
        {
            string path = t.name;
            for (t = t.parent; t != null; t = t.parent)
                path = t.name + "/" + path;
            return path;
        }

        // The longest leading words that name an object are the path (names may hold spaces); the rest are returned.
        private static GameObject Resolve(string word, string[] args, out string path, out string[] rest)
        {
            path = string.Join(" ", args);
            rest = new string[0];
            for (int n = args.Length; n >= 1; n--)
            {
                string p = string.Join(" ", args, 0, n);
                GameObject go = EngineHost.FindPath(p);
                if (go == null) continue;
                path = p;
                rest = new string[args.Length - n];
                Array.Copy(args, n, rest, 0, rest.Length);
                if (!go.activeInHierarchy) { Console.WriteLine(word + ": " + p + " is not shown (inactive)"); return null; }
                return go;
            }
            Console.WriteLine(args.Length == 0 ? word + ": a path is needed" : word + ": no object at " + path);
            return null;
        }

        private static bool Usable(string word, string path, Selectable s)
        {
            if (s.isActiveAndEnabled && s.IsInteractable()) return true;
            Console.WriteLine(word + ": " + path + " is not interactable");
            return false;
        }

        // The nearest object from go upwards that takes event T, as Unity's event system finds the handler.
        private static List<T> Handlers<T>(GameObject go) where T : class
        {
            List<T> found = new List<T>();
            for (Transform t = go.transform; t != null && found.Count == 0; t = t.parent)
                foreach (MonoBehaviour mb in t.GetComponents<MonoBehaviour>())
                    if (mb.isActiveAndEnabled && mb is T) found.Add(mb as T);
            return found;
        }

        private static void Click(string[] args)
        {
            string path;
            string[] rest;
            GameObject go = Resolve("click", args, out path, out rest);
            if (go == null) return;
            float hold = 0f;
            if (rest.Length > 1 || (rest.Length == 1 && !float.TryParse(rest[0], NumberStyles.Float, CultureInfo.InvariantCulture, out hold)))
            { Console.WriteLine("click: use click PATH [seconds]"); return; }
            List<IPointerDownHandler> downs = Handlers<IPointerDownHandler>(go);
            List<IPointerUpHandler> ups = Handlers<IPointerUpHandler>(go);
            List<IPointerClickHandler> clicks = Handlers<IPointerClickHandler>(go);
            if (downs.Count + ups.Count + clicks.Count == 0) { Console.WriteLine("click: nothing at " + path + " takes a click"); return; }
            foreach (IPointerClickHandler h in clicks)
            {
                Selectable s = h as Selectable;
                if (s != null && !Usable("click", PathOf(s.transform), s)) return;
            }
            PointerEventData data = new PointerEventData(EventSystem.current);
            foreach (IPointerDownHandler h in downs) h.OnPointerDown(data);
            if (hold > 0f) EngineHost.Wait(hold);
            foreach (IPointerUpHandler h in ups) h.OnPointerUp(data);
            foreach (IPointerClickHandler h in clicks) h.OnPointerClick(data);
        }

        private static void ToggleCommand(string[] args)
        {
            string path;
            string[] rest;
            GameObject go = Resolve("toggle", args, out path, out rest);
            if (go == null) return;
            string last = rest.Length == 1 ? rest[0].ToLowerInvariant() : "";
            if (last != "on" && last != "off") { Console.WriteLine("toggle: use toggle PATH on|off"); return; }
            Toggle toggle = go.GetComponent<Toggle>();
            if (toggle == null) { Console.WriteLine("toggle: no Toggle at " + path); return; }
            if (Usable("toggle", path, toggle)) toggle.isOn = last == "on";
        }

        // A finger's drag: the content moves and the ScrollRect keeps the drag's speed; onValueChanged fires after the frame.
        private static void Scroll(string[] args)
        {
            string path;
            string[] rest;
            float dy;
            GameObject go = Resolve("scroll", args, out path, out rest);
            if (go == null) return;
            List<ScrollRect> rects = Handlers<ScrollRect>(go);
            if (rects.Count == 0 || rest.Length != 1 || !float.TryParse(rest[0], NumberStyles.Float, CultureInfo.InvariantCulture, out dy))
            { Console.WriteLine("scroll: use scroll PATH dy (a ScrollRect at or above PATH)"); return; }
            rects[0].content.anchoredPosition += new Vector2(0f, dy);
            rects[0].velocity = new Vector2(0f, dy / Time.deltaTime);
            EngineHost.Frame();
        }

        private static void TypeCommand(string[] args)
        {
            string path;
            string[] rest;
            GameObject go = Resolve("type", args, out path, out rest);
            if (go == null) return;
            string text = string.Join(" ", rest);
            TMP_InputField input = go.GetComponent<TMP_InputField>();
            Dropdown dropdown = go.GetComponent<Dropdown>();
            int index;
            if (input != null)
            {
                if (!Usable("type", path, input)) return;
                input.text = text;
                input.onEndEdit.Invoke(input.text);
            }
            else if (dropdown != null && int.TryParse(text, out index))
            {
                if (Usable("type", path, dropdown)) dropdown.value = index;
            }
            else Console.WriteLine("type: no input field (or dropdown with a number) at " + path);
        }

        // The stand-in for the renderer: what the player would see, one line an element, in hierarchy order.
        public static string Screen()
        {
            StringBuilder sb = new StringBuilder();
            foreach (GameObject go in EngineHost.AllObjects)
                if (go.transform.parent == null) Print(go.transform, sb);
            return sb.ToString();
        }

        private static string Quote(string s)
        {
            return "\"" + (s ?? "").Replace("\n", "\\n") + "\"";
        }

        private static void Print(Transform t, StringBuilder sb)
        {
            if (!t.gameObject.activeSelf) return;
            string path = PathOf(t);
            foreach (Behaviour c in t.GetComponents<Behaviour>())
            {
                if (!c.enabled) continue;
                Selectable s = c as Selectable;
                string state = s != null && !s.IsInteractable() ? " (not interactable)" : "";
                if (c is Text) sb.Append("text     ").Append(path).Append(": ").Append(Quote(((Text)c).text)).Append('\n');
                else if (c is TMP_Text) sb.Append("text     ").Append(path).Append(": ").Append(Quote(((TMP_Text)c).text)).Append('\n');
                else if (c is Button) sb.Append("button   ").Append(path).Append(state.Length > 0 ? " [not interactable]" : " [interactable]").Append('\n');
                else if (c is Toggle) sb.Append("toggle   ").Append(path).Append(((Toggle)c).isOn ? " [on]" : " [off]").Append(state).Append('\n');
                else if (c is TMP_InputField) sb.Append("input    ").Append(path).Append(": ").Append(Quote(((TMP_InputField)c).text)).Append(state).Append('\n');
                else if (c is Dropdown) sb.Append("dropdown ").Append(path).Append(": ").Append(((Dropdown)c).value).Append(' ').Append(Quote(((Dropdown)c).shownText)).Append(state).Append('\n');
            }
            for (int i = 0; i < t.childCount; i++)
                Print(t.GetChild(i), sb);
        }
    }
}
