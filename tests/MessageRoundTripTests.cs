/*
 * Round-trips every message type by serializing it, keeping only the bytes the size calculation
 * claims, and reading it back through the pool. Every public property and field must then compare
 * equal. Packed builds the messages a pack can carry and Single those sent alone. Both pass
 * through Wire, which also checks that the serializer wrote exactly the computed size. The pack
 * tests add messages in reverse, merge data of one type and compare count, order and contents.
 * They also check that a pack filled with player updates refuses more while staying inside one
 * packet.
 */
using System.Collections.Generic;
using System.Linq;
using Common;
using UnityEngine;
using Xunit;

namespace Tests
{
    // Every message in Common through the server's packing (ClientPackMessage.AddMessage / AddData, as MessageHandler
    // packs them, and Serialize) and back through the client's unpacking (MessagePool.Get). Values are exact in halves.
    public sealed class MessageRoundTripTests
    {
        static readonly Vector2 At = new Vector2(12.5f, -3.25f);
        /// <summary>
        /// Non-ASCII and combining characters exercise the name's string encoding beyond plain
        /// ASCII.
        /// </summary>
        const string Name = "Jürgen ( ͡° ͜ʖ ͡°)";

        static PackedDataMessage[] Packed()
        {
            var minimap = new MinimapUpdateMessage();
            // Setting only the first and last cells shows that both ends of the cells array
            // survive, with 0x81 carrying its top bit.
            minimap.cells[0] = 0x81;
            minimap.cells[minimap.cells.Length - 1] = 7;
            return new PackedDataMessage[]
            {
                new PlayerConnectMessage { playerId = 3, playerColor = ((byte)5).GetColor(), playerPosition = At, skinType = SkinType.Italy, dashMode = DashMode.SpringDash, playerName = Name },
                new PlayerStartMessage { playerId = 4, playerColor = ((byte)2).GetColor(), position = At },
                new PowerUpdateMessage { data = new List<PowerData> { new PowerData { type = PowerType.Ghost, position = At, lifeLeft = 7.5f } } },
                new PointUpdateMessage { data = new List<PointData> { new PointData { type = PointType.DeathLarge, position = At } } },
                new PlayerUpdateMessage { data = new List<PlayerUpdateData> { new PlayerUpdateData { playerId = 9, rotation = 200, points = 60000, position = At, velocity = -At, timestamp = 1234.567f } } },
                new PowerEatenMessage { playerId = 5, position = At },
                new PlayerStartDashMessage { playerId = 6 },
                new PlayerStopDashMessage { playerId = 7 },
                new HighestScoreUpdateMessage { playerName = Name, playerPoints = 65000 },
                new ScoreboardUpdateMessage { playerCount = 2, items = new List<ScoreboardItem> { new ScoreboardItem(1, 500), new ScoreboardItem(2, 40000) } },
                minimap,
                new PlayerEatenMessage { playerId = 8, position = At, killCount = 300, eatenType = EatenType.Obstacle },
                new PlayerDisconnectPackMessage { data = new List<byte> { 1, 254 } },
            };
        }

        static DataMessage[] Single()
        {
            return new DataMessage[]
            {
                new TimestampMessage { clientTime = 1.25f, serverTime = 98765.4321f },
                new ServerShutdownMessage(),
                new PlayerNameMessage { skinType = SkinType.Brazil, dashMode = DashMode.SpringDash, playerName = Name },
                new PlayerDisconnectMessage(),
                new PlayerRotationMessage { rotation = 191 },
                new PlayerMouseDownMessage(),
                new PlayerMouseUpMessage(),
            };
        }

        // As the server sends: the buffer's first GetTotalByteSize() bytes, which must be all it wrote.
        static byte[] Wire(DataMessage message)
        {
            var buffer = message.Serialize();
            // The serializer's write position after Serialize must equal the computed size, so
            // nothing is written past it or short of it.
            Assert.Equal(NetSerializer.instance.currentIndex, message.GetTotalByteSize());
            return buffer.Take(message.GetTotalByteSize()).ToArray();
        }

        static void AssertSame(object expected, object actual)
        {
            Assert.Equal(expected.GetType(), actual.GetType());
            // Indexers are skipped, since reading them would need arguments.
            foreach (var property in expected.GetType().GetProperties().Where(p => p.GetIndexParameters().Length == 0))
                Assert.Equal(property.GetValue(expected), property.GetValue(actual));
            foreach (var field in expected.GetType().GetFields())
                Assert.Equal(field.GetValue(expected), field.GetValue(actual));
        }

        [Fact]
        public void EveryMessageComesBackEqual()
        {
            foreach (var message in Single().Concat(Packed()))
                AssertSame(message, MessagePool.Get(message.GetType(), NetDeserializerPool.Get(Wire(message)), 0));
        }

        [Fact]
        public void PacksCarrySeveralMessagesBackEqual()
        {
            foreach (var pack in new ClientPackMessage[] { new ClientPackMessage(), new SequencedClientPackMessage() })
            {
                // Adding in reverse makes the order check mean something, since back.messages must
                // follow the adding order.
                foreach (var message in Packed().Reverse())
                    Assert.True(pack.AddMessage(message));
                // AddData joins data of one type into one message, as MessageHandler's AddData does.
                Assert.True(pack.AddData<PointUpdateMessage, PointData>(new PointData { type = PointType.Basic, position = -At }, 5, MessageType.PointUpdate));
                Assert.True(pack.AddData<PlayerDisconnectPackMessage, byte>(77, 1, MessageType.PlayerDisconnectPack));

                var wire = Wire(pack);
                // The read-back type must match the pack's own, since the sequenced pack is a
                // different type.
                var back = pack is SequencedClientPackMessage ? MessagePool.Get<SequencedClientPackMessage>(wire) : MessagePool.Get<ClientPackMessage>(wire);
                Assert.Equal(pack.type, back.type);
                Assert.Equal(pack.messages.Count, back.messages.Count);
                for (int i = 0; i < pack.messages.Count; i++)
                    AssertSame(pack.messages[i], back.messages[i]);
                Assert.Equal(2, back.messages.OfType<PointUpdateMessage>().Single().data.Count);
            }
            MessagePool.Return(new ClientPackMessage()); // one that never held a message goes back too
        }

        [Fact]
        public void FullPackRefusesMoreAndStaysWithinAPacket()
        {
            var pack = new ClientPackMessage();
            int added = 0;
            // Player updates with rising ids are added until AddData returns false, which marks
            // the pack as full.
            while (pack.AddData<PlayerUpdateMessage, PlayerUpdateData>(new PlayerUpdateData { playerId = (byte)added, position = At }, PlayerUpdateMessage.playerByteSize, MessageType.PlayerUpdate))
                added++;
            var wire = Wire(pack);
            Assert.InRange(wire.Length, 1300, 1400); // NetworkBase's packet size
            var back = (PlayerUpdateMessage)MessagePool.Get<ClientPackMessage>(wire).messages.Single();
            // Every id from 0 to added - 1 comes back in order, so none was lost or reordered, and
            // the refused update left no trace.
            Assert.Equal(Enumerable.Range(0, added).Select(i => (byte)i), back.data.Select(d => d.playerId));
        }
    }
}
