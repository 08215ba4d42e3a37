namespace Renvaren.Controls.CommonControls
{
	/// <summary>
	/// Each enum is byte-backed so a member can be cast straight into the matching byte field of
	/// BlendFunction.
	/// </summary>
	enum AlphaFormat : byte
	{
		/// <summary>
		/// With premultiplied alpha, a pixel of red 255 at alpha 128 must be stored as red 128,
		/// since 255 * 128 / 255 = 128.
		/// </summary>
		AC_SRC_ALPHA = 0x01,  // This flag is set when the bitmap has an Alpha channel (that is, per-pixel alpha). Note that the APIs use premultiplied alpha, which means that the red, green and blue channel values in the bitmap must be premultiplied with the alpha channel value. For example, if the alpha channel value is x, the red, green and blue channels must be multiplied by x and divided by 0xff prior to the call.
	}

	enum BlendFlags : byte
	{
		Zero = 0   //The only valid value for BlendFlags currently is 0.
	}

	enum BlendOperation : byte
	{		
		AC_SRC_OVER = 0x00 //The only BlendOp supported in Windows 2000 is AC_SRC_OVER. Currently defines the blend operation. The source and destination bitmaps are blended by using appropriate alpha values.  
	}

	/// <summary>
	/// This value applies to the whole image on top of any per-pixel alpha.
	/// </summary>
	enum SourceConstantAlpha : byte
	{
		Transparent = 0x00,//the effect of SourceConstantAlpha is equivalent to a 1-bit alpha threshold where the alpha value is 0
		Opaque = 0xff     //the effect of SourceConstantAlpha is equivalent to a static image where the alpha value is presumed to be 255 at all pixels.
	}

	/// <summary>
	/// Field order and byte size give the four-byte native blend record layout, so reordering or
	/// widening a field shifts every value the system reads.
	/// </summary>
	struct BlendFunction
	{
		public byte BlendOp; //Currently defines the blend operation. The source and destination bitmaps are blended by using appropriate alpha values. The only BlendOp supported in Windows 2000 is AC_SRC_OVER.
		public byte BlendFlags;//Not implemented in Windows 2000.Used for alpha channel. Must be 0.
		public byte SourceConstantAlpha;//Currently, only values of 0 and 255 are supported. alpha=0 <=> transparent, alpha>0 <=> opaque
		public byte AlphaFormat;//Used for alpha channel.
	}
}
