/*
 * Each frame, picks an input source if none is active, then turns that source into a direction for
 * PlayerBehaviour.SetDirection. The chosen source stays in control until it is released: touches
 * end, the mouse button goes up, or the horizontal axis returns to zero.
 */
namespace Dravidor.HungrySnake.Management
{
    using UnityEngine;
    using Dravidor.HungrySnake.Game;

    public class InputHandler : MonoBehaviour
    {
        private enum InputType
        {
            None,
            Mouse,
            Touch,
            Keyboard
        }

        [SerializeField]
        private Camera _mainCamera = null;

        [SerializeField]
        private float _keyboardTurnSpeed = 1.0f;

        private InputType _currentInput = InputType.None;

        private PlayerBehaviour _player = null;

        private Transform _playerTransform = null;

        private void Start()
        {
            if (_mainCamera == null)
            {
                _mainCamera = Camera.main;
            }
            _player = GameManager.Instance.Player;
            _playerTransform = _player.transform;
        }

        private void Update()
        {
            // Determine input type
            GetInput();
        }

        private void GetInput()
        {
            // Detection and handling happen in the same frame, so the first frame of new input
            // already steers.
            if (_currentInput == InputType.None)
            { 
                // Search for new input
                HandleNewInput();
            }

            switch (_currentInput)
            {
                case InputType.Touch:
                    {
                        UpdateTouchInput();
                        break;
                    }
                case InputType.Mouse:
                    {
                        UpdateMouseInput();
                        break;
                    }
                case InputType.Keyboard:
                    {
                        UpdateKeyboardInput();
                        break;
                    }
                default:
                    break;
            }
        }

        private void HandleNewInput()
        {
            // Priority goes to touch, then to a mouse press this frame, then to a nonzero
            // horizontal axis.
            if (Input.touchCount > 0)
            {
                _currentInput = InputType.Touch;
            }
            else if (Input.GetMouseButtonDown(0))
            {
                _currentInput = InputType.Mouse;
            }
            else if (!Mathf.Approximately(Input.GetAxis("Horizontal"), 0.0f)) 
            {
                _currentInput = InputType.Keyboard;
            }
        }

        private void UpdateTouchInput()
        {
            if (Input.touchCount <= 0)
            {
                _currentInput = InputType.None;
                return;
            }

            // Get the touch position in the world
            Vector2 touchPos = Input.GetTouch(0).position;
            // The screen point has a z of 0, and only the x and y of the result are used below.
            Vector3 worldTouch = _mainCamera.ScreenToWorldPoint(touchPos);

            // Find the direction from the player to the touch position
            Vector3 direction = worldTouch - _playerTransform.position;

            // If the touch lands on the player, the vector is zero, and SetDirection turns it into
            // an angle of 0 unless the probe rejects it.
            Vector2 dir = new Vector2(direction.x, direction.y).normalized;

            _player.SetDirection(dir);
        }

        private void UpdateMouseInput()
        {
            // Releasing the button hands control back to detection on the next frame.
            if (!Input.GetMouseButton(0))
            { 
                _currentInput = InputType.None;
                return;
            }

            // Get mouse position in world space
            Vector3 screenMouse = Input.mousePosition;
            Vector3 worldMouse = _mainCamera.ScreenToWorldPoint(screenMouse);

            // Find the direction from the player to the mouse position
            Vector3 direction = worldMouse - _playerTransform.position;

            Vector2 dir = new Vector2(direction.x, direction.y).normalized;

            // Update the player direction
            _player.SetDirection(dir);
        }

        private void UpdateKeyboardInput()
        { 
            if (Mathf.Approximately(Input.GetAxis("Horizontal"), 0.0f))
            {
                _currentInput = InputType.None;
                return;
            }

            Vector3 right = _playerTransform.right;
            Vector2 dir = new Vector2(right.x, right.y).normalized;

            // A positive axis gives a negative angle, which turns the current facing clockwise.
            // With a turn speed of 90, an axis of 1 and a 0.02 s frame, that is 1.8 degrees.
            // PlayerBehaviour then turns toward the new target at its own rate.
            float angle = -Input.GetAxis("Horizontal") * _keyboardTurnSpeed * Time.deltaTime;
            // The player only rotates about z, so its forward vector is the z axis.
            Quaternion rot = Quaternion.AngleAxis(angle, _playerTransform.forward);

            dir = rot * dir;
            _player.SetDirection(dir);
        }
    }
}
