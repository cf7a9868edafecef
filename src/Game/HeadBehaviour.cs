/*
 * Turns the head to the player's rotation minus 90 degrees and slides both pupils toward the
 * direction the player is steering to. The player is fetched in Start, so it must exist by then.
 */
using Dravidor.HungrySnake.Management;
using UnityEngine;

namespace Dravidor.HungrySnake.Game
{
    public class HeadBehaviour : MonoBehaviour
    {
        [SerializeField] private Transform _leftPupil;
        [SerializeField] private Transform _rightPupil;
        [SerializeField] private float _radius = 0.1f;
        [SerializeField] private float _pupilMoveDelta = 0.1f;

        private PlayerBehaviour _player;

        private void Start()
        {
            _player = GameManager.Instance.Player;
        }

        private void Update()
        {
            float rotation = _player.transform.eulerAngles.z - 90.0f;
            transform.eulerAngles = new Vector3(0.0f, 0.0f, rotation);

            float targetAngle = _player.TargetAngle;
            // DeltaAngle gives the signed shortest turn, from -180 to 180. A head at 0 with a
            // target of 90 gives 90, so the pupils aim at local (0, _radius), moving at most
            // _pupilMoveDelta units per second.
            float deltaAngle = Mathf.DeltaAngle(rotation, targetAngle);

            Vector2 direction = new Vector2(Mathf.Cos(deltaAngle * Mathf.Deg2Rad), Mathf.Sin(deltaAngle * Mathf.Deg2Rad));

            _leftPupil.transform.localPosition = Vector2.MoveTowards(_leftPupil.transform.localPosition, direction * _radius, _pupilMoveDelta * Time.deltaTime);
            _rightPupil.transform.localPosition = Vector2.MoveTowards(_rightPupil.transform.localPosition, direction * _radius, _pupilMoveDelta * Time.deltaTime);
        }
    }
}
