using System;
using Common;
using UnityEngine;
using UnityEngine.Networking;

namespace Client
{
	// The client's network main: one UDP host with a single connection to the server.
	public sealed class ClientController : NetworkBase<ClientController>
	{
		[Header("Game")]
		[SerializeField]
		private GameObject _playerPrefab;

		private int[] _socketIds;
		private int _connectionId;
		private string _serverIp = Constants.serverOptions[0].serverIp;
		private int _serverPort = Constants.serverOptions[0].serverPort;
		private Action _onConnected;
		private Action _onStart;

		private readonly TimestampMessage _timestampMessage = new TimestampMessage();
		private readonly PlayerNameMessage _nameMessage = new PlayerNameMessage();
		private readonly PlayerDisconnectMessage _disconnectMessage = new PlayerDisconnectMessage();

		public bool connected { get; private set; }

		public IPlayer localPlayer { get; private set; }

		public float timeCompensation { get; private set; }

		public float startPlayTime { get; private set; }

		protected override GameObject playerPrefab
		{
			get { return _playerPrefab; }
		}

		public override int maxConnections
		{
			get { return 1; }
		}

		protected override int[] socketIds
		{
			get { return _socketIds; }
		}

		// the game UI waits hidden until a game starts
		private void Start()
		{
			UIMaster.ToggleGameUI(false);
		}

		protected override void InitSockets(HostTopology topology)
		{
			_socketIds = new[] { NetworkTransport.AddHost(topology, 0) };
		}

		public void Connect(string ip, int port, Action onConnected, Action onStart)
		{
			_serverIp = ip;
			_serverPort = port;
			Connect(onConnected, onStart);
		}

		// A new connection leaves any game still going (e.g. the menu was loaded over it after a long pause).
		public void Connect(Action onConnected, Action onStart)
		{
			Leave();

			_onConnected = onConnected;
			_onStart = onStart;

			byte error;
			_connectionId = NetworkTransport.Connect(_socketIds[0], _serverIp, _serverPort, 0, out error);
			if ((NetworkError)error != NetworkError.Ok)
			{
				ConnectMessageHandler.instance.ShowText("Could not connect: " + (NetworkError)error);
			}
		}

		public override void Disconnect(bool shutdown)
		{
			byte error;
			if (_connectionId != 0)
			{
				NetworkTransport.Disconnect(_socketIds[0], _connectionId, out error);
			}

			_connectionId = 0;
			connected = false;
			base.Disconnect(shutdown);
		}

		public void LeaveToMenu()
		{
			Leave();
			Menu.MenuHelper.LoadMenu();
		}

		private void Leave()
		{
			if (connected)
			{
				Send(_disconnectMessage, ChannelType.Reliable);
			}

			Disconnect(false);
			ResetPlayers();
			((LocalPointManager)PointManager.instance).ResetPoints();
			// the powers seen in this game: the server sends the live ones again on the next join
			foreach (var power in new System.Collections.Generic.List<PowerComponent>(PowerManager.instance.powers.Values))
			{
				PowerManager.instance.Return(power);
			}
			PowersUIController.instance.ResetPowersUI();
			ScoreboardUIController.instance.ResetScoreboardUI();
			StatsTextUIController.instance.ResetStatsUI();
			MinimapUIController.instance.ResetMinimap();
			EndGameUIController.instance.Hide();
			UIMaster.ToggleGameUI(false);
		}

		public void SendNameMessage()
		{
			_nameMessage.playerName = OptionsHelper.GetPlayerName();
			_nameMessage.skinType = OptionsHelper.GetSkinType();
			_nameMessage.dashMode = OptionsHelper.GetDashMode();
			Send(_nameMessage, ChannelType.Reliable);
		}

		public void Send(DataMessage message, ChannelType channel)
		{
			Send(_socketIds[0], _connectionId, message.Serialize(), message.GetTotalByteSize(), channel);
		}

		protected override void OnConnect(int socketId, int connectionId, byte[] buffer, int bufferLength, byte error)
		{
			if (connectionId != _connectionId)
			{
				return;
			}

			connected = true;
			ConnectMessageHandler.instance.ShowText(string.Empty);

			_timestampMessage.clientTime = Time.timeSinceLevelLoad;
			Send(_timestampMessage, ChannelType.Reliable);

			_onConnected();
		}

