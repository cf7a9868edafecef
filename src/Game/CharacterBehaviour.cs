/*
 * Drives one letter pickup. While Dynamic is on, each physics step keeps it moving at up to Speed;
 * otherwise it is held still. Every frame it is tinted, and touching the player either collects it
 * or costs a life. Callers set Speed, CorrectPickup, DisplayColor and Blinking, and Awake caches
 * the components that RenderOrder, Dynamic and RendererBounds use.
 */
using FreakLib.Pooling;
using Dravidor.HungrySnake.Management;
using UnityEngine;

namespace Dravidor.HungrySnake.Game
{
    [RequireComponent(typeof(Rigidbody2D))]
    [RequireComponent(typeof(Collider2D))]
    [RequireComponent(typeof(SpriteRenderer))]
    public class CharacterBehaviour : MonoBehaviour
    {
        [SerializeField] private char _character;
        [SerializeField] private GameObject _sfxCorrectPickup;
        [SerializeField] private GameObject _sfxWrongPickup;
        [SerializeField] private GameObject _vfxPickup;
        [SerializeField] private LayerMask _bounceLayers;

        private Rigidbody2D _rigidbody;
        private Collider2D _collider;
        private SpriteRenderer _renderer;
        private int _playerLayer;
        private bool _isDynamic;
        private Color _displayColor = Color.white;

        [SerializeField] private Color _blinkColor = Color.white;
        [SerializeField] private float _blinkSpeed = 1.0f;

        public char Character { get => _character; set => _character = value; }
        public Color DisplayColor { get => _displayColor; set => _displayColor = value; }
        public int RenderOrder { get => _renderer.sortingOrder; set => _renderer.sortingOrder = value; }
        /// <summary>
        /// Turning Dynamic off makes the body kinematic and disables its collider, so a static
        /// letter is not moved by physics and gets no collisions.
        /// </summary>
        public bool Dynamic { get => _isDynamic; set { _isDynamic = value; _rigidbody.isKinematic = !_isDynamic; _collider.enabled = _isDynamic; } }
        public Bounds RendererBounds => _renderer.bounds;
        public bool Blinking { get; set; }

        // Data to be set from outside:
        public float Speed { get; set; }
        public Vector2 Direction { get; set; }
        public bool CorrectPickup { get; set; }

        public bool PickedUp { get; set; }

        private void Awake()
        {
            _rigidbody = GetComponent<Rigidbody2D>();
            _collider = GetComponent<Collider2D>();
            _renderer = GetComponent<SpriteRenderer>();

            _playerLayer = LayerMask.NameToLayer("Player");

            _isDynamic = false;
        }

        /// <summary>
        /// PickedUp is cleared each time the object is enabled, so a reactivated letter starts
        /// uncollected.
        /// </summary>
        private void OnEnable() => PickedUp = false;

        private void Update() => UpdateColor();

        private void FixedUpdate()
        {
            if (!_isDynamic)
            {
                _rigidbody.velocity = Vector2.zero;
                return;
            }

            float currentSpeed = _rigidbody.velocity.magnitude;
            Vector2 currentDirection = _rigidbody.velocity.normalized;

            // Below Speed, a unit impulse is added along the current heading. A body at rest gets
            // no push, because normalizing a zero vector gives zero. The clamp then caps the
            // speed: with Speed 3, a letter moving at 3.5 is cut back to 3.
            if (currentSpeed < Speed)
            {
                _rigidbody.AddForce(currentDirection, ForceMode2D.Impulse);
            }

            _rigidbody.velocity = Vector2.ClampMagnitude(_rigidbody.velocity, Speed);
        }

        private void OnCollisionEnter2D(Collision2D collision)
        {
            if (collision.gameObject.layer == _playerLayer)
            {
                HandlePlayerCollision(collision);
            }
        }

        private void OnCollisionStay2D(Collision2D collision)
        {
            // While touching anything, each contact adds a unit impulse along its normal every
            // physics step. The clamp in FixedUpdate limits the speed that results.
            for (int i = 0; i < collision.contacts.Length; i++)
            {
                _rigidbody.AddForce(collision.contacts[i].normal, ForceMode2D.Impulse);
            }
        }

        private void HandlePlayerCollision(Collision2D collision)
        {
            // A correct letter is handed to the level. A wrong one returns itself to the pool and
            // removes a life. The pickup effect spawns in both cases.
            if (CorrectPickup)
            {
                Pool.Borrow(_sfxCorrectPickup);
                GameManager.Instance.Level.PickupCharacter(this);
            }
            else
            {
                Pool.Borrow(_sfxWrongPickup);
                Pool.Return(gameObject);
                GameManager.Instance.Score.CurrentLives--;
            }

            Pool.Borrow(_vfxPickup, transform.position);
        }

        private void UpdateColor()
        {
            if (Blinking)
            {
                // t follows a sine between 0 and 1. With _blinkSpeed 1, time π/2 gives the blink
                // colour and 3π/2 gives the display colour, so one cycle takes about 6.3 seconds.
                // Reading material gives this renderer its own copy, so letters tint
                // independently.
                float t = (Mathf.Sin(Time.time * _blinkSpeed) + 1.0f) * 0.5f;
                _renderer.material.color = Color.Lerp(_displayColor, _blinkColor, t);
            }
            else
            {
                _renderer.material.color = _displayColor;
            }
        }
    }
}
