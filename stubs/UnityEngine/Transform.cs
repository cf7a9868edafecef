// Plain stand-in of the Unity engine (not Unity's code): the transform hierarchy, a real parent
// chain of position, rotation and scale.
namespace UnityEngine
{
    using System.Collections.Generic;

    public class Transform : Component
    {
        private readonly List<Transform> _children = new List<Transform>();

        private Transform _parent;

        private Vector3 _localPosition;

        private Quaternion _localRotation = Quaternion.identity;

        private Vector3 _localScale = Vector3.one;

        internal Transform()
        {
        }

        public Transform parent => _parent;

        public int childCount => _children.Count;

        public Transform GetChild(int index) => _children[index];

        public Vector3 localPosition
        {
            get { return _localPosition; }
            set { _localPosition = value; }
        }

        public Vector3 localScale
        {
            get { return _localScale; }
            set { _localScale = value; }
        }

        public Vector3 position
        {
            get { return _parent == null ? _localPosition : _parent.TransformPoint(_localPosition); }
            set { _localPosition = _parent == null ? value : _parent.InverseTransformPoint(value); }
        }

        public Quaternion rotation
        {
            get { return _parent == null ? _localRotation : _parent.rotation * _localRotation; }
            set { _localRotation = _parent == null ? value : Quaternion.Inverse(_parent.rotation) * value; }
        }

        public Vector3 eulerAngles
        {
            get { return rotation.eulerAngles; }
            set { rotation = Quaternion.Euler(value); }
        }

        /// <summary>
        /// Scales multiply per axis and ignore rotation. Unity's lossyScale is taken from the full
        /// world matrix, so the two differ under rotated parents with non-uniform scale.
        /// </summary>
        public Vector3 lossyScale => _parent == null ? _localScale : Vector3.Scale(_parent.lossyScale, _localScale);

        public Vector3 right => rotation * Vector3.right;

        public Vector3 forward => rotation * Vector3.forward;

        public void SetParent(Transform parent, bool worldPositionStays = true)
        {
            Vector3 worldPosition = position;
            Quaternion worldRotation = rotation;
            Vector3 worldScale = lossyScale;
            if (!ReferenceEquals(_parent, null))
            {
                _parent._children.Remove(this);
            }
            _parent = parent;
            if (!ReferenceEquals(parent, null))
            {
                parent._children.Add(this);
            }
            if (worldPositionStays)
            {
                position = worldPosition;
                rotation = worldRotation;
                Vector3 parentScale = parent == null ? Vector3.one : parent.lossyScale;
                _localScale = new Vector3(worldScale.x / parentScale.x, worldScale.y / parentScale.y, worldScale.z / parentScale.z);
            }
            PlayerLoop.UpdateActivation(gameObject);
        }

        /// <summary>Moves along the transform's own axes.</summary>
        public void Translate(Vector3 translation)
        {
            position += rotation * translation;
        }

        internal Vector3 TransformPoint(Vector3 point)
        {
            Vector3 inParent = _localPosition + _localRotation * Vector3.Scale(_localScale, point);
            return _parent == null ? inParent : _parent.TransformPoint(inParent);
        }

        internal Vector3 InverseTransformPoint(Vector3 point)
        {
            Vector3 inParent = _parent == null ? point : _parent.InverseTransformPoint(point);
            Vector3 v = Quaternion.Inverse(_localRotation) * (inParent - _localPosition);
            return new Vector3(v.x / _localScale.x, v.y / _localScale.y, v.z / _localScale.z);
        }

        /// <summary>Instantiate's copy: the same local placement under the given parent.</summary>
        internal void CopyFrom(Transform source, Transform parent)
        {
            _localPosition = source._localPosition;
            _localRotation = source._localRotation;
            _localScale = source._localScale;
            _parent = parent;
            if (!ReferenceEquals(parent, null))
            {
                parent._children.Add(this);
            }
        }
    }
}
