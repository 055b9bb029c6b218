/*
 * Runs a test script one line at a time against the game and writes to the given writer what the
 * game showed in the meantime. Step strips comments, takes the first word as a verb and either
 * acts directly (wait, tap, show, pause, key, mouse) or treats the word as "Type.Method" and calls
 * that public method on a scene component through reflection. Any exception is printed as a "!
 * Type: message" line, and the script goes on. After every step one frame's worth of time passes,
 * and Report prints scene changes and pending notifications. lastScene is the only state kept
 * between steps.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

// The player's side of the host: runs one line a step (a button's handler, a tap, a wait, a look) and
// tells what the game showed meanwhile.
public class Player
{
    /// <summary>
    /// Reaches private serialized fields as well as public ones, such as Notify's label and the
    /// fields walked by Tap and Texts.
    /// </summary>
    const BindingFlags All = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance;

    readonly TextWriter output;
    /// <summary>
    /// Holds the last scene name printed, so that each "[scene X]" line appears once per change.
    /// </summary>
    string lastScene;

    public Player(TextWriter output)
    {
        this.output = output;
    }

    public void Start()
    {
        UnityEngine.SceneManagement.SceneManager.LoadScene("Splash");
        // Runs frames for two seconds so the splash scene's start-up work happens before the first
        // script line.
        Wait(2f);
    }

    // Returns false once the player has quit.
    public bool Step(string line)
    {
        // Only a '#' that follows a space starts a trailing comment, so "Shop#2.Buy" keeps its
        // instance number. For example, "tap Shop.closeButton # close it" becomes "tap
        // Shop.closeButton".
        var comment = line.IndexOf(" #");
        line = (comment >= 0 ? line.Substring(0, comment) : line).Trim();
        if (line.Length == 0 || line.StartsWith("#"))
            return true;
        // Splits into at most two parts: the verb and the rest of the line untouched, which
        // becomes one argument string.
        var words = line.Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
        var rest = words.Length > 1 ? words[1].Trim() : string.Empty;
        try
        {
            switch (words[0])
            {
                case "wait": Wait(float.Parse(rest, CultureInfo.InvariantCulture)); break;
                case "show": Show(Find(rest)); break;
                case "tap": Tap(rest); break;
                case "pause": Host.Pause(true); break;
                case "resume": Host.Pause(false); break;
                case "quit": Host.Quit(); return false;
                case "key": Input.PressKey((KeyCode)Enum.Parse(typeof(KeyCode), rest)); break;
                case "press": case "move": Input.SetMouse(true, Point(rest)); break;
                case "release": Input.SetMouse(false, Input.mousePosition); break;
                default: Call(words[0], rest); break;
            }
        }
        catch (Exception e)
        {
            // Methods called through reflection wrap their errors in TargetInvocationException, so
            // the inner exception is shown instead, because it holds the game's own message.
            var inner = e is TargetInvocationException && e.InnerException != null ? e.InnerException : e;
            output.WriteLine("! " + inner.GetType().Name + ": " + inner.Message);
        }
        // Runs even after an error, so every step moves the game forward by at least one frame.
        Wait(Host.FrameSeconds);
        if ((words[0] == "move" || words[0] == "release") && UnityEngine.Object.FindObjectOfType<Camera>() is Camera camera)
            output.WriteLine("[camera " + (Math.Round(camera.transform.position.y, 2) + 0.0).ToString(CultureInfo.InvariantCulture) + "]");
        return true;
    }

    // "X Y": a point on the 1080x1920 screen.
    static Vector3 Point(string text)
    {
        // Fewer than two numbers throw here, and Step prints that as an error line.
        var xy = text.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        return new Vector3(float.Parse(xy[0], CultureInfo.InvariantCulture), float.Parse(xy[1], CultureInfo.InvariantCulture), 0);
    }

    void Wait(float seconds)
    {
        // Uses do-while, so even "wait 0" runs one frame. The 1e-4 tolerance keeps float rounding
        // in the accumulated time from adding an extra frame at the end.
        var end = Time.time + seconds;
        do
        {
            Host.Frame();
            Report();
        }
        while (Time.time < end - 1e-4f);
    }

    void Report()
    {
        if (Host.ActiveScene != lastScene)
        {
            lastScene = Host.ActiveScene;
            output.WriteLine("[scene " + lastScene + "]");
        }
        var notify = Notify.instance;
        if (notify == null)
            return;
        // The label is a private field, so it is read by reflection. Clearing it after printing
        // means each notification is printed once, and the same message shown again later prints
        // again.
        var label = (Text)typeof(Notify).GetField("notificationLabel", All).GetValue(notify);
        if (label != null && !string.IsNullOrEmpty(label.text))
        {
            output.WriteLine("[notify] " + label.text);
            label.text = string.Empty;
        }
    }

    // "Type" or "Type#n": the scene's n-th (from 1) live instance of that game or stand-in component.
    static Component Find(string reference)
    {
        var parts = reference.Split('#');
        var type = FindType(parts[0]);
        // "Shop#2" gives index 1, and a plain "Shop" gives index 0.
        var index = parts.Length > 1 ? int.Parse(parts[1]) - 1 : 0;
        // FindAll is generic and the type is known only at runtime, so the method is closed over
        // the type by reflection.
        var found = (IList)typeof(Host).GetMethod("FindAll").MakeGenericMethod(type).Invoke(null, null);
        if (index >= found.Count)
            throw new ArgumentException("no " + reference + " in the scene");
        return (Component)found[index];
    }

    static Type FindType(string name)
    {
        // Searches the game's assembly before Unity's, so a game type wins over a Unity type with
        // the same simple name.
        foreach (var assembly in new[] { typeof(Controller).Assembly, typeof(GameObject).Assembly })
        {
            var type = assembly.GetTypes().FirstOrDefault(t => t.Name == name && typeof(Component).IsAssignableFrom(t));
            if (type != null)
                return type;
        }
        throw new ArgumentException("no component type " + name);
    }

    // The arguments are words, each parsed to its parameter's type; a single parameter takes the whole rest.
    void Call(string target, string argument)
    {
        // Splits at the last dot, so "Shop#2.Buy" finds Shop number 2 and then its method Buy.
        var dot = target.LastIndexOf('.');
        if (dot < 0)
            throw new ArgumentException("unknown step " + target);
        var component = Find(target.Substring(0, dot));
        var name = target.Substring(dot + 1);
        var words = argument.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        // Keeps methods whose parameter count matches the word count, plus one-parameter methods
        // when there are several words. An exact count ranks first, and among single parameters a
        // non-string one beats a string one. So "Shop.Buy 3" picks Buy(int) over Buy(string),
        // while "Notify.Show hello world" can only reach a one-parameter Show that takes the whole
        // text.
        var method = component.GetType().GetMethods(BindingFlags.Public | BindingFlags.Instance)
            .Where(m => m.Name == name && (m.GetParameters().Length == words.Length || (m.GetParameters().Length == 1 && words.Length > 1)))
            .OrderBy(m => m.GetParameters().Length == words.Length ? 0 : 1)
            .ThenBy(m => m.GetParameters().Length == 1 && m.GetParameters()[0].ParameterType == typeof(string) ? 1 : 0)
            .FirstOrDefault();
        if (method == null)
            throw new ArgumentException("no public method " + target + "(" + words.Length + " arguments)");
        var parameters = method.GetParameters();
        var arguments = parameters.Select((p, i) => Argument(p.ParameterType, parameters.Length == 1 ? argument : words[i])).ToArray();
        var result = method.Invoke(component, arguments);
        // A method returning IEnumerator is started as a coroutine on its component rather than
        // printed. Any other non-void result is printed as "= value".
        if (result is IEnumerator routine)
            (component as MonoBehaviour)?.StartCoroutine(routine);
        else if (method.ReturnType != typeof(void))
            output.WriteLine("= " + result);
    }

    static object Argument(Type type, string text)
    {
        if (type == typeof(string))
            return text;
        if (type.IsEnum)
            return Enum.Parse(type, text);
        // A GameObject or Component parameter can't be written as text, so it gets a new blank
        // object named "Blank".
        if (type == typeof(GameObject))
            return new GameObject("Blank");
        if (typeof(Component).IsAssignableFrom(type))
            return new GameObject("Blank").AddComponent(type);
        // Numbers are parsed with the invariant culture, so "1.5" converts to a float the same way
        // on every machine.
        return Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
    }

    // A GameObject stands for the Button on it or on its first child that holds one.
    void Tap(string reference)
    {
        // The part before the first dot names the component, and the rest is a chain of field
        // names. For example, in "Shop.superCashBooth[0]" the segment splits into "superCashBooth"
        // and "0", which indexes the list.
        var dot = reference.IndexOf('.');
        object value = Find(reference.Substring(0, dot));
        foreach (var name in reference.Substring(dot + 1).Split('.'))
        {
            var parts = name.Split('[', ']');
            value = value.GetType().GetField(parts[0], All).GetValue(value);
            if (parts.Length > 1)
                value = ((IList)value)[int.Parse(parts[1])];
        }
        if (value is GameObject gameObject)
            value = gameObject.GetComponent<Button>() ?? gameObject.transform.Cast<Transform>()
                .Select(child => child.GetComponent<Button>()).FirstOrDefault(found => found != null);
        // A GameObject with no Button on itself or its children ends up null and lands here too.
        if (!(value is Button) && !(value is GUIButton))
            throw new ArgumentException(reference + " is not a button");
        // A button hidden anywhere up its hierarchy, or one that is not interactable, is reported
        // rather than clicked, as a real tap could not reach it.
        if (!((Component)value).gameObject.activeInHierarchy)
            output.WriteLine("(not shown)");
        else if (value is GUIButton guiButton)
            guiButton.Click();
        else if (((Button)value).interactable)
            ((Button)value).onClick.Invoke();
        else
            output.WriteLine("(not interactable)");
    }

    // Every text reachable from the component's serialized fields (and in the rows under a Transform field), and which objects are active.
    void Show(Component component)
    {
        output.WriteLine("-- " + component.GetType().Name);
        foreach (var line in Texts(component, string.Empty, 0))
            output.WriteLine(line);
    }

    static IEnumerable<string> Texts(object holder, string path, int depth)
    {
        // Stops after depth 4, so nested serializable classes deeper than five levels are not
        // shown.
        if (depth > 4)
            yield break;
        foreach (var field in holder.GetType().GetFields(All))
        {
            if (!field.IsPublic && field.GetCustomAttribute<SerializeField>() == null)
                continue;
            var value = field.GetValue(holder);
            var name = path + field.Name;
            // Strings and Transforms are enumerable but are not lists here. A Transform's children
            // are shown as rows by Item instead.
            if (value is IEnumerable list && !(value is string) && !(value is Transform))
            {
                var i = 0;
                // Copies the list first, so the enumerator works on a fixed set of items.
                foreach (var item in list.Cast<object>().ToList())
                {
                    foreach (var line in Item(item, name + "[" + i + "]", depth))
                        yield return line;
                    i++;
                }
            }
            else
                foreach (var line in Item(value, name, depth))
                    yield return line;
        }
    }

    static IEnumerable<string> Item(object value, string name, int depth)
    {
        switch (value)
        {
            case null:
                yield break;
            case Text text:
                // Unity overloads == so that a destroyed object compares equal to null. These
                // checks therefore skip destroyed objects that the switch's null case lets
                // through.
                if (text != null) yield return name + " = " + text.text;
                break;
            case TextMeshPro mesh:
                if (mesh != null) yield return name + " = " + mesh.text;
                break;
            case GameObject gameObject:
                if (gameObject != null) yield return name + (gameObject.activeSelf ? " (active)" : " (inactive)");
                break;
            case Transform transform:
                for (var i = 0; transform != null && i < transform.childCount; i++)
                {
                    var row = transform.GetChild(i);
                    // Includes inactive children. A row's Text values come before its TextMeshPro
                    // values and are joined with " | ". A row with no text prints nothing but
                    // keeps its child index.
                    var texts = row.GetComponentsInChildren<Text>(true).Select(t => t.text)
                        .Concat(row.GetComponentsInChildren<TextMeshPro>(true).Select(t => t.text)).ToList();
                    if (texts.Count > 0) yield return name + "[" + i + "] = " + string.Join(" | ", texts);
                }
                break;
            case Component component:
                if (component != null) yield return name + (component.gameObject.activeSelf ? " (active)" : " (inactive)");
                break;
            default:
                var type = value.GetType();
                // Recurses only into plain serializable classes or structs from the game's
                // assembly, adding "." to the path and one to the depth.
                if (!type.IsPrimitive && !type.IsEnum && type != typeof(string) && !(value is UnityEngine.Object)
                    && type.GetCustomAttribute<SerializableAttribute>() != null && type.Assembly == typeof(Controller).Assembly)
                    foreach (var line in Texts(value, name + ".", depth + 1))
                        yield return line;
                break;
        }
    }
}
