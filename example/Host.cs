using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using TMPro;
using UnityEngine;

/// <summary>
/// Does the host's part for a console run: runs frames of game time, hands the player's typed
/// mouse input to the next frame, and prints what would be seen or heard, stamped with game time.
/// </summary>
public sealed class Host
{
    public const float FrameTime = 1f / 60f;

    /// <summary>How long a text must stay the same before it counts as shown, so typing is not printed letter by letter.</summary>
    private const float TextSettleTime = 0.25f;

    public const string Usage = "commands: wait SECONDS | look DX DY | click";

    private readonly TextWriter _output;
    private readonly Dictionary<TMP_Text, (string seen, float since, string printed)> _texts = new Dictionary<TMP_Text, (string, float, string)>();
    private readonly Dictionary<Renderer, Color> _emissions = new Dictionary<Renderer, Color>();
    private readonly Dictionary<AudioSource, bool> _sounds = new Dictionary<AudioSource, bool>();
    private Vector2 _mouseDelta;
    private bool _click;

    public Host(TextWriter output)
    {
        _output = output;
        Application.quitting += () => HasQuit = true;
        Application.logMessageReceived += (message, stackTrace, type) => Print(message);
    }

    public bool HasQuit { get; private set; }

    /// <summary>Reads commands until the input ends or the game quits.</summary>
    public void Run(TextReader input)
    {
        string line;
        while (!HasQuit && (line = input.ReadLine()) != null)
        {
            Execute(line);
        }
    }

    public void Execute(string line)
    {
        string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 0) return;

        if (words[0] == "wait" && words.Length == 2 && TryNumber(words[1], out float seconds))
        {
            Wait(seconds);
        }
        else if (words[0] == "look" && words.Length == 3 && TryNumber(words[1], out float dx) && TryNumber(words[2], out float dy))
        {
            _mouseDelta = new Vector2(_mouseDelta.x + dx, _mouseDelta.y + dy);
        }
        else if (words[0] == "click" && words.Length == 1)
        {
            _click = true;
        }
        else
        {
            _output.WriteLine(Usage);
        }
    }

    private static bool TryNumber(string word, out float value) =>
        float.TryParse(word, NumberStyles.Float, CultureInfo.InvariantCulture, out value);

    private void Wait(float seconds)
    {
        for (int i = 0; i < Math.Round(seconds / FrameTime) && !HasQuit; i++)
        {
            EngineHost.RunFrame(FrameTime, _mouseDelta, _click);
            _mouseDelta = Vector2.zero;
            _click = false;
            Observe();
        }
    }

    private void Observe()
    {
        var visible = new HashSet<TMP_Text>();
        foreach (TMP_Text text in UnityEngine.Object.FindObjectsOfType<TMP_Text>())
        {
            // A fully transparent text, such as credits before their fade-in, is not seen yet.
            if (text.color.a <= 0f) continue;
            visible.Add(text);
            _texts.TryGetValue(text, out var seen);
            if (text.text != seen.seen)
            {
                _texts[text] = (text.text, Time.time, seen.printed);
            }
            else if (text.text != seen.printed && Time.time - seen.since >= TextSettleTime - 1e-4f)
            {
                _texts[text] = (seen.seen, seen.since, text.text);
                if (text.text.Length > 0) Print($"{text.gameObject.name}: {text.text}");
            }
        }
        // A text that leaves the screen is printed again when it comes back.
        foreach (TMP_Text gone in new List<TMP_Text>(_texts.Keys))
        {
            if (!visible.Contains(gone)) _texts.Remove(gone);
        }

        foreach (Renderer renderer in UnityEngine.Object.FindObjectsOfType<Renderer>())
        {
            Color emission = renderer.material.GetColor("_EmissionColor");
            if (!_emissions.TryGetValue(renderer, out Color last)) last = Color.black;
            if (!emission.Equals(last)) Print($"{renderer.gameObject.name}: emission {emission}");
            _emissions[renderer] = emission;
        }

        foreach (AudioSource source in UnityEngine.Object.FindObjectsOfType<AudioSource>())
        {
            _sounds.TryGetValue(source, out bool wasPlaying);
            if (source.isPlaying != wasPlaying) Print($"sound {source.gameObject.name} {(source.isPlaying ? "starts" : "stops")}");
            _sounds[source] = source.isPlaying;
        }
    }

    private void Print(string message)
    {
        _output.WriteLine(string.Format(CultureInfo.InvariantCulture, "[{0,7:F2}] {1}", Time.time, message));
    }
}
