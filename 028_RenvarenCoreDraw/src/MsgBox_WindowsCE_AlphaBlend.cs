/*
 * Byte-sized blend constants and a four-byte struct holding blend operation, flags, constant
 * source alpha and alpha format.
 */
namespace Renvaren.CoreDraw
{
    enum BlendOperation : byte
    {
        AC_SRC_OVER = 0x00
    }
	
    enum SourceConstantAlpha : byte
    {
        Transparent = 0,
        Opaque = 255
    }

    enum AlphaFormat : byte
    {
        AC_SRC_ALPHA = 0x01
    }

    /// <summary>
    /// Fields are plain bytes, so the enum values above must be cast to byte when assigned.
    /// </summary>
    struct BlendFunction
    {
        public byte BlendOp;
        public byte BlendFlags;
        public byte SourceConstantAlpha;
        public byte AlphaFormat;
    }
}
