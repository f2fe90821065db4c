/*
 * Draws a minimap into a mapRows by mapRows texture, one pixel per cell. HandleMinimapUpdate
 * unpacks the server's occupancy bitfield into occupied or vacant pixels and paints the local
 * player's cell in _playerColor. ResetMinimap fills every pixel as vacant. Both end with Apply so
 * the RawImage shows the changes.
 */
using Common;
using UnityEngine;
using UnityEngine.UI;

namespace Client
{
	// class needs to be sealed for singleton to work
	public sealed class MinimapUIController : SingletonMonoBehaviour<MinimapUIController>
	{
		[SerializeField]
		private RawImage _image;

		[Space]
		[SerializeField]
		private Color _playerColor = Color.blue;
		[Space]
		[SerializeField]
		private Color _occupiedCellColor = Color.gray;
		[SerializeField]
		private Color _vacantCellColor = Color.white;

		private ClientController _client;
		private Texture2D _miniMap;

		void OnEnable()
		{
			_client = SingletonMonoBehaviour<ClientController>.instance;
			// The texture is reused across enables. Point filtering keeps each cell a hard-edged
			// square when scaled.
			if (_miniMap == null) _miniMap = new Texture2D(Constants.mapRows, Constants.mapRows, TextureFormat.ARGB32, false);
			_miniMap.filterMode = FilterMode.Point;
			ResetMinimap();
			_image.texture = _miniMap;
		}

		public void ResetMinimap()
		{
			for(byte y = 0; y < Constants.mapRows; ++y)
			{
				for(byte x = 0; x < Constants.mapRows; ++x)
				{
					_miniMap.SetPixel(x, y, _vacantCellColor);
				}
			}

			// Apply(false) uploads the pixels without generating mipmaps.
			_miniMap.Apply(false);
		}

		public void HandleMinimapUpdate(MinimapUpdateMessage message)
		{
			IPlayer localPlayer = _client.localPlayer;

			if(localPlayer == null)
			{
				return;
			}

			Vector2 position = localPlayer.position;
			// -1 matches no cell, so a player outside mapBounds is not drawn.
			int playerIndex = Constants.mapBounds.Contains(position) ? GetIndex(position) : -1;
			byte[] cellState = message.cells;

			for (int n = cellState.Length,  i = 0; i < n; ++i)
			{
				byte cells = cellState[i];

				for (int j = 0; j < 8; j++)
				{
					// Each byte holds eight cells, with bit j of byte i being cell i*8+j. For
					// example, bit 3 of byte 2 is cell 19, drawn at x = 19 % mapRows, y = 19 /
					// mapRows.
					int index = i * 8 + j;

					// Bits past the last cell in the final byte are ignored.
					if (index >= Constants.mapCellsCount)
					{
						break;
					}

					// convert to square coords
					int squareX = index % Constants.mapRows;
					int squareY = index / Constants.mapRows;

					if(index == playerIndex)
					{
						_miniMap.SetPixel(squareX, squareY, _playerColor);
						continue;
					}

					bool occupied = (cells & (1 << j)) > 0;
					Color cellColor = occupied ? _occupiedCellColor : _vacantCellColor;
					_miniMap.SetPixel(squareX, squareY, cellColor);
				}
			}

			_miniMap.Apply(false);
		}

		private int GetIndex(Vector2 position)
		{
			Vector2 topLeftDifference = position - Constants.mapTopLeft;
			// get the array index
			int index = (int)topLeftDifference.x / 3;
			index += ((int)(topLeftDifference.y - 3f) / 3) * Constants.mapRows;

			return Constants.mapCellsCount + index;
		}
	}
}
