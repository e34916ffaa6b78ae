/*
 * Contract for sources raising a nullable frame event that carries a byte array and two integers.
 */
using System;

namespace Ozeki;

public interface IOzJPEGStreamSource
{
	event EventHandler<OzEventArgs<byte[], int, int>>? OnFrameReceived;
}
