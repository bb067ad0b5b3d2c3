/*
 * Compresses per-frame turn input into a list of run-length commands. Each command holds a
 * direction, a delay in milliseconds since the previous run last grew, and how long the direction
 * was held. Update is called every frame, SerializeCommands writes the list, and FlushCommands
 * returns the commands to the shared pool and starts over. SendCommandToServer is separate and
 * sends one pooled command carrying a shadow position.
 */
using System.Collections.Generic;
using Ralradex.Snake;
using UnityEngine;

public class UserCommandMgr
{
	private List<UserCommand> mCommands = new List<UserCommand>();
	private float mLastCommandUpdateTime = 0;
	private bool mLastCommandEnded = true;

	public UserCommandMgr()
	{
		
	}

	public void Update(SnakeDirection turnDirection)
	{
		// Boost counts as no turn: it closes any open run without starting a new one.
		if (turnDirection == SnakeDirection.None || turnDirection == SnakeDirection.Boost)
		{
			if (!mLastCommandEnded)
			{
				EndCommand();
			}
			return;
		}

		if (mLastCommandEnded)
		{
			AddNewCommand(turnDirection);
		}
		else 
		{
			var lastCommand = mCommands[mCommands.Count - 1];
			if (lastCommand.turnDirection == turnDirection)
			{
				// Extends the open run by this frame's time, so a 0.016 s frame adds 16. It also
				// marks the moment used for the next run's delay.
				lastCommand.lengthMS += (byte)(Time.deltaTime * 1000);
				mLastCommandUpdateTime = Time.time;
			}
			else 
			{
				EndCommand();
				AddNewCommand(turnDirection);
			}
		}
	}

	public void FlushCommands()
	{
		foreach (var command in mCommands)
		{
			UserCommand.spawnPool.Release(command);
		}

		mCommands.Clear();
		mLastCommandEnded = true;
	}

	public void SerializeCommands(NetStream writeStream)
	{
		if (mCommands.Count > 0)
		{
			UserCommand.Serialize(mCommands, writeStream);
		}
	}

	private void AddNewCommand(SnakeDirection turnDirection)
	{
		var command = UserCommand.spawnPool.Spawn();
		// The first command in the list gets no delay. Otherwise, a last growth at 2.00 s and a
		// new turn at 2.12 s give a delay of 120.
		command.delayMS = (byte)(mCommands.Count == 0? 0 : (Time.time - mLastCommandUpdateTime) * 1000);
		command.lengthMS = 0;
		command.turnDirection = turnDirection;
		mCommands.Add(command);
		mLastCommandEnded = false;
		mLastCommandUpdateTime = Time.time;
	}

	private void EndCommand()
	{
		mLastCommandEnded = true;
	}

	public void SendCommandToServer(NetStream writeStream, Vector3 shadowPosition, SnakeDirection moveDirection)
	{
		var command = UserCommand.spawnPool.Spawn();
		command.shadowPositionX = shadowPosition.x;
		command.shadowPositionY = shadowPosition.z;
		command.turnDirection = moveDirection;
		command.Serialize(writeStream);
		UserCommand.spawnPool.Release(command);
	}
}
