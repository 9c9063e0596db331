/*
 * A fixed 65536-byte ring buffer: AddRange writes at the tail, Read consumes from the head, and
 * PreviewRead reads without consuming.
 */
using System;

public class CircularBuffer
{
	private const Int32 BUFFER_SIZE = 65536;
	private readonly byte[] _circularBuffer = new byte[BUFFER_SIZE];
	private readonly byte[] _resultBuffer = new byte[BUFFER_SIZE];
	private Int32 _headIndex;
	private Int32 _tailIndex;

	/// <summary>
	/// Counts the bytes between head and tail, and equal indexes mean empty. For example, head
	/// 65530 and tail 4 give 65536 - 65530 + 4 = 10.
	/// </summary>
	public Int32 Size
	{
		get
		{
			if (_headIndex < _tailIndex)
			{
				return _tailIndex - _headIndex;
			}

			if (_headIndex == _tailIndex)
			{
				return 0;
			}

			return _circularBuffer.Length - _headIndex + _tailIndex;
		}
	}

	public byte[] PreviewRead(Int32 size)
	{
		var headIndex = _headIndex;
		var result = Read(size);
		_headIndex = headIndex;

		return result;
	}

	/// <summary>
	/// Copies into one shared result array and returns it whole; only its first size bytes belong
	/// to this read, and the next Read or PreviewRead overwrites them.
	/// </summary>
	public byte[] Read(Int32 size)
	{
		var i = 0;

		if (size > Size)
		{
			throw new ArgumentOutOfRangeException("size");
		}

		for (; size > 0; size--)
		{
			_resultBuffer[i] = _circularBuffer[_headIndex];
			_headIndex = (_headIndex + 1) % _circularBuffer.Length;
			i++;
		}

		return _resultBuffer;
	}

	public void AddRange(byte[] data, Int32 length)
	{
		var i = 0;

		while (i < length)
		{
			_circularBuffer[_tailIndex % _circularBuffer.Length] = data[i];
			i++;
			_tailIndex = (_tailIndex + 1) % _circularBuffer.Length;
		}
	}
}
