/*
 * Moves the snake. Each physics step turns the body toward a target angle, drives it forward along
 * its facing, and records its position in a history that the tail segments are placed along. Input
 * and wall bounces only change the target angle. A bounce or a reset also sets a flag so that the
 * next step snaps the rotation instead of turning gradually. A death reported by
 * ScoreHandler.onDeath starts a respawn coroutine that explodes and hides the snake, waits, and
 * resets it. Unless that was the last life, the snake then blinks while ScoreHandler.Invulnerable
 * is set.
 */
namespace Dravidor.HungrySnake.Game
{
    using System.Collections;
    using System.Collections.Generic;
    using FreakLib.Pooling;
    using Dravidor.HungrySnake.Management;
    using UnityEngine;

    [RequireComponent(typeof(Rigidbody2D))]
    [RequireComponent(typeof(Collider2D))]
    public class PlayerBehaviour : MonoBehaviour
    {
        [SerializeField]
        private Vector3 _startPosition = Vector3.zero;

        [SerializeField]
        private float _moveSpeed = 2.0f;

        [SerializeField]
        private float _turnDelta = 10.0f;

        [SerializeField]
        private float _tailSegmentSpacing = 0.5f;

        [SerializeField]
        private float _overlapInputRadius = 0.5f;

        [SerializeField]
        private float _respawnDelay = 1.0f;

        [SerializeField]
        private float _respawnInvulnerableDuration = 1.0f;

        [SerializeField]
        private float _invulnerableBlinkSpeed = 2.0f;

        [SerializeField]
        private GameObject _head = null;

        [SerializeField]
        private TailBehaviour _tail = null;

        [SerializeField]
        private Color[] _snakeColors = null;

        [SerializeField]
        private GameObject _explodeVfx = null;

        private Rigidbody2D _rigidbody = null;

        private Collider2D _collider = null;

        /// <summary>
        /// Rigidbody positions, oldest first, trimmed to _queueLength after each append.
        /// </summary>
        private LinkedList<Vector2> _positions = new LinkedList<Vector2>();

        // One until Start sizes the history, so a reset from the first OnEnable keeps its node.
        private int _queueLength = 1;

        private int _boundsLayer = 0;

        private int _boundsLayerMask = 0;

        private float _targetAngle = 90.0f;

        private bool _changeDirection = false;

        /// <summary>
        /// One slot is enough because SetDirection only checks whether any bounds collider is hit.
        /// </summary>
        private Collider2D[] _overlapColliders = new Collider2D[1];

        private bool _isRespawning = true;

        private Color _currentColor = Color.white;

        public float TargetAngle
        {
            get { return _targetAngle; }
        }

        public bool IsRespawning
        {
            get { return _isRespawning; }
        }

        private void Awake()
        {
            if (_tail == null)
            {
                throw new UnityException("Player has no tail!");
            }

            _rigidbody = GetComponent<Rigidbody2D>();
            _collider = GetComponent<Collider2D>();
            _boundsLayer = LayerMask.NameToLayer("Bounds");
            _boundsLayerMask = (1 << _boundsLayer);
        }

        private void Start()
        {
            // Each history entry is one physics step. With 20 segments and a spacing of 0.5, the
            // history keeps 10 steps, so the tail stretches over the last 10 recorded positions.
            _queueLength = Mathf.RoundToInt(_tail.Length * _tailSegmentSpacing);

            // Update on level updated, levels will have different starting positions
            GameManager.Instance.Level.onLevelChanged.AddListener((level) =>
            { 
                ResetPosition();
            });

            GameManager.Instance.Score.onDeath.AddListener((lives) =>
            {
                // The guard stops a second death during a respawn from restarting it. A lives
                // value of 0 marks the last life, which skips the invulnerable blink.
                if (!_isRespawning && gameObject.activeInHierarchy)
                {
                    StopAllCoroutines();
                    StartCoroutine(Respawn(lives == 0));
                }
            });
        }

        private void OnEnable()
        {
            // Disabling the object stops its coroutines, so enabling restores what an interrupted
            // Respawn may have left behind: the respawning flag, the collider and the graphics.
            SetColor();
            ResetPosition();
            _isRespawning = false;
            _collider.enabled = true;
            DisplayGraphics(true);
        }

        private void Update()
        {
            // Update head position to player game object
            _head.transform.position = transform.position;
        }

        private void FixedUpdate()
        {
            // Rotation is settled before UpdateVelocity reads the facing, and the position is
            // recorded last.
            UpdateDirection();
            UpdateVelocity();
            UpdateTailPositions();
        }

        private void OnCollisionEnter2D(Collision2D c)
        {
            if (c.gameObject.layer == _boundsLayer)
            {
                HandleBoundsCollision(c);
            }
        }

        public void SetDirection(Vector2 direction)
        {
            // Probes a circle 0.25 units ahead in the requested direction. Any Bounds collider
            // inside it rejects the request and keeps the old target angle.
            int numHits = Physics2D.OverlapCircleNonAlloc(transform.position + 0.25f * (Vector3)direction, _overlapInputRadius, _overlapColliders, _boundsLayerMask);
            if (numHits > 0)
            { 
                // Remove opposite direction menu click from triggering
                return;
            }

            // Degrees counterclockwise from the x axis, so Vector2.up gives 90, the initial
            // target, and a zero vector gives 0.
            _targetAngle = Mathf.Atan2(direction.y, direction.x) * Mathf.Rad2Deg;
        }

