/*
 * A hazard that costs the player one life on contact, then plays its pickup effects and returns
 * itself to the pool. It starts non-dynamic, and while it stays that way FixedUpdate zeroes its
 * velocity on every physics step. Assigning Dynamic switches the body's kinematic flag and the
 * collider together. While it stays in contact with an object on a bounce layer, its Direction
 * gets a random nudge, and any CharacterBehaviour on that object gets the opposite nudge.
 */
namespace Dravidor.HungrySnake.Game
{
    using FreakLib.Pooling;
    using Dravidor.HungrySnake.Management;
    using UnityEngine;

    [RequireComponent(typeof(Rigidbody2D))]
    [RequireComponent(typeof(Collider2D))]
    [RequireComponent(typeof(SpriteRenderer))]
    public class ObstacleBehaviour : MonoBehaviour
    {
        [SerializeField]
        private GameObject _sfxPickup = null;

        [SerializeField]
        private GameObject _vfxPickup = null;

        [SerializeField]
        private LayerMask _bounceLayers = 0;

        private Rigidbody2D _rigidbody = null;

        private Collider2D _collider = null;

        private SpriteRenderer _renderer = null;

        private int _playerLayer = 0;

        private bool _isDynamic = true;

        public int RenderOrder
        {
            get { return _renderer.sortingOrder; }
            set { _renderer.sortingOrder = value; }
        }

        public bool Dynamic
        {
            get { return _isDynamic; }
            set
            {
                _isDynamic = value;
                // The kinematic flag and the disabled collider go together, so a non-dynamic
                // obstacle is not pushed by physics and cannot reach the player collision handler.
                _rigidbody.isKinematic = !_isDynamic;
                _collider.enabled = _isDynamic;
            }
        }

        public Bounds RendererBounds
        {
            get { return _renderer.bounds; }
        }

        public float Speed
        {
            set;
            get;
        }

        public Vector2 Direction
        {
            set;
            get;
        }

        
        private void Awake()
        {
            _rigidbody = GetComponent<Rigidbody2D>();
            _collider = GetComponent<Collider2D>();
            _renderer = GetComponent<SpriteRenderer>();
            _playerLayer = LayerMask.NameToLayer("Player");
            // Writing the field skips the Dynamic setter, so the kinematic flag and the collider
            // keep their component settings until Dynamic is assigned.
            _isDynamic = false;
        }

        private void FixedUpdate()
        {
            if (!_isDynamic)
            {
                _rigidbody.velocity = Vector2.zero;
                return;
            }
        }

        private void OnCollisionEnter2D(Collision2D c)
        {
            if (c.gameObject.layer == _playerLayer)
            {
                HandlePlayerCollision(c);
            }
        }

        private void OnCollisionStay2D(Collision2D c)
        {
            // We check if the layer is flagged in the _bounceLayers check.
            int layer = (1 << c.gameObject.layer);
            // The shift turns the layer index into a mask bit. For layer 8 that is 256, which
            // matches only when bit 8 is set in _bounceLayers.
            if ((layer & _bounceLayers.value) != 0)
            {
                // insideUnitCircle has length at most 1, so a unit Direction is turned by at most
                // 90 degrees. If the sum is exactly zero, normalized yields zero.
                Vector2 modifier = Random.insideUnitCircle;
                Direction += modifier;
                Direction = Direction.normalized;

                CharacterBehaviour bh = c.gameObject.GetComponent<CharacterBehaviour>();
                if (bh != null)
                {
                    // The same random offset is applied in the opposite sign; only the stored
                    // Direction values change, and the contact itself pushes the bodies apart.
                    bh.Direction -= modifier;
                    bh.Direction = bh.Direction.normalized;
                }
            }
        }

        private void HandlePlayerCollision(Collision2D c)
        {
            // Play VFX
            Pool.Borrow(_vfxPickup, transform.position);

            // Play pickup sound
            Pool.Borrow(_sfxPickup);

            // The decrement goes through ScoreHandler.CurrentLives, which drops it while
            // Invulnerable or Cheat is set, but the obstacle still returns to the pool.
            GameManager.Instance.Score.CurrentLives--;

            // Return self to pool
            Pool.Return(gameObject);
        }
    }
}
