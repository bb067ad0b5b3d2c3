/*
 * Acts either as a write buffer of boxed values or as a cursor over a received object array.
 * BeginRead and BeginWrite switch modes by nulling the other buffer, and one of them must run
 * before any other call.
 */
using System.Collections.Generic;

namespace Ralradex.Snake
{
	public class NetStream
	{
		// Writing
		private List<object> writeBuffer;

		// Reading
		private object[] readBuffer = null;

		private int currentIndex = 0;

		// Common

		public NetStream()
		{
		}

		public void BeginRead(object[] _buffer)
		{
			readBuffer = _buffer;
			currentIndex = 0;

			writeBuffer = null;
		}

		public void BeginWrite()
		{
			if (writeBuffer == null)
			{
				writeBuffer = new List<object>();
			}
			else
			{
				writeBuffer.Clear();
			}

			currentIndex = -1;
			readBuffer = null;
		}

		public object[] ToArray()
		{
			return writeBuffer.ToArray();
		}

		public object ReadNext()
		{
			// Returns the item at the cursor, then advances it; with 3 items and the cursor at 1,
			// RemainingCount drops from 2 to 1.
			return readBuffer[currentIndex++];
		}

		public object PeekNext()
		{
			return readBuffer[currentIndex];
		}

		public void Skip(int count)
		{
			currentIndex += count;
		}

		public int RemainingCount()
		{
			return readBuffer.Length - currentIndex;
		}

		public int Count
		{
			get
			{
				if (writeBuffer != null)
				{
					return writeBuffer.Count;
				}
				return readBuffer.Length;
			}
		}

		public void Append(int value)
		{
			writeBuffer.Add(value);
		}

		public void Append(float value)
		{
			writeBuffer.Add(value);
		}

		public void Append(byte value)
		{
			writeBuffer.Add(value);
		}
	}
}
