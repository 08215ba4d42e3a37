/*
 * Shared drawing enums. Alignment values are built from edge bits. TopRight is 9, which is North 8
 * plus East 1, and MiddleCenter is 0 because no edge bit is set. AlignmentDefault repeats those
 * values and adds -1 for an unset choice.
 */
using System;
using System.Drawing;
using System.Drawing.Design;
using System.ComponentModel;
namespace Renvaren.Drawing
{
	public enum Alignment
	{
		MiddleCenter = 0,
		MiddleRight = 1,
		MiddleLeft = 2,
		BottomCenter = 4,
		BottomRight = 5,
		BottomLeft = 6,
		TopCenter = 8,
		TopRight = 9,
		TopLeft = 10,
		// Edge names for the bits the values above are made of; TransparentLabel combines them.
		None = 0,
		East = 1,
		West = 2,
		South = 4,
		North = 8
	}

	public enum AlignmentDefault
	{
		/// <summary>
		/// Negative so it cannot collide with any combination of edge bits.
		/// </summary>
		Default = -1,
		MiddleCenter = 0,
		MiddleRight = 1,
		MiddleLeft = 2,
		BottomCenter = 4,
		BottomRight = 5,
		BottomLeft = 6,
		TopCenter = 8,
		TopRight = 9,
		TopLeft = 10
	}


	/// <summary>
	/// Bit flags, so options combine; NoWrap plus SingleLine, for example, is 66.
	/// </summary>
	[Flags]
	public enum DrawStringOptions
	{
		None = 0,
		NoClip = 1,
		NoWrap = 2,
		RightToLeft = 4,

		DrawEllipsis = 8,
		RestrictSelectedTextToStart = 16,
		EnsureEllipsis = 32,
		SingleLine = 64,
		NoCropOut = 128,
		IncludeTrailingSpaces = 256,
		NoSolidWrap = 512,
	}

	public enum FillDirection
	{
		Horizontal,
		Vertical,
		None,
		/// <summary>
		/// Alias with the same value as Vertical, so both names compare equal.
		/// </summary>
		TopToBottom = Vertical
	}

	public interface IDrawBackground
	{
		void DrawBackground(Graphics gr, Rectangle rect);
		event EventHandler BackgroundInvalidated;
	}


	public enum ImageFormatEx : int
	{
		Bmp,
		Png,
		Jpeg,
		Gif
	}

	public enum PixelFormatEx
	{
		Format16bppRgb555 = 0x021005,
		Format16bppRgb565 = 0x021006,
		Format24bppRgb = 0x021808,
		Format32bppRgb = 0x022009,
		Format32bppArgb = 0x26200A,
	}

	/// <summary>
	/// Numbering starts at the bottom-right and runs clockwise, so it does not follow declaration
	/// order.
	/// </summary>
	public enum RegionQuadrant : int
	{
		TopLeft = 2,
		TopRight = 3,
		BottomRight = 0,
		BottomLeft = 1
	}
	
	/// <summary>
	/// The editor attribute gives the property grid a corner picker for these flags.
	/// </summary>
	[Editor(typeof(Renvaren.Drawing.Design.RoundedCornerEditor), typeof(UITypeEditor))]
	[Flags]
	public enum RoundedCornerStyles
	{
		None = 0,
		TopLeft = 1,
		TopRight = 2,
		BottomLeft = 4,
		BottomRight = 8,
		/// <summary>
		/// All is 15, with each of the four corner bits set.
		/// </summary>
		All = TopLeft | TopRight | BottomLeft | BottomRight,
		AllCorners = All,
	}
}
