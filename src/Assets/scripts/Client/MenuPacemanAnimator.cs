using UnityEngine;

namespace Client
{
    /// <summary>
    /// Menu mascot: ping-pongs through the mouth sprites and turns the pupils toward the first
    /// touch.
    /// </summary>
    public sealed class MenuPacemanAnimator : MonoBehaviour
    {
        [Header("Sprites"), SerializeField]
        private Sprite[] _sprites = new Sprite[5];

        private SpriteRenderer _mainRenderer;

        private float _nextUpdate;
        private bool  _closing;
        private int   _index;

		#region Pupils

		[Header("Interval"), SerializeField, Range(0.1f, 20f)]
		private float _animationInterval = 10f;


		[Header("Pupils"), SerializeField, Range(0.001f, 1f)]
        private float _pupilRadius = 0.1f;

        [SerializeField, Range(10f, 100f)] private float _pupilsMoveSpeed = 45f;

        [SerializeField] private Transform[] _pupils = new Transform[2];

        #endregion

        private void Awake() { _mainRenderer = GetComponent<SpriteRenderer>(); }

        private void OnEnable() { _nextUpdate = Time.timeSinceLevelLoad; }

        private void Update()
        {
            float time = Time.timeSinceLevelLoad;

            // _animationInterval acts as steps per second: the default 10 gives one sprite step
            // every 0.1 s.
            if(time < _nextUpdate) return;

            // get anim delay
            _nextUpdate = time + (1f / _animationInterval);

            // set current sprite
            _mainRenderer.sprite = _sprites[_index];

            // calculate next index
            _index += _closing ? -1 : 1;

            // Each end frame is shown twice in a row. With 5 sprites the order is
            // 0,1,2,3,4,4,3,2,1,0,0,1 and so on.
            if(_index >= _sprites.Length) // began closing
            {
                _closing = true;
                _index--;
            }
            else if(_index < 0) // now opening
            {
                _closing = false;
                _index++;
            }

            HandlePupils();
        }

        private void HandlePupils()
        {
            // Without a main camera there is no screen position to aim from, so the pupils stay
            // where they are.
            if(Camera.main == null) return;

            // flip touch y so 0 is at the top of the screen
            var inputPos = Input.touchCount > 0 ? Input.GetTouch(0).position : Vector2.zero;
            // Input and origin are both flipped, so their difference is taken in the same top-down
            // space. With no touch the target is the (0,0) screen point.
            inputPos.y = Screen.height - inputPos.y;

            // get point resulting from game space to screen space
            Vector2 origin = Camera.main.WorldToScreenPoint(transform.position);

            // flip y from top to bottom
            origin.y = Screen.height - origin.y;

            // get direction from player to input
            var direction = inputPos - origin;
            // get angle from that direction
            float theta = GetAngleFromDelta(direction) * Mathf.Deg2Rad;
            // calculate a rotation Vector2 that plots the pupils in a circle around the character
            Vector2 plotTheta = new Vector2(Mathf.Sin(-theta), Mathf.Cos(theta));

            for(int i = 0; i < _pupils.Length; i++)
            {
                // Each pupil circles its parent's position at _pupilRadius.
                Vector2 pos = _pupils[i].parent.position;

                // calculate next position to track towards
                Vector2 newPos = pos + (plotTheta * _pupilRadius);

                // track from current position to newPos
                _pupils[i].position = Vector2.Lerp(_pupils[i].position, newPos, Time.fixedDeltaTime * _pupilsMoveSpeed);
            }
        }

        private float GetAngleFromDelta(Vector2 delta)
        {
            // get theta in degrees
            float theta = -Mathf.Atan2(delta.y, delta.x) * Mathf.Rad2Deg - 90f;

            // -Atan2 in degrees minus 90 lies in (-270, 90], so one +360 lands it in [0, 360). A
            // delta pointing straight right gives -90, which wraps to 270.
            if(theta < 0f) theta += 360f;

            else if(theta > 360f) theta -= 360f;

            return theta;
        }
	}
}