        public void DisplayGraphics(bool enabled)
        { 
            _head.SetActive(enabled);
            _tail.gameObject.SetActive(enabled);
        }

        public void ResetPosition()
        { 
            transform.position = _startPosition;
            SetDirection(Vector2.up);
            // The flag makes the next FixedUpdate snap straight to the target angle. SetDirection
            // above can still reject up when the start point lies near bounds.
            _changeDirection = true;

            // Reset tail
            _positions.Clear();
            // The history restarts at a single node so the tail is not stretched back along the
            // path taken before the reset.
            _positions.AddFirst(_startPosition);
            UpdateTailPositions();
        }

        private IEnumerator Respawn(bool lastLife)
        { 
            _isRespawning = true;
            _collider.enabled = false;

            // Set before the delay, so further life losses are ignored while the snake is hidden.
            GameManager.Instance.Score.Invulnerable = true;

            Explode();
            DisplayGraphics(false);
            yield return new WaitForSeconds(_respawnDelay);
            ResetPosition();
            DisplayGraphics(true);
            _collider.enabled = true;

            if (lastLife)
            {
                _isRespawning = false;
                yield break;
            }

            float time = 0.0f;
            // t = (sin(time * speed) + 1) / 2 stays in 0..1. With a speed of 2 it starts near 0.5
            // and reaches 1, pure white, at about time 0.785. Once time passes the duration, the
            // loop ends and the base color is restored.
            while (time <= _respawnInvulnerableDuration)
            {
                time += Time.deltaTime;
                yield return null;
                float t = (Mathf.Sin(time * _invulnerableBlinkSpeed) + 1.0f) * 0.5f;
                Color col = Color.Lerp(_currentColor, Color.white, t);
                SetColor(col);
            }
            SetColor(_currentColor);

            GameManager.Instance.Score.Invulnerable = false;
            _isRespawning = false;
        }

        private void Explode()
        { 
            GameObject go = Pool.Borrow(_explodeVfx, _head.transform.position);
            // main is a struct view onto the particle system, so setting startColor through it
            // still changes the borrowed effect.
            var main = go.GetComponent<ParticleSystem>().main;
            main.startColor = _currentColor;

            for (int i = 0; i < _tail.Segments.Length; ++i)
            {
                go = Pool.Borrow(_explodeVfx, _tail.Segments[i].position);
                main = go.GetComponent<ParticleSystem>().main;
                main.startColor = _currentColor;
            }
        }

        private void SetColor()
        { 
            // The integer Range excludes its upper bound, so any index of a non-empty color array
            // can be picked.
            int c = UnityEngine.Random.Range(0, _snakeColors.Length);
            Color col = _snakeColors[c];
            SetColor(col);
            _currentColor = col;
        }

        private void SetColor(Color color)
        { 
            // Passing true includes inactive children, so segments hidden during a respawn are
            // tinted too.
            var colorComponents = _tail.gameObject.GetComponentsInChildren<SpriteRenderer>(true);
            for (int i = 0; i < colorComponents.Length; ++i)
            {
                colorComponents[i].color = color;
            }
            _head.GetComponent<SpriteRenderer>().color = color;
        }
        
        private void HandleBoundsCollision(Collision2D c)
        {
            // Reflect around normal vector
            Vector2 newDir = Vector2.Reflect(transform.right, c.contacts[0].normal);
            // Reflects the facing about the first contact normal. Moving along (1,0) into a wall
            // with normal (-1,0) gives (-1,0), which is an angle of 180.
            _targetAngle = Mathf.Atan2(newDir.y, newDir.x) * Mathf.Rad2Deg;
            _changeDirection = true;
        }

        private void UpdateDirection()
        {
            if (_changeDirection)
            { 
                _changeDirection = false;
                transform.rotation = Quaternion.Euler(0.0f, 0.0f, _targetAngle);
                return;
            }

            // Update rotation
            float angle = transform.rotation.eulerAngles.z;
            // MoveTowardsAngle takes the short way around 360 and moves at most _turnDelta degrees
            // per second. With a value of 10 and a 0.02 step, that is 0.2 degrees per step.
            float direction = Mathf.MoveTowardsAngle(angle, _targetAngle, _turnDelta * Time.deltaTime);
            transform.rotation = Quaternion.Euler(0.0f, 0.0f, direction);
        }

        private void UpdateVelocity()
        { 
            // Velocity is overwritten on every step, so each step starts at exactly _moveSpeed
            // along the facing, whatever a collision did.
            _rigidbody.velocity = transform.right * _moveSpeed;
        }

        private void UpdateTailPositions()
        { 
            _positions.AddLast(new LinkedListNode<Vector2>(_rigidbody.position));
            while (_positions.Count > _queueLength)
            {
                _positions.RemoveFirst();
            }

            for (int i = 0; i < _tail.Length; ++i)
            { 
                float t = (float)i / _tail.Length;
                // Segment i samples the history at fraction i / Length from the oldest entry. With
                // 20 segments and 10 entries, segment 10 gets offset 5. Because t stays below 1,
                // the offset stays below Count.
                int offset = Mathf.FloorToInt(t * _positions.Count);
                int current = 0;
                LinkedListNode<Vector2> currentNode = _positions.First;
                while (current < offset)
                { 
                    ++current;
                    currentNode = currentNode.Next;
                }

                _tail.Segments[i].position = currentNode.Value;
            }
        }
    }
}