		protected override void OnDisconnect(int socketId, int connectionId, byte[] buffer, int bufferLength, byte error)
		{
			if (connectionId != _connectionId)
			{
				return;
			}

			ConnectMessageHandler.instance.ShowText((connected ? "Disconnected: " : "Could not connect: ") + (NetworkError)error);
			_connectionId = 0;
			connected = false;
		}

		protected override void OnData(int socketId, int connectionId, byte[] buffer, int bufferLength, byte error)
		{
			if (connectionId != _connectionId || (NetworkError)error != NetworkError.Ok)
			{
				return;
			}

			switch ((MessageType)buffer[0])
			{
				case MessageType.Timestamp:
					{
						var message = MessagePool.Get<TimestampMessage>(buffer);
						float now = Time.timeSinceLevelLoad;
						timeCompensation = message.serverTime + (now - message.clientTime) * 0.5f - now;
						MessagePool.Return(message);
						break;
					}

				case MessageType.ServerShutdown:
					{
						ServerShutdownUI.instance.ShowShutdownMessage();
						break;
					}

				case MessageType.ClientPack:
				case MessageType.SequencedClientPack:
					{
						// the sequenced pack's id stays on the server; stale player updates are dropped by their timestamp
						ClientPackMessage pack = buffer[0] == (byte)MessageType.ClientPack
							? MessagePool.Get<ClientPackMessage>(buffer)
							: MessagePool.Get<SequencedClientPackMessage>(buffer);

						var messages = pack.messages;
						for (int i = 0; i < messages.Count; i++)
						{
							Handle(messages[i]);
						}

						MessagePool.Return(pack);
						break;
					}
			}
		}

