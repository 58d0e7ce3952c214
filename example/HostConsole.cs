// The host's console: reads commands, one a line, and drives the game as a player would:
// wait S, click PATH, tap PATH X Y, drag PATH DX DY, type PATH TEXT, key KEYCODE, mouse, gui LABEL,
// show [PATH], quit. Paths are object names joined by '/'.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Threading;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Example
{
    /// <summary>
    /// Reads commands one line at a time from the given reader and writes replies to the given
    /// writer. Run is the loop, and Execute can also run a single command. The game advances only
    /// through Frames and Wait, so nothing is stepped between commands.
    /// </summary>
    public class HostConsole
    {
        /// <summary>Frames a second while waiting; each frame sleeps the rest of its share of real time.</summary>
        public const int FrameRate = 60;

        /// <summary>
        /// Only Run reads this, one line per command.
        /// </summary>
        readonly TextReader __input;
        /// <summary>
        /// Receives show output and the "unknown command" and "error:" lines; Execute flushes it
        /// after every handled command.
        /// </summary>
        readonly TextWriter __output;

        public HostConsole(TextReader input, TextWriter output)
        {
            __input = input;
            __output = output;
        }

        public void Run()
        {
            // One frame is stepped before the first line is read, so even the first command acts
            // on a scene that has been through an engine step.
            Frames(1);
            string line;
            // The loop ends at end of input (ReadLine returns null), when a quit is requested, or
            // when Execute returns false. The quit check comes first, so no line is read after a
            // command's frames asked to quit.
            while (!EngineLoop.quitRequested && (line = __input.ReadLine()) != null)
            {
                if (!Execute(line))
                {
                    break;
                }
            }
        }

        /// <summary>Runs one command; false when the host ends.</summary>
        public bool Execute(string line)
        {
            // Only the keyword is split off and the rest keeps its inner spaces: "type Form/Name
            // Ann Lee" gives "type" and "Form/Name Ann Lee".
            string[] words = line.Trim().Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
            // Blank lines and lines starting with '#' do nothing: no frame and no flush. They
            // return true even if a quit is pending, which Run's own check then catches.
            if (words.Length == 0 || words[0].StartsWith("#"))
            {
                return true;
            }
            // A command with no arguments gets an empty rest; for show this means the whole
            // screen.
            string rest = words.Length > 1 ? words[1] : "";
            try
            {
                switch (words[0])
                {
                    case "wait":
                        // Invariant culture makes "0.5" parse the same in every locale; a bad
                        // number throws and is reported by the catch below.
                        Wait(float.Parse(rest, CultureInfo.InvariantCulture));
                        break;
                    case "click":
                        // A plain click sends position zero; the frame after it lets scripts react
                        // before the next command.
                        Click(Find(rest), Vector2.zero);
                        Frames(1);
                        break;
                    case "tap":
                        {
                            // The split is on single spaces, so a tap path can hold no spaces.
                            // "tap Menu/Shop 100 200" clicks at (100, 200), and fewer than three
                            // parts throws and is reported.
                            string[] a = rest.Split(' ');
                            Click(Find(a[0]), new Vector2(float.Parse(a[1], CultureInfo.InvariantCulture), float.Parse(a[2], CultureInfo.InvariantCulture)));
                            Frames(1);
                            break;
                        }
                    case "drag":
                        {
                            string[] a = rest.Split(' ');
                            Drag(Find(a[0]), new Vector2(float.Parse(a[1], CultureInfo.InvariantCulture), float.Parse(a[2], CultureInfo.InvariantCulture)));
                            // No extra frame here, because Drag steps seven frames itself.
                            break;
                        }
                    case "type":
                        {
                            // The split makes only two parts, so the text may contain spaces;
                            // "type Name" alone sets the field to an empty string.
                            string[] a = rest.Split(' ', 2);
                            InputField field = Find(a[0]).GetComponent<InputField>();
                            field.text = a.Length > 1 ? a[1] : "";
                            // onEndEdit listeners get the new text as if the player had finished
                            // editing.
                            field.onEndEdit.Invoke(field.text);
                            Frames(1);
                            break;
                        }
                    case "key":
                        // Parsing ignores case, so "space" and "Space" name the same KeyCode; an
                        // unknown name throws ArgumentException and is reported.
                        Input.__PressKey((KeyCode)Enum.Parse(typeof(KeyCode), rest, true));
                        Frames(1);
                        break;
                    case "mouse":
                        Input.__PressMouseButton(0);
                        Frames(1);
                        break;
                    case "gui":
                        GUI.Press(rest);
                        Frames(1);
                        break;
                    case "show":
                        // Write, not WriteLine, because Show already ends every line it writes.
                        __output.Write(Show(rest));
                        break;
                    case "quit":
                        return false;
                    default:
                        // An unknown keyword is reported and the console goes on.
                        __output.WriteLine("unknown command: " + words[0]);
                        break;
                }
            }
            catch (Exception e) when (!(e is OutOfMemoryException))
            {
                // Any failure other than running out of memory becomes one "error:" line, and the
                // next command still runs.
                __output.WriteLine("error: " + e.Message);
            }
            // Flushing after each command lets a driver at the other end read each reply before it
            // sends the next line.
            __output.Flush();
            // A quit requested during the command's frames ends the host just as "quit" does.
            return !EngineLoop.quitRequested;
        }

        /// <summary>Runs frames for S seconds of real time.</summary>
        public static void Wait(float seconds)
        {
            // The end is measured in real time; a zero or negative wait steps no frame.
            DateTime end = DateTime.UtcNow.AddSeconds(seconds);
            // The check comes before each step, so the last frame may run past the end by up to
            // one frame's share; "wait 1" gives about 60 steps.
            while (DateTime.UtcNow < end && !EngineLoop.quitRequested)
            {
                // The deadline is taken before Step, so stepping time counts against the frame's
                // share. At 60 frames a second the share is about 16.7 ms, and a 5 ms step leaves
                // about 11.7 ms of sleep; a step longer than the share leaves no sleep at all.
                DateTime next = DateTime.UtcNow.AddSeconds(1.0 / FrameRate);
                EngineLoop.Step();
                TimeSpan rest = next - DateTime.UtcNow;
                if (rest > TimeSpan.Zero)
                {
                    Thread.Sleep(rest);
                }
            }
        }

        public static void Frames(int count)
        {
            // Steps back to back without sleeping and stops early on a quit request; a count of
            // zero or less steps nothing.
            for (int i = 0; i < count && !EngineLoop.quitRequested; i++)
            {
                EngineLoop.Step();
            }
        }

        /// <summary>The active object at a path of names joined by '/'; "Name[2]" picks the third active one of that name.</summary>
        public static GameObject Find(string path)
        {
            // Null means the first step searches every Transform in the scene. Each later step
            // searches only the direct children of the previous match, because iterating a
            // Transform yields its children.
            Transform found = null;
            foreach (string step in path.Split('/'))
            {
                string name = step;
                int index = 0;
                int open = step.IndexOf('[');
                // A suffix counts only when '[' is not the first character and the step ends with
                // ']'. For "Item[2]", open is 4 and the length 7, so the index text is
                // Substring(5, 1), "2", and the name is "Item". A text that is not a number throws
                // FormatException.
                if (open > 0 && step.EndsWith("]"))
                {
                    name = step.Substring(0, open);
                    index = int.Parse(step.Substring(open + 1, step.Length - open - 2), CultureInfo.InvariantCulture);
                }
                List<Transform> candidates = new List<Transform>();
                // The cast gives both branches the one type IEnumerable, since one is an array and
                // the other a Transform.
                foreach (Transform t in found == null ? (IEnumerable)UnityEngine.Object.FindObjectsOfType<Transform>() : found)
                {
                    // Inactive objects with the same name are skipped and do not count toward the
                    // index.
                    if (t.name == name && t.gameObject.activeInHierarchy)
                    {
                        candidates.Add(t);
                    }
                }
                if (index >= candidates.Count)
                {
                    // The message holds the whole path, not only the step that failed.
                    throw new ArgumentException("no active object " + path);
                }
                found = candidates[index];
            }
            return found.gameObject;
        }

        static PointerEventData Pointer(GameObject go, Vector2 position)
        {
            // Position and press position are the same point and the press target is the object;
            // handlers reading any other field see its default.
            return new PointerEventData { position = position, pressPosition = position, pointerPress = go, clickTime = Time.realtimeSinceStartup };
        }

        /// <summary>A click on every click handler of the object (button, toggle or script).</summary>
        public static void Click(GameObject go, Vector2 position)
        {
            PointerEventData data = Pointer(go, position);
            // Handlers are called directly on the object's own components with no raycast.
            // Children and parents get nothing, and on an object without a click handler the click
            // does nothing.
            foreach (IPointerClickHandler handler in go.GetComponents<IPointerClickHandler>())
            {
                handler.OnPointerClick(data);
            }
        }

        /// <summary>A drag by (DX, DY) over a few frames: begin, moves, end.</summary>
        public static void Drag(GameObject go, Vector2 delta)
        {
            const int steps = 5;
            // The drag starts at the middle of the width and a quarter of the height in screen
            // coordinates. On 1280 by 720 that is (640, 180), and "drag X 0 400" moves 80 per
            // step, ending at (640, 580).
            Vector2 start = new Vector2(Screen.width * 0.5f, Screen.height * 0.25f);
            PointerEventData data = Pointer(go, start);
            foreach (IBeginDragHandler handler in go.GetComponents<IBeginDragHandler>())
            {
                handler.OnBeginDrag(data);
            }
            // A frame between begin, each move and end lets scripts run between the phases, seven
            // frames in all.
            Frames(1);
            for (int i = 0; i < steps; i++)
            {
                // Each move carries one fifth of the total delta, and position adds it up.
                data.delta = delta / steps;
                data.position += data.delta;
                foreach (IDragHandler handler in go.GetComponents<IDragHandler>())
                {
                    handler.OnDrag(data);
                }
                Frames(1);
            }
            foreach (IEndDragHandler handler in go.GetComponents<IEndDragHandler>())
            {
                handler.OnEndDrag(data);
            }
            Frames(1);
        }

        /// <summary>The screen as text: active objects with their texts, images, values, and the GUI's labels.</summary>
        public static string Show(string path)
        {
            StringBuilder sb = new StringBuilder();
            // With no path the whole scene is listed from its roots, then the GUI's labels and
            // buttons. With a path, only that object's subtree is listed and the GUI lines are
            // left out.
            if (string.IsNullOrEmpty(path))
            {
                foreach (GameObject root in Roots())
                {
                    Describe(root.transform, 0, sb);
                }
                foreach (string label in GUI.labels)
                {
                    sb.Append("[gui label] ").AppendLine(label);
                }
                foreach (string button in GUI.buttons)
                {
                    sb.Append("[gui button] ").AppendLine(button);
                }
            }
            else
            {
                Describe(Find(path).transform, 0, sb);
            }
            return sb.ToString();
        }

        static GameObject[] Roots()
        {
            return Array.ConvertAll(Array.FindAll(UnityEngine.Object.FindObjectsOfType<Transform>(), t => t.parent == null), t => t.gameObject);
        }

        static void Describe(Transform t, int depth, StringBuilder sb)
        {
            // An inactive object is left out together with all its children.
            if (!t.gameObject.activeInHierarchy)
            {
                return;
            }
            // Two spaces of indent per level of depth.
            sb.Append(' ', depth * 2).Append(t.name);
            // Tags follow the order of the object's components, and each component adds at most
            // one tag.
            foreach (Component c in t.GetComponents<Component>())
            {
                switch (c)
                {
                    case Text text:
                        // Newlines are escaped so each object stays on one line.
                        sb.Append(" \"").Append(text.text.Replace("\n", "\\n")).Append('"');
                        break;
                    case Image image:
                        sb.Append(" [image ").Append(image.sprite == null ? "-" : image.sprite.name).Append(']');
                        break;
                    case Slider slider:
                        // "0.##" keeps up to two decimals: 0.5 prints "0.5", 1 prints "1", 0.333
                        // prints "0.33".
                        sb.Append(" [slider ").Append(slider.value.ToString("0.##", CultureInfo.InvariantCulture)).Append(']');
                        break;
                    case Toggle toggle:
                        sb.Append(toggle.isOn ? " [on]" : " [off]");
                        break;
                    case InputField field:
                        sb.Append(" [input \"").Append(field.text).Append("\"]");
                        break;
                    // Only animators that have states get a tag: the name of the state that the
                    // layer 0 state info matches.
                    case Animator animator when animator.states.Length > 0:
                        AnimatorStateInfo state = animator.GetCurrentAnimatorStateInfo(0);
                        sb.Append(" [animator ").Append(Array.Find(animator.states, x => state.IsName(x.name)).name).Append(']');
                        break;
                    case Button button:
                        sb.Append(button.interactable ? " [button]" : " [button, disabled]");
                        break;
                    case Progressbar bar:
                        // The bar's value shows as a whole percent: 0.456 prints 46%.
                        sb.Append(" [progress ").Append(Mathf.RoundToInt(bar.value * 100)).Append("%]");
                        break;
                    case AudioSource audio when audio.isPlaying:
                        sb.Append(" [playing ").Append(audio.clip.name).Append(']');
                        break;
                }
            }
            sb.AppendLine();
            // Children follow in sibling order, one level deeper.
            foreach (Transform child in t)
            {
                Describe(child, depth + 1, sb);
            }
        }
    }
}
