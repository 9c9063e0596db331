/*
 * Reassembles length-prefixed messages from bytes that arrive in arbitrary chunks. ContinueRead
 * appends each chunk to a circular buffer and loops: it parses a header once enough bytes exist,
 * then waits until the whole body is buffered. It decompresses the body when the header marked it
 * packed, then passes it to the callback. The header fields and _wasHeaderRead persist between
 * calls, so a message may span many chunks and one chunk may hold several messages.
 */
using System;
using System.Net;
using System.Text;
using Compression;
using UI.Screens.Common;

public class MessageReader
{
    private const int MIN_HEADER_SIZE = 4;
    private const int ZIPPED_HEADER_SIZE = 12;

    private bool _isPacked;
    private bool _wasHeaderRead;
    private int _totalMessageLength;
    private int _unpackedMessageLength;
    private readonly CircularBuffer _circularBuffer = new CircularBuffer();
    
    private readonly Action<byte[], int> _onMessageRead;
    
    public MessageReader(Action<byte[], int> onMessageRead)
    {
        _onMessageRead = onMessageRead;
    }

    private bool IsPacked(byte[] buffer, int offset)
    {
        // TryReadHeader passes the preview in the circular buffer's shared 65536-byte result
        // array, so this test passes for every frame and the first 4 bytes are compared.
        if(buffer.Length > MIN_HEADER_SIZE)
        {
            string headerData = Encoding.ASCII.GetString(buffer, offset, MIN_HEADER_SIZE);
            return headerData.Equals("pack");
        }

        return false;
    }

    private int GetTotalMessageLength(byte[] buffer, int offset)
    {
        int length = 0;
        Network.ByteArray.Read(buffer, offset, ref length);
        // HostToNetworkOrder swaps the bytes, which on a little-endian host turns a big-endian
        // field into its value.
        length = IPAddress.HostToNetworkOrder(length);

        return length;
    }

    public void ContinueRead(byte[] receivedData, int receivedLength)
    {
        _circularBuffer.AddRange(receivedData, receivedLength);

        while(true)
        {
            if(!_wasHeaderRead)
            {
                _wasHeaderRead = TryReadHeader();
                if(!_wasHeaderRead)
                {
                    break;
                }
            }

            // A body length of 0 passes at once and yields an empty message.
            if(_circularBuffer.Size >= _totalMessageLength)
            {
                var messageData = _circularBuffer.Read(_totalMessageLength);

                if (_isPacked)
                {
                    messageData = CompressionUtility.DecompressDeflate(messageData, _unpackedMessageLength);
                }

                // For unpacked messages the second argument equals the body length.
                _onMessageRead.SafeInvoke(messageData, _unpackedMessageLength);
                _wasHeaderRead = false;
            }
            else
            {
                break;
            }
        }
    }

    private bool TryReadHeader()
    {
        if(_circularBuffer.Size < MIN_HEADER_SIZE)
        {
            return false;
        }

        var headerData = _circularBuffer.PreviewRead(MIN_HEADER_SIZE);

        _isPacked = IsPacked(headerData, 0);
        int headerSize = _isPacked ? ZIPPED_HEADER_SIZE : MIN_HEADER_SIZE;

        if(_circularBuffer.Size < headerSize)
        {
            return false;
        }

        headerData = _circularBuffer.Read(headerSize);

        if (_isPacked)
        {
            // Packed header: "pack", a big-endian length, then the unpacked size read without the
            // HostToNetworkOrder swap. The length field also counts the 4-byte size field, so a
            // field of 104 means a 100-byte compressed body after the 12-byte header.
            _totalMessageLength = GetTotalMessageLength(headerData, MIN_HEADER_SIZE) - MIN_HEADER_SIZE;
            Network.ByteArray.Read(headerData, 8, ref _unpackedMessageLength);
        }
        else
        {
            _totalMessageLength = _unpackedMessageLength = GetTotalMessageLength(headerData, 0);
        }

        if (_totalMessageLength < 0 || _unpackedMessageLength < 0)
        {
            // The header bytes are already consumed when this throws, and the exception reaches
            // the ContinueRead caller.
            throw new FormatException("Invalid message length in header");
        }

        return true;
    }
}
