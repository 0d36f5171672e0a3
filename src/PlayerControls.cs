/*
 * Builds the Player input map in code with five actions: Move from A and D as a 2D vector, Jump on
 * space, Dash on left shift, PAtk on J and Interact on E. SetCallbacks finds each action by name
 * and attaches one handler method to its started, performed and canceled events. Each handler
 * therefore gets all three phases and must read the context to tell them apart. The actions fire
 * only after Enable, and Disable turns the whole map off.
 */
using System;
using UnityEngine.InputSystem;

public class PlayerControls
{
    private readonly InputActionMap _player = new InputActionMap("Player");

    public PlayerControls()
    {
        // Only Left and Right are bound, so Move's y stays 0.
        _player.AddAction("Move").AddCompositeBinding("2DVector")
            .With("Left", "<Keyboard>/a")
            .With("Right", "<Keyboard>/d");
        _player.AddAction("Jump", "<Keyboard>/space");
        _player.AddAction("Dash", "<Keyboard>/leftShift");
        _player.AddAction("PAtk", "<Keyboard>/j");
        _player.AddAction("Interact", "<Keyboard>/e");
        Player = new PlayerActions(_player);
    }

    public PlayerActions Player { get; }

    public void Enable()
    {
        _player.Enable();
    }

    public void Disable()
    {
        _player.Disable();
    }

    public interface IPlayerActions
    {
        void OnMove(InputAction.CallbackContext context);
        void OnJump(InputAction.CallbackContext context);
        void OnDash(InputAction.CallbackContext context);
        void OnPAtk(InputAction.CallbackContext context);
        void OnInteract(InputAction.CallbackContext context);
    }

    public class PlayerActions
    {
        private readonly InputActionMap _map;

        public PlayerActions(InputActionMap map)
        {
            _map = map;
        }

        public void SetCallbacks(IPlayerActions instance)
        {
            AddCallbacks("Move", instance.OnMove);
            AddCallbacks("Jump", instance.OnJump);
            AddCallbacks("Dash", instance.OnDash);
            AddCallbacks("PAtk", instance.OnPAtk);
            AddCallbacks("Interact", instance.OnInteract);
        }

        private void AddCallbacks(string actionName, Action<InputAction.CallbackContext> callback)
        {
            var action = _map.FindAction(actionName);
            action.started += callback;
            action.performed += callback;
            action.canceled += callback;
        }
    }
}
