/*
 * Builds the tail in Awake as _segments child objects, each with a sprite renderer on the Player
 * sorting layer. Length reads 0 until that has run.
 */
namespace Dravidor.HungrySnake.Game
{
    using System.Collections.Generic;
    using UnityEngine;

    public class TailBehaviour : MonoBehaviour
    {
        [SerializeField]
        private int _segments = 20;

        [SerializeField]
        private Sprite _segmentSprite = null;

        private Transform[] _tailSegments = null;

        public int Length
        {
            get { return _tailSegments != null ? _tailSegments.Length : 0; }
        }

        public Transform[] Segments
        { 
            get { return _tailSegments; }
        }

        private void Awake()
        { 
            List<Transform> tailSegments = new List<Transform>(transform.childCount);

            for (int i = 0; i < _segments; ++i)
            {
                GameObject tailSegment = new GameObject(string.Format("Segment {0}", i));
                tailSegment.transform.SetParent(transform);
                SpriteRenderer sr = tailSegment.AddComponent<SpriteRenderer>();
                sr.sprite = _segmentSprite;
                sr.sortingLayerName = "Player";
                // Sorting order rises with the index, and PlayerBehaviour puts segment 0 at the
                // oldest position, so segments nearer the head draw on top.
                sr.sortingOrder = i;
                tailSegments.Add(tailSegment.transform);
            }

            _tailSegments = tailSegments.ToArray();
        }
    }
}
