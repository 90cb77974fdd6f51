/*
 * Marks the currently tracked gray chip with a gray glow. When the level has more than one gray
 * chip, the player can pick another by clicking it. The choice is written to
 * NeutronLevelManager.GrayToTrack, which NeutronChip reads to know which gray chip it may swap
 * with.
 */
using System;
using UnityEngine;

namespace Neutron
{
    public class NeutronGrayChip : MonoBehaviour
    {
        private                   Camera _mainCamera;
        public                    GameObject leueurPrefab;
        private                   GameObject _lueur;
        private static readonly   int  Color1 = Shader.PropertyToID("_Color");

        void Start()
        {
            _mainCamera = Camera.main;
            _lueur = Instantiate(leueurPrefab, gameObject.transform);
            _lueur.transform.Translate(0f, 0f, 0.5f);
            _lueur.GetComponent<SpriteRenderer>().material = new Material(_lueur.GetComponent<SpriteRenderer>().material);
            _lueur.GetComponent<SpriteRenderer>().material.SetColor(Color1, Color.gray);
            _lueur.GetComponent<SpriteRenderer>().sprite   = GetComponent<SpriteRenderer>().sprite;
            _lueur.SetActive(NeutronLevelManager.GrayChips[NeutronLevelManager.GrayToTrack].Equals(gameObject));
        }

        public void Update()
        {
            // Selection matters only with several gray chips. A release within 45 units on both
            // axes selects this one and counts as a move, which also refreshes NeutronChip's
            // cached CanMove results.
            if (NeutronLevelManager.GrayChips.Count != 1)
            {
                if (Input.GetMouseButtonUp(0))
                {
                    var position = _mainCamera.ScreenToWorldPoint(Input.mousePosition);
                    if ((gameObject.transform.position - position).x is > -45f and < 45f
                        && (gameObject.transform.position - position).y is > -45f and < 45f)
                    {
                        for (var i = 0; i < NeutronLevelManager.GrayChips.Count; i++)
                        {
                            if (NeutronLevelManager.GrayChips[i].Equals(gameObject))
                            {
                                NeutronLevelManager.GrayToTrack = i;
                            }
                        }
                        NeutronLevelManager.Moves++;
                    }
                }
            }
            // Re-synced every frame, so this glow turns off once another gray chip is selected.
            _lueur.SetActive(NeutronLevelManager.GrayChips[NeutronLevelManager.GrayToTrack].Equals(gameObject));
        }
    }
}
