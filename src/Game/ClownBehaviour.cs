/*
 * Moves a hazard that wanders at random while Dynamic is on and is held still otherwise. Touching
 * the player costs a life and returns the clown to the pool. Each physics step adds a random
 * impulse and caps the speed at _maxSpeed. Contacts with bounce layers change the stored Direction
 * of the clown and of any letter it touches. Awake caches the components that the properties use
 * and leaves Dynamic off.
 */
using FreakLib.Pooling;
using Dravidor.HungrySnake.Management;
using UnityEngine;

namespace Dravidor.HungrySnake.Game
{
    [RequireComponent(typeof(Rigidbody2D))]
    [RequireComponent(typeof(Collider2D))]
    [RequireComponent(typeof(SpriteRenderer))]
    public class ClownBehaviour : MonoBehaviour
    {
        [SerializeField] private GameObject _sfxPickup;
        [SerializeField] private GameObject _vfxPickup;
        [SerializeField] private LayerMask _bounceLayers;
        [SerializeField] private float _maxSpeed = 2.0f;

        private Rigidbody2D _rigidbody;
        private Collider2D _collider;
        private SpriteRenderer _renderer;
        private int _playerLayer;
        private bool _isDynamic = true;

        public int RenderOrder { get => _renderer.sortingOrder; set => _renderer.sortingOrder = value; }
        /// <summary>
        /// Off means kinematic with the collider disabled, and FixedUpdate also zeroes the velocity
        /// every step.
        /// </summary>
        public bool Dynamic { get => _isDynamic; set { _isDynamic = value; _rigidbody.isKinematic = !_isDynamic; _collider.enabled = _isDynamic; } }
        public Bounds RendererBounds => _renderer.bounds;

        // Data to be set from outside:
        public float Speed { get; set; }
        public Vector2 Direction { get; set; }

        private void Awake()
        {
            _rigidbody = GetComponent<Rigidbody2D>();
            _collider = GetComponent<Collider2D>();
            _renderer = GetComponent<SpriteRenderer>();

            _playerLayer = LayerMask.NameToLayer("Player");

            _isDynamic = false;
        }

        private void FixedUpdate()
        {
            if (!_isDynamic)
            {
                _rigidbody.velocity = Vector2.zero;
                return;
            }

            // Impulses are random vectors of length up to 1, so the path jitters. The clamp goes
            // through Vector3 and drops z, keeping the speed at most _maxSpeed.
            _rigidbody.AddForce(Random.insideUnitCircle, ForceMode2D.Impulse);
            _rigidbody.velocity = Vector3.ClampMagnitude(_rigidbody.velocity, _maxSpeed);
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
            // Builds a one-bit mask from the other object's layer. For layer 8 that is 256, which
            // matches if bit 8 is set in _bounceLayers.
            int layerMask = 1 << collision.gameObject.layer;

            if ((layerMask & _bounceLayers.value) != 0)
            {
                // The same random offset is added to this clown's direction and subtracted from a
                // touching letter's; only the stored Direction values change, and the contact
                // itself pushes the bodies apart.
                Vector2 randomOffset = Random.insideUnitCircle;
                Direction += randomOffset;
                Direction = Direction.normalized;

                CharacterBehaviour character = collision.gameObject.GetComponent<CharacterBehaviour>();

                if (character != null)
                {
                    character.Direction -= randomOffset;
                    character.Direction = character.Direction.normalized;
                }
            }
        }

        private void HandlePlayerCollision(Collision2D collision)
        {
            // The effects spawn at the current position before the clown returns itself to the
            // pool.
            Pool.Borrow(_vfxPickup, transform.position);
            Pool.Borrow(_sfxPickup);
            GameManager.Instance.Score.CurrentLives--;
            Pool.Return(gameObject);
        }
    }
}
