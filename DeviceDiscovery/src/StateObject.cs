using System.Net.Sockets;
using System.Text;

namespace Device_Discovery
{
	public class StateObject
	{
		#region Atributes

		// Client  socket.
		public Socket workSocket = null;

		// Size of receive buffer.
		public const int BufferSize = 512;

		// Receive buffer.
		public byte[] buffer = new byte[BufferSize];

		// Received data string.
		public StringBuilder sb = new StringBuilder();

		#endregion 
	}
}
