/*
 * Holds one turn input with a shadow position and timing bytes, pooled through a shared static
 * SpawnPool, and appends commands to a NetStream singly or as a counted list.
 */
using System;
using System.Collections.Generic;
using Ralradex.Core;

namespace Ralradex.Snake
{
	public class UserCommand
	{
		private static SpawnPool<UserCommand> _spawnPool = new SpawnPool<UserCommand>();
		private float _shadowPositionX = 0;
		private float _shadowPositionY = 0;

		public SnakeDirection turnDirection = SnakeDirection.None;

		public float shadowPositionX
		{
			get
			{
				return _shadowPositionX;
			}
			set
			{
				_shadowPositionX = value;
			}
		}

		public float shadowPositionY
		{
			get
			{
				return _shadowPositionY;
			}
			set
			{
				_shadowPositionY = value;
			}
		}

		public static SpawnPool<UserCommand> spawnPool
		{
			get { return _spawnPool; }
		}

		public byte delayMS = 0;
		public byte lengthMS = 0;

		public UserCommand ()
		{
		}

		public void Serialize(NetStream writeStream)
		{
			writeStream.Append(shadowPositionX);
			writeStream.Append(shadowPositionY);
			writeStream.Append((byte)turnDirection);
		}

		public static void Serialize(List<UserCommand> commands, NetStream writeStream)
		{
			writeStream.Append((byte)commands.Count);

			foreach (var command in commands)
			{
				// Whether a delay byte is written depends on the stream's size: appending two
				// commands to an empty stream gives [2, dir, length, delay, dir, length], while a
				// stream already holding values before the call gets a delay for the first command
				// too.
				if (writeStream.Count > 1)
				{
					writeStream.Append(command.delayMS);
				}
				// Skip executing time, delay from previous command is applied
				writeStream.Append((byte)command.turnDirection);
				writeStream.Append(command.lengthMS);
			}
		}
	}
}
