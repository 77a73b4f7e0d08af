/*
 * Draws the lightning chain on each client as a line from the glow point through every unit hit.
 * It is fed by one-time sync data carrying the view id of the unit just struck. Each id adds a
 * line point and an impact effect, and the first hit also plays a sound. The line's texture
 * scrolls, the oldest points drop 0.25 s after the latest hit, and 5/6 s after it the line and the
 * object switch off.
 */
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(LineRenderer))]
    public class ArcLightningJump : MonoBehaviour
    {
        public GameObject GlowPoint;
        public GameObject EffectLightningBoom;
        public PhotonFX PhotonFXObject;
        private LineRenderer _lineRenderer;
        private Renderer _materialRender;
        private float _scrollSpeed = 3f;
        private int _offsetX;
        private int _lastJumpedId;
        private Controller _enemyController;
        /// <summary>
        /// Line points in order, with the glow point at index 0. StopArc sets it to null, and it is
        /// rebuilt on the next tick.
        /// </summary>
        private List<GameObject> _arcPoints;
        /// <summary>
        /// Time of the last hit; 0 means no hit yet, which keeps the fade and stop checks below
        /// idle.
        /// </summary>
        private float _lastJumpedTime;
        private AudioSource _audioSource;

        private void Start()
        {
            _lineRenderer = GetComponent<LineRenderer>();
            _materialRender = GetComponent<Renderer>();
            _materialRender.material.SetTextureOffset("_MainTex", Vector2.zero);
            _audioSource = GetComponent<AudioSource>();
        }

        private void OnEnable()
        {
            transform.position = GlowPoint.transform.position;
            // StopArc switched the line off; a new arc draws it again.
            GetComponent<LineRenderer>().enabled = true;
        }

        private void FixedUpdate()
        {
            if (_arcPoints == null)
            {
                _arcPoints = new List<GameObject> {GlowPoint};
            }
            
            if (_arcPoints!=null && PhotonFXObject.OnSyncData != null)
            {
                if (!(PhotonFXObject.OnSyncData[0] is int))
                    return;
                _lastJumpedId = (int)PhotonFXObject.OnSyncData[0];
                var pView = PhotonView.Find(_lastJumpedId);
                if (pView == null)
                    return;
                _enemyController = pView.GetComponentInChildren<Controller>();
                // Only the glow point is in the list, so this is the first hit of the chain.
                if (_arcPoints.Count == 1)
                {
                    _audioSource.Play();
                }
                if (_enemyController)
                {
                    _arcPoints.Add(_enemyController.gameObject);
                    var boomEffect = Instantiate(EffectLightningBoom);
                    boomEffect.transform.SetParent(_enemyController.transform);
                    boomEffect.transform.localPosition = Vector3.up * 1.5f;
                }
                _lastJumpedTime = Time.time;
                // Erasing the data stops the same hit from being added again on the next tick.
                PhotonFXObject.SyncOneTimeDataErase();
            }
         
            // A hit unit destroyed meanwhile (its player left) drops out of the line.
            _arcPoints.RemoveAll(point => point == null);
            _lineRenderer.positionCount = _arcPoints.Count;
            for (int i = 0; i < _arcPoints.Count; i++)
            {
                if (i == 0)
                    _lineRenderer.SetPosition(i, _arcPoints[i].transform.position);
                else
                    _lineRenderer.SetPosition(i, _arcPoints[i].transform.position + Vector3.up * 1.5f);
            }
            
            // The offset grows with time (at 2 s it is -6), which moves the texture along the
            // line.
            float offset = Time.time * -_scrollSpeed;
            _materialRender.material.SetTextureOffset("_MainTex", new Vector2(offset, 0));
            if (!_lastJumpedTime.Equals(0))
            {
                if (Time.time > _lastJumpedTime + 5f / 20f)
                {
                    // Drops the oldest point once per tick until two are left, so the line shrinks
                    // toward the last hit.
                    if(_arcPoints.Count>2)
                        _arcPoints.RemoveAt(0);
                }

                if (Time.time > _lastJumpedTime + 5f / 6f)
                {
                    StopArc();
                }
            }
        }

        /// <summary>
        /// Resets the arc and hides the object; OnEnable turns the line back on.
        /// </summary>
        private void StopArc()
        {
            _lastJumpedTime = 0;
            _lastJumpedId = -1;
            _arcPoints = null;
            _lineRenderer.enabled = false;
            _lineRenderer.positionCount = 0;
            gameObject.SetActive(false);
        }
    }
