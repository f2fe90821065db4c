/*
 * Each tick while the player is alive, hands every point lying outside a box centred on the player
 * back to the point manager, so only nearby points stay in play. The box is the player's view
 * rectangle scaled by a configurable factor. Being eaten deactivates the mobile HUD and notifies
 * the powers UI, and the drunk effect is passed on to the camera helper.
 */
using Common;

using UnityEngine;

namespace Client
{
	/// <summary>Local player specific logic & game loop.</summary>
	[RequireComponent(typeof(PlayerComponent))]
	public sealed class LocalPlayerController : MonoBehaviour, IPlayerEatenListener, IPlayerDrunkListener, ITickListener
	{
		[SerializeField]
		[Range(1f, 10f)]
		private float _localViewRadiusFactor = 1.5f;

		private Rect _viewRect;
		private IPlayer _player;
		private PointManager _manager;

		private void Awake()
		{
			_player = GetComponent<IPlayer>();
		}

		private void OnEnable()
		{
			_manager = PointManager.instance;
			_viewRect = new Rect();

			XPBarUI.instance.Initialize(_player);
		}

		void ITickListener.Tick()
		{
			if (_player.isDead)
				return;

			// remove vision on points outside of our local view range
			var vision = _player.viewRect.size * _localViewRadiusFactor;

			// Centres the box on the player: a 20×10 view with factor 1.5 gives a 30×15 box whose
			// corner sits 15 left and 7.5 below the player.
			_viewRect.position = _player.position - vision * .5f;
			_viewRect.size = vision;

			var points = _manager.points;
			var len = points.Count;
			for (var i = len - 1; i >= 0; i--)
			{
				if (_viewRect.Contains(points[i].position))
					continue;

				_manager.Return(points[i]);
			}
		}

		void IPlayerEatenListener.OnEaten(Vector2 position, EatenType eatenType)
		{
			MobileHUD.instance.Deactivate(true);
			PowersUIController.instance.OnEaten();
		}

		void IPlayerDrunkListener.ToggleDrunk(bool toggle)
		{
			CameraHelper.instance.ToggleDrunk(toggle);
		}
	}
}
