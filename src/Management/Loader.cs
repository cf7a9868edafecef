/*
 * Shows one splash logo, hides the other, and after _logoDelay seconds loads the scene at build
 * index 1.
 */
namespace Dravidor.HungrySnake.Management
{
    using System.Collections;
    using System.Collections.Generic;
    using UnityEngine;
    using UnityEngine.SceneManagement;

    public class Loader : MonoBehaviour
    {
        [SerializeField]
        private GameObject _dravidorLogo = null;

        [SerializeField]
        private GameObject _evrevexLogo = null;

        [SerializeField]
        private float _logoDelay = 2.0f;

        [SerializeField]
        private float _evrevexLogoDelay = 2.0f;
        
        private void Start()
        {
            // The coroutine runs only up to its first wait here, so the logo switches below still
            // apply in the same frame.
            StartCoroutine(LoadGameCoroutine());
            _dravidorLogo.SetActive(true);
            _evrevexLogo.SetActive(false);
        }

        private IEnumerator LoadGameCoroutine()
        {
            yield return new WaitForSeconds(_logoDelay);
            SceneManager.LoadScene(1);
        }
    }
}
