/*
 * A full-screen touch button, kept as a single instance, that passes pointer down and up events to
 * the callbacks given to Subscribe and tints its image along a gradient for as long as a press is
 * held. Awake keeps the first instance, caps the frame rate at 35 and starts the ad loader, while
 * OnDestroy disposes the ads only for that registered instance. Tick handles the back key and
 * drives the colour while held. Visibility is controlled through the parent object, which Activate
 * and Deactivate switch on and off.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Serialization;
using UnityEngine.UI;
using Common;

namespace Client
{
    [RequireComponent(typeof(Image))]
    public sealed class MobileHUD : Button, ITickListener
    {
        #region Singleton

        public static MobileHUD instance
        {
            get;
            private set;
        }

        #endregion
        
        #region References
        
        [SerializeField, FormerlySerializedAs("_debugFirstTouchImg")] private Image _directionPointer;
        public Image directionPointer { get { return _directionPointer; } }

        #endregion

        private Action<PointerEventData> _onPointerDown;
        private Action<PointerEventData> _onPointerUp;

        /// <summary>
        /// int.MinValue means no press has been recorded yet; IsPointerIdButtonClick also requires
        /// _isDown, so an old id left over after release never matches.
        /// </summary>
        private int   _pointerId = int.MinValue;
        private float _startDown;
        private bool  _isDown;

        private Image _image;

        [Header("Color"), SerializeField, Range(0.01f, 100f)]
        private float _maxColorGradeTime = 4f;

        [SerializeField] private Gradient _gradient = new Gradient();
        [SerializeField] private float    _directionPointerAlpha = 0.5f;

        #region Monobehaviour Messages
        
        protected override void Awake()
        {
            // A later copy destroys its whole parent object and returns before base.Awake, so
            // instance keeps pointing at the first HUD.
            if(instance != null)
            {
                Destroy(transform.parent.gameObject);
                return;
            }

            instance = this;

            _image = GetComponent<Image>();

            Application.targetFrameRate = 35;

            MobileAds.Initialize();

            base.Awake();
        }

        protected override void OnDestroy()
        {
            // The check stops a duplicate destroyed in Awake from disposing the interstitial that
            // the live HUD still uses.
            if (instance == this) MobileAds.Dispose();
            
            base.OnDestroy();
        }

        #endregion

        public void SetDirectionPointerColor(Color color)
        {
            color.a = _directionPointerAlpha;
            _directionPointer.color = color;
        }

        /// <summary>
        /// Replaces any earlier pair of callbacks rather than adding to them, and makes the parent
        /// visible first.
        /// </summary>
        public void Subscribe(Action<PointerEventData> downCallback, Action<PointerEventData> upCallback)
        {
            Activate();

            _onPointerDown = downCallback;
            _onPointerUp = upCallback;
        }

        /// <summary>
        /// With cancelEvents false the callbacks are kept, so a later Activate alone still forwards
        /// presses.
        /// </summary>
        public void Deactivate(bool cancelEvents)
        {
            _isDown = false;

            _image.color = _gradient.Evaluate(0f);

            transform.parent.gameObject.SetActive(false);

            if(cancelEvents) _onPointerDown = _onPointerUp = null;
        }

        public void Activate() { transform.parent.gameObject.SetActive(true); }

        #region Pointer Events

        public void Tick()
        {
            if(Input.GetKeyDown(KeyCode.Escape))
            {
                // The back key closes menu panels when the menu scene is present and otherwise
                // leaves the game for the menu.
                if(Menu.MenuController.instance != null)
                    Menu.MenuController.instance.OnMobileBackButton();
                else
                    ClientController.instance.LeaveToMenu();
            }

            if(!_isDown) return;

            // The held time is clamped so the gradient stops at its end. For example, with a 4
            // second grade time, a 1 second hold evaluates 0.25 and a 10 second hold evaluates 1.
            float value = Mathf.Min(Time.timeSinceLevelLoad - _startDown, _maxColorGradeTime);
            _image.color = _gradient.Evaluate(value / _maxColorGradeTime);
        }
        
        public override void OnPointerDown(PointerEventData eventData)
        {
            // The callback runs before the start time and pointer id are stored, so during it
            // IsPointerIdButtonClick still reports the earlier state.
            _onPointerDown?.Invoke(eventData);

            _startDown = Time.timeSinceLevelLoad;
            _pointerId = eventData.pointerId;
            _isDown = true;
        }

        public override void OnPointerUp(PointerEventData eventData)
        {
            // The colour is reset only when an up callback exists, but _isDown is always cleared
            // so Tick stops grading.
            if(_onPointerUp != null)
            {
                _onPointerUp(eventData);
                _image.color = _gradient.Evaluate(0f);
            }

            _isDown = false;
        }

        public bool IsPointerIdButtonClick(int id) { return _isDown && _pointerId == id; }

        #endregion
    }
}
