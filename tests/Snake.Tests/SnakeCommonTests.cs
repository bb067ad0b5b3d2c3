using System.Collections.Generic;
using Ralradex.Core;
using Ralradex.Snake;
using Xunit;

namespace Snake.Tests
{
	public class SnakeCommonTests
	{
		[Fact]
		public void NetStreamRoundTripKeepsOrderAndCounts()
		{
			var stream = new NetStream();
			stream.BeginWrite();
			stream.Append(7);
			stream.Append(1.5f);
			stream.Append((byte)3);
			Assert.Equal(3, stream.Count);

			var read = new NetStream();
			read.BeginRead(stream.ToArray());
			Assert.Equal(7, read.ReadNext());
			Assert.Equal(1.5f, read.PeekNext());
			Assert.Equal(2, read.RemainingCount());
			read.Skip(1);
			Assert.Equal((byte)3, read.ReadNext());
			Assert.Equal(0, read.RemainingCount());

			stream.BeginWrite();
			Assert.Equal(0, stream.Count);
		}

		[Fact]
		public void UserCommandSerializesOneCommandAndAList()
		{
			var stream = new NetStream();
			stream.BeginWrite();
			var command = new UserCommand { shadowPositionX = 2f, shadowPositionY = -1f, turnDirection = SnakeDirection.Left };
			command.Serialize(stream);
			Assert.Equal(new object[] { 2f, -1f, (byte)SnakeDirection.Left }, stream.ToArray());

			var first = new UserCommand { turnDirection = SnakeDirection.Up, delayMS = 9, lengthMS = 20 };
			var second = new UserCommand { turnDirection = SnakeDirection.Right, delayMS = 30, lengthMS = 40 };
			stream.BeginWrite();
			UserCommand.Serialize(new List<UserCommand> { first, second }, stream);
			// The first command carries no delay; each later one its delay from the previous.
			Assert.Equal(new object[] { (byte)2, (byte)SnakeDirection.Up, (byte)20, (byte)30, (byte)SnakeDirection.Right, (byte)40 }, stream.ToArray());
		}

		[Fact]
		public void ToSnakeDirectionMapsAxesAndRefusesDiagonals()
		{
			Assert.Equal(SnakeDirection.Up, SnakeCommonUtil.ToSnakeDirection(0f, 1f));
			Assert.Equal(SnakeDirection.Right, SnakeCommonUtil.ToSnakeDirection(1f, 0f));
			Assert.Equal(SnakeDirection.Down, SnakeCommonUtil.ToSnakeDirection(0f, -1f));
			Assert.Equal(SnakeDirection.Left, SnakeCommonUtil.ToSnakeDirection(-1f, 0f));
			Assert.Equal(SnakeDirection.None, SnakeCommonUtil.ToSnakeDirection(0.7f, 0.7f));
		}

		[Fact]
		public void PoolsHandBackReleasedInstances()
		{
			var spawnPool = new SpawnPool<UserCommand>();
			var made = spawnPool.Spawn();
			Assert.NotNull(made);
			spawnPool.Release(made);
			Assert.Same(made, spawnPool.Spawn());
			Assert.NotSame(made, spawnPool.Spawn());

			var objectPool = new ObjectPool<string>();
			Assert.Null(objectPool.GetNew());
			objectPool.Release("a");
			Assert.Equal("a", objectPool.GetNew());
			Assert.Null(objectPool.GetNew());
		}
	}
}
