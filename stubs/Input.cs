/*
 * A plain stand-in for Unity's Input System package, not the package: actions bound to key
 * paths, raised when the host presses and releases those keys.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.InputSystem
{
    public static class InputSystem
    {
        internal static readonly List<InputAction> enabledActions = new List<InputAction>();
        internal static readonly HashSet<string> pressed = new HashSet<string>();

        /// <summary>Presses a key path such as "&lt;Keyboard&gt;/space": bound enabled actions raise started and performed.</summary>
        public static void Press(string path)
        {
            if (pressed.Add(path))
            {
                Raise(path, true);
            }
        }

        /// <summary>Releases a key path: bound enabled actions raise canceled.</summary>
        public static void Release(string path)
        {
            if (pressed.Remove(path))
            {
                Raise(path, false);
            }
        }

        private static void Raise(string path, bool press)
        {
            foreach (var action in enabledActions.Where(a => a.bindings.ContainsKey(path)).ToList())
            {
                action.Raise(press);
            }
        }
    }

    public class InputActionMap
    {
        private readonly List<InputAction> _actions = new List<InputAction>();

        public InputActionMap(string name)
        {
        }

        public InputAction AddAction(string name, string binding = null)
        {
            var action = new InputAction(name, binding);
            _actions.Add(action);
            return action;
        }

        public InputAction FindAction(string actionName) => _actions.First(a => a.name == actionName);

        public void Enable() => _actions.ForEach(a => a.Enable());

        public void Disable() => _actions.ForEach(a => a.Disable());
    }

    public class InputAction
    {
        internal readonly Dictionary<string, Vector2> bindings = new Dictionary<string, Vector2>();

        public InputAction(string name = null, string binding = null)
        {
            this.name = name;
            if (binding != null)
            {
                bindings[binding] = Vector2.right;
            }
        }

        public string name { get; }

        public event Action<CallbackContext> started, performed, canceled;

        public CompositeSyntax AddCompositeBinding(string composite) => new CompositeSyntax(this);

        public void Enable()
        {
            if (!InputSystem.enabledActions.Contains(this))
            {
                InputSystem.enabledActions.Add(this);
            }
        }

        /// <summary>An action in progress, one of its keys held, is canceled.</summary>
        public void Disable()
        {
            if (InputSystem.enabledActions.Remove(this) && bindings.Keys.Any(InputSystem.pressed.Contains))
            {
                canceled?.Invoke(new CallbackContext(Vector2.zero, 2));
            }
        }

        internal void Raise(bool press)
        {
            var value = bindings.Where(b => InputSystem.pressed.Contains(b.Key)).Aggregate(Vector2.zero, (v, b) => v + b.Value);
            if (press)
            {
                started?.Invoke(new CallbackContext(value, 0));
                performed?.Invoke(new CallbackContext(value, 1));
                return;
            }

            canceled?.Invoke(new CallbackContext(value, 2));
        }

        public readonly struct CallbackContext
        {
            private readonly Vector2 _value;
            private readonly int _phase;

            internal CallbackContext(Vector2 value, int phase)
            {
                _value = value;
                _phase = phase;
            }

            public bool started => _phase == 0;
            public bool performed => _phase == 1;
            public bool canceled => _phase == 2;

            public T ReadValue<T>() where T : struct => (T)(object)_value;
        }

        /// <summary>A 2D vector composite: its parts Up, Down, Left and Right are bound to key paths.</summary>
        public readonly struct CompositeSyntax
        {
            private static readonly Dictionary<string, Vector2> Parts = new Dictionary<string, Vector2>
            {
                ["Up"] = Vector2.up, ["Down"] = Vector2.down, ["Left"] = Vector2.left, ["Right"] = Vector2.right
            };

            private readonly InputAction _action;

            internal CompositeSyntax(InputAction action)
            {
                _action = action;
            }

            public CompositeSyntax With(string part, string path)
            {
                _action.bindings[path] = Parts[part];
                return this;
            }
        }
    }
}
