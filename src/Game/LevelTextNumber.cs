/*
 * Shows the current level number as pooled digit sprites centered on this object, rebuilt whenever
 * the level changes.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using FreakLib.Pooling;
using Dravidor.HungrySnake.Management;

namespace Dravidor.HungrySnake.Game {
    public class LevelTextNumber : MonoBehaviour {
        [SerializeField]
        private GameObject[] _numberPrefabs;

        private void Awake() {
            
        }

        private void Start() {
            // On each change, returns the old digits, maps each decimal digit to _numberPrefabs by
            // its value, so the array holds prefabs for 0 to 9 in order, lays them out left to
            // right by sprite width, then shifts all left by half the total width. E.g. level 12
            // uses prefabs 1 and 2.
            GameManager.Instance.Level.onLevelChanged.AddListener(level => {
                // Remove characters
                while (transform.childCount > 0) {
                    Pool.Return(transform.GetChild(0).gameObject);
                }
                char[] levelChars = level.ToString().ToCharArray();
                GameObject[] spawnChars = new GameObject[levelChars.Length];
                for (int i = 0; i < levelChars.Length; i++) {
                    int index = "0123456789".IndexOf(levelChars[i]);
                    spawnChars[i] = _numberPrefabs[index];
                }
                float pos = 0;
                List<GameObject> charGos = new List<GameObject>();
                for (int i = 0; i < spawnChars.Length; i++) {
                    GameObject go = Pool.Borrow(spawnChars[i]);
                    go.transform.SetParent(transform);
                    go.transform.localPosition = new Vector3(pos, 0, 0);
                    charGos.Add(go);
                    SpriteRenderer sr = go.GetComponent<SpriteRenderer>();
                    pos += sr.bounds.size.x;
                }
                for (int i = 0; i < charGos.Count; i++) {
                    charGos[i].transform.Translate(new Vector3(-pos/2, 0, 0));
                }
            });
        }
	}
}
