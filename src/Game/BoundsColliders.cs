/*
 * Measures the world-space rectangle the main camera shows when the scene starts, then frames it
 * with four box colliders on this object. Start runs FindBounds before SetupColliders because the
 * collider sizes and offsets come from the stored rectangle, which Bounds exposes unchanged.
 */
using UnityEngine;
using Dravidor.HungrySnake.Management;

namespace Dravidor.HungrySnake.Game
{
    public class BoundsColliders : MonoBehaviour
    {
        [SerializeField] private float _colliderWidth = 10;

        private Rect _bounds;

        public Rect Bounds => _bounds;

        private void Start()
        {
            FindBounds();
            SetupColliders();
        }

        private void FindBounds()
        {
            Camera camera = GameManager.Instance.MainCamera;
            // Viewport (0,0) is the bottom-left corner and (1,1) the top-right, so the rectangle
            // covers the whole view.
            Vector3 minPosition = camera.ViewportToWorldPoint(Vector3.zero);
            Vector3 maxPosition = camera.ViewportToWorldPoint(Vector3.one);
            _bounds = new Rect(minPosition.x, minPosition.y, maxPosition.x - minPosition.x, maxPosition.y - minPosition.y);
        }

        private void SetupColliders()
        {
            BoxCollider2D topCollider = gameObject.AddComponent<BoxCollider2D>();
            BoxCollider2D bottomCollider = gameObject.AddComponent<BoxCollider2D>();
            BoxCollider2D leftCollider = gameObject.AddComponent<BoxCollider2D>();
            BoxCollider2D rightCollider = gameObject.AddComponent<BoxCollider2D>();

            // Each wall is lengthened by one wall thickness at both ends so the corners of the
            // frame are closed.
            float totalWidth = _bounds.width + _colliderWidth * 2.0f;
            float totalHeight = _bounds.height + _colliderWidth * 2.0f;

            topCollider.size = new Vector2(totalWidth, _colliderWidth);
            bottomCollider.size = new Vector2(totalWidth, _colliderWidth);
            leftCollider.size = new Vector2(_colliderWidth, totalHeight);
            rightCollider.size = new Vector2(_colliderWidth, totalHeight);

            // Offsets are relative to this object's position, so the frame is centred on it.
            // Example: bounds width 20 and _colliderWidth 10 give totalWidth 40 and cx 15, so the
            // right wall spans x 10 to 20 and its inner edge meets the bounds edge.
            float cx = _bounds.width / 2.0f + _colliderWidth / 2.0f;
            float cy = _bounds.height / 2.0f + _colliderWidth / 2.0f;

            topCollider.offset = new Vector2(0, cy);
            bottomCollider.offset = new Vector2(0, -cy);
            leftCollider.offset = new Vector2(-cx, 0);
            rightCollider.offset = new Vector2(cx, 0);
        }
    }
}
