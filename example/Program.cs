/*
 * Runs the example without a window. It registers the scenes, asks for Select, and then loops
 * forever. In each pass it drains the commands that a background thread has queued from standard
 * input, then advances the engine one frame by the real time that has passed. Execute turns each
 * command into pointer events sent straight to a named object, or into an input field's text. Show
 * lists what is visible. When input ends, a queued quit makes Main return.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Threading;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Object = UnityEngine.Object;

/// <summary>
/// Unity's part: loads Select and runs the frame loop in real time, with touch input read from
/// standard input, one command a line (see Execute).
/// </summary>
public static class Program
{
    public static void Main()
    {
        Scenes.Register();
        SceneManager.LoadScene("Select");

        var commands = new BlockingCollection<string>();
        // ReadLine blocks, so reading runs on its own thread and frames keep running while no
        // input arrives; IsBackground keeps this thread from holding the process open.
        new Thread(() =>
        {
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                commands.Add(line);
            }
            // At end of input, quit is queued so the frame loop returns instead of running on.
            commands.Add("quit");
        }) { IsBackground = true }.Start();

        var clock = Stopwatch.StartNew();
        var last = 0.0;
        while (true)
        {
            while (commands.TryTake(out var line))
            {
                if (line.Trim() == "quit")
                {
                    return;
                }
                Execute(line);
            }

            var now = clock.Elapsed.TotalSeconds;
            // The step stays between 0.001 and 0.1 seconds: after a 2 second stall the frame
            // advances only 0.1.
            EngineHost.Frame((float)Math.Clamp(now - last, 0.001, 0.1));
            last = now;
            Thread.Sleep(5);
        }
    }

    /// <summary>
    /// Runs one command as a touch screen would give it: click NAME, type NAME TEXT, drag NAME X Y
    /// (press at 0,0 and drag to X,Y), release NAME, show. Prints and returns the output lines.
    /// </summary>
    public static List<string> Execute(string line)
    {
        // With at most three parts, "type Name hello world" gives TEXT as "hello world", and
        // drag's "X Y" arrives together in the third word.
        var words = line.Trim().Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
        var output = new List<string>();
        // The lookup runs before the switch, so a one-word command gets a null target.
        var target = words.Length > 1 ? GameObject.Find(words[1]) : null;
        switch (words.FirstOrDefault())
        {
            case null or "quit":
                break;
            case "show":
                output = Show();
                break;
            // The guard covers all four verbs, so the cases below can use target without a null
            // check.
            case "click" or "type" or "drag" or "release" when target == null:
                output.Add($"No active object named: {(words.Length > 1 ? words[1] : "")}.");
                break;
            case "click":
                Send(target, ExecuteEvents.pointerDownHandler);
                Send(target, ExecuteEvents.pointerUpHandler);
                Send(target, ExecuteEvents.pointerClickHandler);
                break;
            case "type":
                var field = target.GetComponent<InputField>();
                if (field == null)
                {
                    output.Add($"Not an input field: {words[1]}.");
                    break;
                }
                field.text = words.Length > 2 ? words[2] : "";
                break;
            case "drag":
                // "drag Knob 3" splits to one number; the missing Y reads as 0, giving (3, 0).
                var xy = words.Length > 2 ? words[2].Split(' ', StringSplitOptions.RemoveEmptyEntries) : new string[0];
                // Drag presses but never lifts; a later release command sends the pointer up.
                Send(target, ExecuteEvents.pointerDownHandler);
                Send(target, ExecuteEvents.dragHandler, new Vector2(Number(xy, 0), Number(xy, 1)));
                break;
            case "release":
                Send(target, ExecuteEvents.pointerUpHandler);
                break;
            default:
                output.Add("Commands: click NAME, type NAME TEXT, drag NAME X Y, release NAME, show, quit.");
                break;
        }

        output.ForEach(Console.WriteLine);
        return output;
    }

    /// <summary>
    /// The text of every visible Text, the value of every visible Slider and the position of every
    /// visible renderer, by object name.
    /// </summary>
    public static List<string> Show()
    {
        // Texts come first, then sliders, then renderers. Numbers use the invariant culture with
        // two decimals, so 0.5 prints as 0.50.
        return Object.FindObjectsOfType<Text>().Where(t => t.enabled && t.gameObject.activeInHierarchy)
            .Select(t => $"{t.name}: {t.text}")
            .Concat(Object.FindObjectsOfType<Slider>().Where(s => s.enabled).Select(s => FormattableString.Invariant($"{s.name}: {s.value:0.00}")))
            .Concat(Object.FindObjectsOfType<Renderer>().Where(r => r.enabled && r.gameObject.activeInHierarchy)
                .Select(r => FormattableString.Invariant($"{r.name} at ({r.transform.position.x:0.00}, {r.transform.position.y:0.00}, {r.transform.position.z:0.00})")))
            .ToList();
    }

    private static float Number(string[] words, int index)
    {
        // A missing index or unparsable word gives 0; "1.5" parses the same under any locale.
        return index < words.Length && float.TryParse(words[index], NumberStyles.Float, CultureInfo.InvariantCulture, out var value) ? value : 0f;
    }

    private static void Send<T>(GameObject target, ExecuteEvents.EventFunction<T> function, Vector2 position = default)
        where T : IEventSystemHandler
    {
        // The event data has no event system and carries only the position; click and release pass
        // (0, 0).
        ExecuteEvents.Execute(target, new PointerEventData(null) { position = position }, function);
    }
}