		private void Handle(DataMessage message)
		{
			switch (message.type)
			{
				case MessageType.PlayerConnect:
					{
						var msg = (PlayerConnectMessage)message;
						IPlayer player = AddPlayer(msg.playerId, msg.playerName, msg.playerColor, msg.playerPosition, msg.skinType, msg.dashMode);
						player.sync.Warp(msg.playerPosition);
						break;
					}

				case MessageType.PlayerStart:
					{
						var msg = (PlayerStartMessage)message;
						var prefabs = PrefabManager.instance;

						if (Camera.main == null)
						{
							GameObject cameraPrefab = prefabs.GetPrefab(PrefabType.PlayerCamera);
							Instantiate(cameraPrefab, new Vector3(msg.position.x, msg.position.y, cameraPrefab.transform.position.z), Quaternion.identity, transform);
						}

						localPlayer = AddPlayer(msg.playerId, OptionsHelper.GetPlayerName(), msg.playerColor, msg.position, OptionsHelper.GetSkinType(),
							OptionsHelper.GetDashMode(), prefabs.GetPrefab(PrefabType.LocalPlayer));
						localPlayer.isLocal = true;
						startPlayTime = Time.timeSinceLevelLoad;

						UIMaster.ToggleGameUI(true);
						GameFeedbackUI.ShowDashInstruction();
						_onStart();
						break;
					}

				case MessageType.PlayerUpdate:
					{
						var data = ((PlayerUpdateMessage)message).data;
						for (int i = 0; i < data.Count; i++)
						{
							PlayerUpdateData update = data[i];
							IPlayer player = GetPlayer(update.playerId);
							if (player == null || update.timestamp <= player.sync.last.timestamp)
							{
								continue;
							}

							if (!player.active)
							{
								player.active = true;
								player.sync.Warp(update.position);
							}

							player.lastUpdate = Time.timeSinceLevelLoad;
							player.sync.HandlePositionUpdate(update);
						}
						break;
					}

				case MessageType.PointUpdate:
					{
						var data = ((PointUpdateMessage)message).data;
						var points = PointManager.instance;
						for (int i = 0; i < data.Count; i++)
						{
							PointData point = data[i];
							if (points.GetPointAtExact(point.position))
							{
								continue;
							}

							if (point.type == PointType.Basic)
							{
								points.SpawnBasicPoint(point.position);
							}
							else
							{
								points.SpawnDeathPoint(point.type, point.position, 0);
							}
						}
						break;
					}

				case MessageType.PowerUpdate:
					{
						var data = ((PowerUpdateMessage)message).data;
						var powers = PowerManager.instance;
						for (int i = 0; i < data.Count; i++)
						{
							PowerData update = data[i];
							PowerComponent power;
							if (!powers.powers.TryGetValue(update.position, out power))
							{
								power = powers.Spawn(update.type, update.position);
							}

							power.SetLifeLeft(update.lifeLeft);
						}
						break;
					}

				case MessageType.PowerEaten:
					{
						var msg = (PowerEatenMessage)message;
						IPlayer player = GetPlayer(msg.playerId);
						PowerComponent component;
						if (player == null || !PowerManager.instance.powers.TryGetValue(msg.position, out component))
						{
							break;
						}

						IPower power = component.power;
						component.OnPickUp(player);

						if (player.isLocal)
						{
							PowersUIController.instance.AddPower(power);
							GameFeedbackUI.ShowPowerEaten(power.type.ToString());
						}
						break;
					}

				case MessageType.PlayerStartDash:
				case MessageType.PlayerStopDash:
					{
						IPlayer player = GetPlayer(((PlayerIdMessageBase)message).playerId);
						if (player == null)
						{
							break;
						}

						bool start = message.type == MessageType.PlayerStartDash;
						player.OnDash(start);

						// a default dash speeds up on press, a spring dash on release
						if (start == (player.dashMode == DashMode.Default))
						{
							ParticleManager.instance.SpawnParticleSystem(ParticleSystemType.DashTrail, player.gameObject);
						}
						break;
					}

				case MessageType.HighestScoreUpdate:
					{
						var msg = (HighestScoreUpdateMessage)message;
						StatsTextUIController.instance.UpdateHighestScorer(msg.playerName, msg.playerPoints);
						break;
					}

				case MessageType.ScoreboardUpdate:
					{
						ScoreboardUIController.instance.HandleUpdate((ScoreboardUpdateMessage)message);
						break;
					}

				case MessageType.MinimapUpdate:
					{
						MinimapUIController.instance.HandleMinimapUpdate((MinimapUpdateMessage)message);
						break;
					}

				case MessageType.PlayerEaten:
					{
						var msg = (PlayerEatenMessage)message;
						IPlayer player = GetPlayer(msg.playerId);
						if (player == null)
						{
							break;
						}

						player.SetIsDead();
						player.Eaten(msg.position, msg.eatenType);
						ParticleManager.instance.SpawnParticleSystem(ParticleSystemType.DeathSplash, msg.position);

						if (player.isLocal)
						{
							EndGameUIController.instance.Show(msg.killCount, msg.eatenType);
							MobileAds.ShowAd();
						}
						else if (msg.eatenType == EatenType.Player && IsNearestLivingPlayer(localPlayer, msg.position))
						{
							GameFeedbackUI.ShowKill();
						}
						break;
					}

				case MessageType.PlayerDisconnectPack:
					{
						var ids = ((PlayerDisconnectPackMessage)message).data;
						for (int i = 0; i < ids.Count; i++)
						{
							IPlayer player = GetPlayer(ids[i]);
							if (player != null)
							{
								RemovePlayer(player);
							}
						}
						break;
					}
			}
		}

		// The message does not name the eater: the living player nearest to the eaten one is taken for it.
		private bool IsNearestLivingPlayer(IPlayer player, Vector2 position)
		{
			if (player == null || player.isDead)
			{
				return false;
			}

			float distance = (player.position - position).sqrMagnitude;
			foreach (IPlayer other in _players.Values)
			{
				if (other.active && !other.isDead && (other.position - position).sqrMagnitude < distance)
				{
					return false;
				}
			}

			return true;
		}

		// The local player is not pooled: it came from its own prefab.
		protected override void ResetPlayers()
		{
			if (localPlayer != null)
			{
				_players.Remove(localPlayer.playerId);
				Destroy(localPlayer.gameObject);
				localPlayer = null;
			}

			base.ResetPlayers();
		}
	}
}
