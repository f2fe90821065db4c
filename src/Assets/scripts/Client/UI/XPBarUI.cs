/*
 * Animated XP bar. OnPointChange turns the player's points into a target bar width and a label,
 * and Tick, reachable only through ITickListener, eases the bar's width toward that target each
 * frame. Initialize must run first because OnPointChange reads the stored player.
 */
using TMPro;
using UnityEngine;

using Common;

namespace Client
{
    public sealed class XPBarUI : SingletonMonoBehaviour<XPBarUI>, ITickListener
    {
        [SerializeField]
        private float _lerpSpeed = 5f;

        [SerializeField]
        private TextMeshProUGUI _xpText;

        [SerializeField]
        private RectTransform _xpBar;

        [SerializeField]
        private RectTransform _parent;

        private IPlayer _player;

        private float _targetWidth;

        public void Initialize( IPlayer player )
        {
            _player = player;
            OnPointChange();
        }

        public void OnPointChange()
        {
            ushort nextXP = XPUtils.GetNextXP( _player.level );
            int requiredXP = nextXP - XPUtils.GetXP( _player.level );
            float deltaXP = nextXP - _player.points;

            // Fill is the progress within the current level. With thresholds 100 and 200 and 150
            // points, required is 100, delta is 50 and fill is 0.5.
            float fillAmount = 1f - ( deltaXP / requiredXP );

            _targetWidth = _parent.rect.width * fillAmount;

            _xpText.text = _player.points + " xp (" + nextXP + " xp Next Speed)";
        }

        void ITickListener.Tick()
        {
            float xpWidth = _xpBar.rect.width;
            if ( _targetWidth == xpWidth )
            {
                return;
            }

            // Each frame closes a fraction deltaTime*_lerpSpeed of the gap, for example 0.1 at
            // 0.02 s per frame and a speed of 5.
            float lerpedWidth = Mathf.Lerp( xpWidth, _targetWidth, Time.deltaTime * _lerpSpeed );
            _xpBar.SetInsetAndSizeFromParentEdge( RectTransform.Edge.Left, 0, lerpedWidth );
        }
    }
}
