/*
 * The start: plays the example level from commands typed on standard input, one a line:
 * press KEY, release KEY, wait SECONDS, click continue.
 */
using System;
using System.Globalization;
using System.Linq;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;

// Builds the level once, then reads commands from standard input until it closes. press and
// release change a keyboard key, wait runs the level and prints one status line, and click
// continue asks the GameController for Level 2 only while the win canvas is enabled. The invariant
// culture makes float.TryParse read 0.5 with a dot and makes the status line print dots.
CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
var level = Level.Build();
var bools = new[] { "Moving", "Jumping", "Falling", "Landed", "Dashing", "Bashing", "Win" };
string line;
while ((line = Console.ReadLine()) != null)
{
    // Blank lines split to an empty array and match the first case; extra spaces between words are
    // ignored.
    var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
    switch (words)
    {
        case []:
            break;
        case ["press", var key]:
            InputSystem.Press("<Keyboard>/" + key);
            break;
        case ["release", var key]:
            InputSystem.Release("<Keyboard>/" + key);
            break;
        // A wait whose number does not parse falls through to default and is reported unknown.
        case ["wait", var text] when float.TryParse(text, out var seconds):
            level.Run(seconds);
            var albin = level.Albin;
            var animator = albin.transform.GetComponentsInChildren<Animator>()[0];
            Console.WriteLine(
                $"t={Time.time:0.00} albin={albin.transform.position} hp={level.AlbinHealth.hitpoints} facing={(albin.transform.localScale.x > 0 ? "right" : "left")} " +
                $"bools=[{string.Join(",", bools.Where(animator.GetBool))}] kossu={albin.kontainer.kossuCount} " +
                $"ekonom={level.Ekonom.transform.position} hp={level.Ekonom.health.hitpoints} active={level.Ekonom.gameObject.activeSelf} scene={SceneManager.loadedScene}");
            break;
        case ["click", "continue"] when level.GameController.WinCanvas.enabled:
            level.GameController.NextScene("Level 2");
            break;
        case ["click", "continue"]:
            Console.WriteLine("the win canvas is not shown");
            break;
        default:
            Console.WriteLine("unknown command: " + line);
            break;
    }
}
