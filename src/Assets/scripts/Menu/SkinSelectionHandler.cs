/*
 * Drives the skin picker. It sorts every SkinType with Default first and the rest by name, and the
 * next and previous buttons cycle through them with wraparound. Each choice is saved at once, and
 * the label and preview material are updated to match. While the panel is visible, every frame
 * scrolls the background texture and places the preview between the next and previous buttons.
 * Opening the panel ensures a centred main camera exists; closing it asks MenuController to show
 * its main panel again.
 */
using Common;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Client.Menu
{
    public sealed class SkinSelectionHandler : Common.SingletonMonoBehaviour<SkinSelectionHandler>
    {
        #region References

        [SerializeField] private RectTransform _skinPanel;
        
        [SerializeField] private Button _skinBackButton;
        [SerializeField] private Button _skinNextButton;
        [SerializeField] private Button _skinPrevButton;

        [SerializeField] private TextMeshProUGUI _skinTypeText;
        [SerializeField] private SpriteRenderer  _skinPreviewRenderer;

        [SerializeField] private MeshRenderer _skinBackground;

        private Material _material;

        #endregion

        /// <summary>
        /// _skinIndex indexes this sorted array, not the enum values themselves.
        /// </summary>
        private readonly Common.SkinType[] _skinTypes = (Common.SkinType[])System.Enum.GetValues(typeof(Common.SkinType));
        private          int               _skinIndex;

        [SerializeField] private float _skinVisualizerCompensationY = 2.5f;

        private int _mainTexID;

        [SerializeField] private Vector2 _textureOffsetSpeed = new Vector2(0f, -0.9975f);
        private                  Vector2 _bgOffset;

        public bool showing => _skinPanel.gameObject.activeSelf;

        protected override void Awake()
        {
            base.Awake();

            System.Array.Sort(_skinTypes, SkinSortCompare);

            // Reading the renderer's material gives a per-renderer instance, so the offset changes
            // affect only this background.
            _material = _skinBackground.material;
            _mainTexID = Shader.PropertyToID("_MainTex");

            _skinBackButton.AddOnClickListener(() => ToggleSkinPanel(false));
            _skinNextButton.AddOnClickListener(NextSkin);
            _skinPrevButton.AddOnClickListener(PreviousSkin);

            // turn off at start
            _skinPanel.gameObject.SetActive(false);
        }

        /// <summary>
        /// Default sorts before everything else; any other pair is ordered by its name string.
        /// </summary>
        private int SkinSortCompare(Common.SkinType lhs, Common.SkinType rhs)
        {
            if(lhs == rhs) return 0;

            if(lhs == Common.SkinType.Default) return -1;

            if(rhs == Common.SkinType.Default) return 1;

            return lhs.ToString().CompareTo(rhs.ToString());
        }

        #region Buttons

        public void ToggleSkinPanel(bool toggle)
        {
            // if showing panel
            if(toggle)
            {
                // create camera to ensure exists
                if(Camera.main == null)
                    Instantiate(
                        Common.SingletonMonoBehaviour<PrefabManager>.instance.GetPrefab(PrefabType.PlayerCamera),
                        new Vector3(0f, 0f, Common.SingletonMonoBehaviour<PrefabManager>
                                                  .instance.GetPrefab(PrefabType.PlayerCamera).transform.position.z),
                        Quaternion.identity, ClientController.instance.transform);
                else
                    Camera.main.transform.position = new Vector3(0f, 0f,
                        Camera.main.transform.position.z); // make sure its always centered

                _bgOffset = Vector2.zero;

                // With no saved skin, _skinIndex keeps its current value (0 at first) and the
                // label is not refreshed.
                if(OptionsHelper.HasSetSkinType())
                {
                    _skinIndex = System.Array.IndexOf(_skinTypes, OptionsHelper.GetSkinType());
                    SetSkinType();
                }

                // Places the preview at once instead of waiting for the next Update.
                UpdateSkinPositions();
            }
            else
            {
                Common.SingletonMonoBehaviour<Client.Menu.MenuController>.instance.HideSkinSelection();
            }

            _skinPanel.gameObject.SetActive(toggle);
        }

        private void NextSkin()
        {
            // Wraps around: from the last of N types the index goes back to 0, and PreviousSkin
            // goes from 0 to N - 1.
            if(++_skinIndex >= _skinTypes.Length) _skinIndex = 0;

            SetSkinType();
        }

        private void PreviousSkin()
        {
            if(--_skinIndex < 0) _skinIndex = _skinTypes.Length - 1;

            SetSkinType();
        }

        private void SetSkinType()
        {
            Common.SkinType newSkin = _skinTypes[_skinIndex];

            // The choice is saved on every step, with no separate confirm.
            OptionsHelper.SetSkinType((byte)newSkin);

            // Underscores in the enum name become spaces for display.
            _skinTypeText.text = newSkin.ToString().Replace("_", " ");
            _skinTypeText.color = newSkin.GetSkinColor();
            _skinPreviewRenderer.material = Common.SingletonMonoBehaviour<PrefabManager>.instance.GetSkin(newSkin);
        }

        #endregion

        private void Update()
        {
            // MOVED TO UPDATE DUE TO CAMERA INITIALIZATION ISSUES
            if(Camera.main == null || !_skinPanel.gameObject.activeSelf) return;

            UpdateSkinPositions();
        }

        private void UpdateSkinPositions()
        {
            // The current offset is applied before it is advanced, so the first frame shows zero
            // and each frame adds the speed, regardless of frame time.
            _material.SetTextureOffset(_mainTexID, _bgOffset);
            _bgOffset += _textureOffsetSpeed;

            // The midpoint of the previous and next buttons gives the x position for the preview.
            Vector3 endPos = _skinNextButton.transform.position + (_skinPrevButton.transform.position - _skinNextButton.transform.position) * 0.5f;
            endPos.y = Screen.height - endPos.y; // flip screen coords since 0,0 is bottom left for screen coords while its top left for other input
            endPos = Camera.main.ScreenToWorldPoint(endPos);
            // The fixed compensation value replaces y, so only x comes from the buttons; z is set
            // to -1.
            endPos.y = _skinVisualizerCompensationY;
            endPos.z = -1f;

            _skinPreviewRenderer.transform.position = endPos;
		}
	}
}
