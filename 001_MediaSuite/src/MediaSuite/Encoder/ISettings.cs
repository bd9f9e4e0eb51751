namespace MediaSuite.Encoder
	{
	/// <summary>
	/// Implementers supply the stream callbacks. The capability flags have setters, so they are
	/// stored values that need not match BaseStream's own CanRead, CanWrite and CanSeek.
	/// </summary>
	public interface ISettings
		{
		/// <summary>
		/// read()/write() callback buffer
		/// </summary>
		byte[] MarshalDataBuffer { get; set; }

		/// <summary>
		/// Base Stream to read from or write to
		/// </summary>
		System.IO.Stream BaseStream { get; set; }

		/// <summary>
		/// open the Base Stream
		/// </summary>
		bool Open();

		/// <summary>
		/// close the Base Stream
		/// </summary>
		bool Close();

		/// <summary>
		/// read() implimentation
		/// </summary>
		int Read(byte[] buf, int size);

		/// <summary>
		/// write() implimentation
		/// </summary>
		int Write(byte[] buf, int size);

		/// <summary>
		/// Flag if Base Stream supports reading
		/// </summary>
		bool CanRead
			{ get; set; }

		/// <summary>
		/// Flag if Base Stream supports writing
		/// </summary>
		bool CanWrite
			{ get; set; }

		/// <summary>
		/// Flag if Base Stream supports seeking
		/// </summary>
		bool CanSeek
			{ get; set; }

		/// <summary>
		/// seek() implimentation
		/// </summary>
		long Seek(long pos, int whence);
		}
	}
