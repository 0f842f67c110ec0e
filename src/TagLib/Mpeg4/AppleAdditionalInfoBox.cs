namespace TagLib.Mpeg4 {
	/// <summary>
	///    This class extends <see cref="FullBox" /> to provide an additional-information box
	/// </summary>
    /// <remarks>
    ///    TSSE box content is used to detect which application encoded the media 
    /// </remarks>
	public class AppleAdditionalInfoBox : FullBox
	{
		#region Private Fields
		
		/// <summary>
		///    Contains the data value.
		/// </summary>
		private ByteVector data = new ByteVector ();
		#endregion
		
		#region Constructors
		
		/// <summary>
		///    Constructs and initializes a new instance of <see
		///    cref="AppleAdditionalInfoBox" /> by reading its contents
		///    from a specified file.
		/// </summary>
		/// <param name="header">
		///    The <see cref="BoxHeader" /> object containing the
		///    header data for the current box.
		/// </param>
		/// <param name="file">
		///    The <see cref="File" /> containing the current box.
		/// </param>
		/// <param name="handler">
		///    The <see cref="IsoHandlerBox" /> that applies to the
		///    current box.
		/// </param>
		public AppleAdditionalInfoBox (BoxHeader header, File file, IsoHandlerBox handler)
		                 : base (header, file, handler)
		{
			// Reads the rest of the box after the header and version/flags, so Data excludes both,
			// as the Data remarks state.
			Data = file.ReadBlock (DataSize);
		}

		/// <summary>
		///    Constructs and initializes a new instance of <see
		///    cref="AppleAdditionalInfoBox" /> for a specified header and box data.
		/// </summary>
		/// <param name="header">
		///    A <see cref="ByteVector" /> object containing the
		///    type of the box.
		/// </param>
		/// <param name="version">
		///    A <see cref="byte" /> value specifying the version of
		///    the new box.
		/// </param>
		/// <param name="flags">
		///    A <see cref="uint" /> value specifying the flags for
		///    the new box.
		/// </param>
		public AppleAdditionalInfoBox (ByteVector header, byte version,
		                 uint flags)
		   : base (header, version, flags)
		{
		}
		#endregion
		
		#region Public Properties
		
		/// <summary>
		///    Gets and sets the data contained in the current
		///    instance.
		/// </summary>
		/// <value>
		///    A <see cref="ByteVector" /> object containing the
		///    contents of the current box.
		/// </value>
		/// <remarks>
		///    The <see cref="ByteVector" /> object will not contain
		///    the header or version/flags data.
		/// </remarks>
		public override ByteVector Data {
			get {return data;}
			// Assigning null stores an empty ByteVector instead, so Text never receives null from
			// a set value.
			set {data = value != null ? value : new ByteVector ();}
		}
		
		/// <summary>
		///    Gets and sets the content of the current instance
		///    as Latin-1 text.
		/// </summary>
		/// <value>
		///    A <see cref="string" /> containing the text of the
		///    current instance.
		/// </value>
		public string Text
        {
			// Latin-1 maps one byte to one character in U+0000–U+00FF. Characters outside that
			// range cannot survive a set followed by a get.
			get {return Data.ToString(StringType.Latin1);}
            set {Data = ByteVector.FromString(value,StringType.Latin1);}
		}
		#endregion
	}
}
