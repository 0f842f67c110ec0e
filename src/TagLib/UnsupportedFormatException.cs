using System;
using System.Runtime.Serialization;

namespace TagLib {
	/// <summary>
	///    This class extends <see cref="Exception" /> to provide an
	///    exception using when a provided file describes an
	///    unsupported format.
	/// </summary>
	[Serializable]
	public class UnsupportedFormatException : Exception
	{
		#region Constructors
		
		/// <summary>
		///    Constructs and initializes a new instance of
		///    UnsupportedFormatException using a specified message.
		/// </summary>
		/// <param name="message">
		///    A <see cref="string" /> containing the message to
		///    display with the exception.
		/// </param>
		public UnsupportedFormatException (string message)
		                                  : base (message)
		{
		}

		/// <summary>
		///    Constructs and initializes a new instance of
		///    UnsupportedFormatException.
		/// </summary>
		public UnsupportedFormatException ()
		{
		}

		/// <summary>
		///    Constructs and initializes a new instance of
		///    UnsupportedFormatException using a specified message
		///    and a specific inner exception.
		/// </summary>
		/// <param name="message">
		///    A <see cref="string" /> containing the message to
		///    display with the exception.
		/// </param>
		/// <param name="innerException">
		///    A <see cref="Exception" /> containing the inner
		///    exception.
		/// </param>
		public UnsupportedFormatException (string message,
		                                   Exception innerException)
		                                  : base (message, innerException)
		{
		}

		/// <summary>
		///    Constructs and initializes a new instance of
		///    UnsupportedFormatException using serialization
		///    paramaters.
		/// </summary>
		/// <param name="info">
		///    A <see cref="SerializationInfo" /> object containing
		///    the information required to serialize the new
		///    instance.
		/// </param>
		/// <param name="context">
		///    A <see cref="StreamingContext" /> structure containing
		///    the source and destination of the serialized stream
		///    associated with the new instance.
		/// </param>
		protected UnsupportedFormatException (
			SerializationInfo info,
			StreamingContext context)
			: base (info, context)
		{
		}
		#endregion
	}
}
