/*
 * A pickup that keeps itself moving at up to Speed and is pushed away from anything it touches. On
 * contact with the player it adds a life, plays its effects and returns to the pool.
 */
namespace Dravidor.HungrySnake.Game
{
    using FreakLib.Pooling;
    using Dravidor.HungrySnake.Management;
    using UnityEngine;

    [RequireComponent(typeof(Rigidbody2D))]
    [RequireComponent(typeof(Collider2D))]
    [RequireComponent(typeof(SpriteRenderer))]
    public class PickupBehaviour : MonoBehaviour
    {
        [SerializeField]
        private LayerMask _bounceLayers = 0;

        [SerializeField]
        private GameObject _pickupSfx = null;

        [SerializeField]
        private GameObject _pickupVfx = null;

        private Rigidbody2D _rigidbody = null;

        private int _playerLayer = 0;
        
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
            _playerLayer = LayerMask.NameToLayer("Player");
        }

        private void FixedUpdate()
        {
            float currentSpeed = _rigidbody.velocity.magnitude;
            Vector2 speedDir = _rigidbody.velocity.normalized;
            // Below Speed, a unit impulse is added along the current heading. At zero velocity the
            // heading is zero, so a resting pickup gets no push. For example, with Speed 3 and a
            // velocity magnitude of 2, the impulse raises the speed and the clamp below caps it at
            // 3.
            if (currentSpeed < Speed)
            {
                _rigidbody.AddForce(speedDir, ForceMode2D.Impulse);
            }
            _rigidbody.velocity = Vector2.ClampMagnitude(_rigidbody.velocity, Speed);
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
            for (int i = 0; i < c.contacts.Length; ++i)
            {
                // Each contact adds a unit impulse along its normal on every step the contact
                // lasts, pushing the pickup away from what it touches.
                _rigidbody.AddForce(c.contacts[i].normal, ForceMode2D.Impulse);
            }
        }

        private void HandlePlayerCollision(Collision2D c)
        {
            // ScoreHandler never blocks a rise in lives, so this fires onExtraLife even while the
            // player is invulnerable.
            GameManager.Instance.Score.CurrentLives++;

            // Play VFX
            Pool.Borrow(_pickupVfx, transform.position);

            // Play pickup sound
            Pool.Borrow(_pickupSfx, transform.position);

            // Return self to pool
            Pool.Return(gameObject);
        }
    }
}
