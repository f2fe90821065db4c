using Common;

using UnityEngine;

namespace Client
{
	/// <summary>
	/// Generic interface for mobile touch input control logic on the local player.
	/// </summary>
	public abstract class MobileInputController
	{
		protected IPlayer _player;
		protected InputComponent _input;
		protected Camera _cam;

		/// <summary>
		/// InputComponent.Tick calls this only at the player's send rate. Tick runs every fixed
		/// step.
		/// </summary>
		public abstract void SendRotationUpdate();

		public abstract void Tick();

		public MobileInputController(IPlayer player, InputComponent input, Camera cam)
		{
			_player = player;
			_input = input;
			_cam = cam;
		}
	}

	/// <summary>
	/// Factory to get the correct mobile options implementation.
	/// </summary>
	public static class MobileInputFactory
	{
		public static MobileInputController Get(IPlayer player, InputComponent input, Camera cam)
		{
			// The option is read on every call. Any MobileInputType without a case here throws.
			var type = OptionsHelper.GetMobileInputModel();
			switch (type)
			{
				case MobileInputType.DirectionPointer:
					return new DirectionPointerMobileInput(player, input, cam);

				case MobileInputType.Touch:
					return new TouchMobileInput(player, input, cam);

				default:
					throw new System.NotImplementedException($"The given mobile input type is not implemented: {type}");
			}
		}
	}
}
