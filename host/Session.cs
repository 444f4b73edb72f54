// One run of the program: the scene that SceneBuilder makes, the player loop, and the host's commands
// (shared/design.md). Tests drive the same class.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace DrainPlan.Host
{
    /// <summary>
    /// Session owns one run of the program. Its constructor clears the static engine, input,
    /// selection, preferences, queued file dialog answers and quit flag, then builds the scene.
    /// Script lines enter through Run and are turned into input, frames, reflected calls or tree
    /// dumps. Once Ended is set, no more frames run.
    /// </summary>
    public sealed class Session
    {
        /// <summary>
        /// Error lines from Run and Execute and the text of tree dumps are written here.
        /// </summary>
        readonly TextWriter output;

        /// <summary>
        /// Set once by Quit. Frames checks it before each frame, so nothing runs after the session
        /// has ended.
        /// </summary>
        public bool Ended { get; private set; }

        /// <summary>
        /// The reset calls go through type names, so they clear state that would otherwise carry
        /// over from an earlier Session. The scene is built between BeginLoad and EndLoad.
        /// </summary>
        public Session(TextWriter output)
        {
            this.output = output;
            Engine.Reset();
            Input.Reset();
            ExecuteEvents.currentSelectedGameObject = null;
            PlayerPrefs.Reload();
            SFB.StandaloneFileBrowser.Answers.Clear();
            Application.QuitRequested = false;
            Engine.BeginLoad();
            SceneBuilder.Build();
            Engine.EndLoad();
        }

        /// <summary>
        /// Runs up to n frames, none when n is zero or less. When a frame sets
        /// Application.QuitRequested, the session quits after that frame and the remaining frames
        /// are skipped.
        /// </summary>
        public void Frames(int n)
        {
            for (int i = 0; i < n && !Ended; i++)
            {
                Engine.Frame();
                if (Application.QuitRequested) Quit();
            }
        }

        /// <summary>
        /// Calling this a second time does nothing, so Engine.Quit runs only once.
        /// </summary>
        public void Quit()
        {
            if (Ended) return;
            Ended = true;
            Engine.Quit();
        }

        /// <summary>
        /// Blank lines and lines starting with # are ignored. Any failure, such as a bad number, a
        /// missing object or an exception inside a reflected call, is written as one Error line
        /// instead of being thrown, so a script carries on. A TargetInvocationException is
        /// unwrapped to show the real cause.
        /// </summary>
        public void Run(string line)
        {
            line = line.Trim();
            if (line.Length == 0 || line.StartsWith("#")) return;
            // Splitting at the first space only keeps the command's full remainder. For example,
            // "type Box/Name  hello world" gives command "type" and rest "Box/Name  hello world".
            var parts = line.Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
            string rest = parts.Length > 1 ? parts[1].Trim() : "";
            // Words; a part in double quotes (a path with a space in a name) keeps its spaces.
            var args = Regex.Matches(rest, "(?:\"[^\"]*\"|\\S)+").Select(m => m.Value).ToArray();
            try
            {
                Execute(parts[0], rest, args);
            }
            catch (Exception e) when (!(e is OutOfMemoryException))
            {
                output.WriteLine($"Error: command '{line}' failed: {(e is TargetInvocationException t ? t.InnerException : e)}");
            }
        }

        /// <summary>
        /// Most commands advance one frame so the change takes effect. Click and key go back
        /// through Run, so the press and release each get their own frame and their own error
        /// report. A missing argument throws IndexOutOfRangeException, which Run reports.
        /// </summary>
        void Execute(string command, string rest, string[] args)
        {
            switch (command)
            {
                case "frames": Frames(int.Parse(args[0])); break;
                case "mouse": Input.MoveMouse(Number(args[0]), Number(args[1])); Frames(1); break;
                case "down": Input.Button(int.Parse(args[0]), true); PressOnSurface(int.Parse(args[0])); Frames(1); break;
                case "up": Input.Button(int.Parse(args[0]), false); Frames(1); break;
                case "click": Run("down " + args[0]); Run("up " + args[0]); break;
                case "scroll": Input.Scroll(Number(args[0])); Frames(1); break;
                case "key": Run("hold " + args[0]); Run("release " + args[0]); break;
                case "hold": Input.Press(Enum.Parse<KeyCode>(args[0])); Frames(1); break;
                case "release": Input.Release(Enum.Parse<KeyCode>(args[0])); Frames(1); break;
                // The argument is everything after the first word, spaces included. It is null
                // when only a target is given, which makes Call look for a method with no
                // parameters.
                case "call": Call(args[0], args.Length > 1 ? rest.Substring(args[0].Length).Trim() : null); Frames(1); break;
                // The typed text is the rest after the path word with leading spaces trimmed, so
                // inner spaces survive. If the path is quoted, its quotes are part of args[0], so
                // the substring lengths still match.
                case "type": Path(args[0]).GetComponent<TMP_InputField>().Type(rest.Substring(args[0].Length).TrimStart()); Frames(1); break;
                // Any word other than "on" turns the toggle off.
                case "toggle": Path(args[0]).GetComponent<Toggle>().isOn = args[1] == "on"; Frames(1); break;
                case "slider": Path(args[0]).GetComponent<Slider>().value = Number(args[1]); Frames(1); break;
                case "pointer":
                    var type = Enum.Parse<EventTriggerType>(args[1]);
                    // The button index defaults to 0 when no third word is given.
                    int button = args.Length > 2 ? int.Parse(args[2]) : 0;
                    var target = Path(args[0]);
                    // The event system raises a press or release on an object in the frame the button changes.
                    if (type == EventTriggerType.PointerDown || type == EventTriggerType.PointerUp) Input.Button(button, type == EventTriggerType.PointerDown);
                    // A PointerDown also presses the target, as a real click would, before the
                    // event itself is sent. Both use the current mouse position.
                    if (type == EventTriggerType.PointerDown) ExecuteEvents.Press(target, Pointer(button));
                    ExecuteEvents.Send(target, type, Pointer(button));
                    Frames(1);
                    break;
                case "dialog": SFB.StandaloneFileBrowser.Answers.Enqueue(rest); break;
                case "tree": Tree(rest); break;
                case "quit": Quit(); break;
                default: output.WriteLine($"Error: unknown command '{command}'"); break;
            }
        }

        /// <summary>A mouse press over the drawing surface (PenCanvas, which is no Selectable) deselects the selected object.</summary>
        static void PressOnSurface(int button)
        {
            // The press is sent only while the surface reports that the pointer is over it.
            var surface = UnityEngine.Object.FindFirstObjectByType<PenCanvas>();
            if (surface != null && surface.ishovering) ExecuteEvents.Press(surface.gameObject, Pointer(button));
        }

        /// <summary>
        /// Invariant culture means "1.5" parses the same way on every machine locale.
        /// </summary>
        static float Number(string s) => float.Parse(s, CultureInfo.InvariantCulture);

        /// <summary>
        /// The index is cast straight to Unity's InputButton, where 0 is left, 1 is right and 2 is
        /// middle.
        /// </summary>
        static PointerEventData Pointer(int button) =>
            new PointerEventData { position = Input.mousePosition, button = (PointerEventData.InputButton)button };

        /// <summary>Finds a live object by a path of names from a root; the first name may also be any object's. Quotes are left out.</summary>
        public static GameObject Path(string path)
        {
            // For "Canvas/Panel/Name", every live object named Canvas is a candidate. The first
            // one under which "Panel/Name" is found wins.
            var names = path.Replace("\"", "").Split('/');
            // Ordering by "parent != null" puts roots first, because false sorts before true. Ties
            // are broken by id, so the choice does not change between runs.
            var starts = Engine.SceneObjects.Where(o => o.name == names[0]).OrderBy(o => o.transform.parent != null).ThenBy(o => o.id);
            foreach (var start in starts)
            {
                var t = names.Length == 1 ? start.transform : start.transform.Find(string.Join("/", names.Skip(1)));
                if (t != null) return t.gameObject;
            }
            throw new ArgumentException($"no object at '{path}'");
        }

        /// <summary>
        /// The name is tried first as a full type name in the assembly that holds MenuManager, then
        /// as a simple name among the types in GameObject's assembly.
        /// </summary>
        static Type ScriptType(string name) =>
            typeof(MenuManager).Assembly.GetType(name) ?? typeof(GameObject).Assembly.GetTypes().FirstOrDefault(t => t.Name == name)
            ?? throw new ArgumentException($"no type '{name}'");

        /// <summary>
        /// The target has the form "[path:]Type.Method". For example, "Main/Files:SaveManager.Save"
        /// gives path "Main/Files", type "SaveManager" and method "Save". Without a path, the first
        /// object of that type found in the scene is used.
        /// </summary>
        void Call(string target, string argument)
        {
            string path = null;
            int colon = target.LastIndexOf(':');
            if (colon >= 0) { path = target.Substring(0, colon); target = target.Substring(colon + 1); }
            int dot = target.LastIndexOf('.');
            var type = ScriptType(target.Substring(0, dot));
            string methodName = target.Substring(dot + 1);
            object component = path != null ? Path(path).GetComponent(type)
                : typeof(UnityEngine.Object).GetMethod("FindFirstObjectByType").MakeGenericMethod(type).Invoke(null, null);
            if (component == null) throw new ArgumentException($"no {type.Name} in the scene");
            // Only public instance methods with the right number of parameters count. A
            // one-parameter overload that does not take a string is preferred, so "3" goes to an
            // int overload rather than a string one.
            var method = type.GetMethods(BindingFlags.Public | BindingFlags.Instance)
                .Where(m => m.Name == methodName && m.GetParameters().Length == (argument == null ? 0 : 1))
                .OrderBy(m => m.GetParameters().FirstOrDefault()?.ParameterType == typeof(string) ? 1 : 0)
                .FirstOrDefault() ?? throw new ArgumentException($"no public {type.Name}.{methodName} with {(argument == null ? 0 : 1)} argument");
            object[] values = argument == null ? null : new[] { Convert(argument, method.GetParameters()[0].ParameterType) };
            var result = method.Invoke(component, values);
            // Invoking an iterator method only creates the enumerator and runs none of its body,
            // so the result is started as a coroutine on the component.
            if (result is System.Collections.IEnumerator routine && component is MonoBehaviour mb) mb.StartCoroutine(routine);
        }

        /// <summary>
        /// Strings pass unchanged, ints and floats use invariant culture, bools use bool.Parse and
        /// enums are matched by member name. Any other parameter type throws, and Run reports the
        /// error.
        /// </summary>
        static object Convert(string value, Type type)
        {
            if (type == typeof(string)) return value;
            if (type == typeof(bool)) return bool.Parse(value);
            if (type == typeof(int)) return int.Parse(value, CultureInfo.InvariantCulture);
            if (type == typeof(float)) return Number(value);
            if (type.IsEnum) return Enum.Parse(type, value);
            throw new ArgumentException($"can't pass '{value}' as {type.Name}");
        }

        // ---- tree: the stand-in for looking at the screen ----

        void Tree(string path)
        {
            // With no path, every root object is dumped. With a path, only that object's subtree
            // is dumped.
            var roots = path.Length > 0 ? new[] { Path(path) }
                : Engine.SceneObjects.Where(o => o.transform.parent == null).ToArray();
            var sb = new StringBuilder();
            foreach (var root in roots) Describe(root, 0, sb);
            output.Write(sb.ToString());
        }

        static void Describe(GameObject go, int depth, StringBuilder sb)
        {
            // An inactive object is left out together with all its children.
            if (!go.activeInHierarchy) return;
            sb.Append(' ', depth * 2).Append(go.name);
            if (go.tag != "Untagged") sb.Append(" [").Append(go.tag).Append(']');
            // The first listed component is skipped, and so are destroyed ones that are still
            // listed.
            var names = go.components.Skip(1).Where(c => !c.destroyed).Select(c => c.GetType().Name).ToArray();
            if (names.Length > 0) sb.Append(" (").Append(string.Join(", ", names)).Append(')');
            var t = go.transform;
            sb.Append(" @").Append(t.position);
            // The rotation is shown only when it is non-zero, rounded to one decimal.
            if (t.rotation.eulerAngles.z != 0) sb.Append(" rot=").Append(t.rotation.eulerAngles.z.ToString("0.#", CultureInfo.InvariantCulture));
            if (t is RectTransform rt) sb.Append(" size=").Append(rt.rect.width.ToString("0.##", CultureInfo.InvariantCulture)).Append('x').Append(rt.rect.height.ToString("0.##", CultureInfo.InvariantCulture));
            // Only line renderers that have points show them, along with the start colour and the
            // material name.
            if (go.GetComponent<LineRenderer>() is LineRenderer line && line.positionCount > 0)
            {
                sb.Append(" points=").Append(string.Join(" ", Enumerable.Range(0, line.positionCount).Select(i => line.GetPosition(i))));
                sb.Append(" colour=#").Append(ColorUtility.ToHtmlStringRGB(line.startColor));
                if (line.sharedMaterial != null) sb.Append(" material=").Append(line.sharedMaterial.name);
            }
            if (go.GetComponent<Image>() is Image image && image.sprite != null) sb.Append(" sprite=").Append(image.sprite.name);
            if (go.GetComponent<RawImage>() is RawImage raw && raw.texture != null) sb.Append(Picture(raw));
            if (go.GetComponent<Camera>() is Camera cam) sb.Append(" zoom=").Append(cam.orthographicSize.ToString("0.##", CultureInfo.InvariantCulture));
            if (go.GetComponent<Slider>() is Slider slider) sb.Append(" value=").Append(slider.value.ToString("0.##", CultureInfo.InvariantCulture));
            if (go.GetComponent<Toggle>() is Toggle toggle) sb.Append(toggle.isOn ? " on" : " off");
            // A disabled mesh renderer is marked hidden next to its material name.
            if (go.GetComponent<MeshRenderer>() is MeshRenderer mesh) sb.Append(" material=").Append(mesh.sharedMaterial?.name).Append(mesh.enabled ? "" : " hidden");
            // An input field's text is preferred to a TMP_Text's. Newlines are escaped so that
            // each object stays on one line.
            string text = go.GetComponent<TMP_InputField>()?.text ?? go.GetComponent<TMP_Text>()?.text;
            if (!string.IsNullOrEmpty(text)) sb.Append(" text=\"").Append(text.Replace("\n", "\\n")).Append('"');
            sb.AppendLine();
            // Children are described one level deeper, indented two spaces per level.
            foreach (Transform child in t) Describe(child.gameObject, depth + 1, sb);
        }

        /// <summary>What a RawImage shows: its texture's size, and the scale, crop and opacity when they are not plain.</summary>
        static string Picture(RawImage raw)
        {
            // For example, a 256x128 texture at x scale 0.5 with uvRect (0,0,0.5,1) and alpha 1
            // gives " image=256x128 scale=0.5 uv=0,0,0.5,1". Only the x scale is checked.
            string F(float v) => v.ToString("0.###", CultureInfo.InvariantCulture);
            var sb = new StringBuilder(" image=").Append(raw.texture.width).Append('x').Append(raw.texture.height);
            var scale = raw.transform.localScale.x;
            if (scale != 1) sb.Append(" scale=").Append(F(scale));
            var uv = raw.uvRect;
            if (uv.x != 0 || uv.y != 0 || uv.width != 1 || uv.height != 1)
                sb.Append(" uv=").Append(F(uv.x)).Append(',').Append(F(uv.y)).Append(',').Append(F(uv.width)).Append(',').Append(F(uv.height));
            if (raw.color.a != 1) sb.Append(" alpha=").Append(F(raw.color.a));
            return sb.ToString();
        }
    }
}
