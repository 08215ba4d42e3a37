using System;
using System.Drawing;
using System.Collections;
using WF = System.Windows.Forms;

namespace Renvaren.Drawing.Imaging
{
	using ScaleFactor = System.Nullable<System.Drawing.SizeF>;

	/// <summary>
	/// Wraps text into measured lines for a rectangle width and draws them aligned, with optional
	/// ellipsis, selection highlight and shadow.
	/// </summary>
	internal static class DrawTextHelper
	{
		/// <summary>
		/// One output line: Index and Length select the substring of the source text, Width is its
		/// measured width in pixels.
		/// </summary>
		public class DrawLineData
		{
			public int Index;
			public int Length;
			public float Width;
			/// <summary>
			/// CutLength starts equal to Length and is raised only when a wrapped line was trimmed
			/// back to a space, so the ellipsis pass can show the longer cut that still fits.
			/// </summary>
			public int CutLength;

			public DrawLineData(int index, int length, float width)
			{
				Index = index;
				Length = length;
				Width = width;
				CutLength = length;
			}
		}

		/// <summary>
		/// Result of a wrap, also used as the cache entry; TextLength, Font, MaxWidth and
		/// RightToLeft form the match key.
		/// </summary>
		public class WrapTextData
		{
			public int TextLength;
			public bool RightToLeft;
			public Font Font;
			public int MaxWidth;

			public float Width;
			public float Height;
			public float LineHeight;

			public DrawLineData[] Lines;

			public WrapTextData(int textLength, Font font, int maxWidth, bool rtl)
			{
				this.TextLength = textLength;
				this.Font = font;
				this.RightToLeft = rtl;
				this.Width = 0;
				this.MaxWidth = maxWidth;
				this.Height = 0;
				this.LineHeight = 0;
				this.Lines = null;
			}
		}

		/// <summary>
		/// Returns an empty result (Lines null) when there is no Graphics or maxWidth is not
		/// positive; otherwise results are cached per text key and reused when length, width, font
		/// and direction match.
		/// </summary>
		public static WrapTextData WrapText(Graphics gr, string text, Font font, int maxWidth, bool rtl, ScaleFactor scaleFactor)
		{
			if (gr == null || maxWidth <= 0)
				return new WrapTextData(string.IsNullOrEmpty(text) ? 0 : text.Length, font, maxWidth, rtl);

			object hashKey = WrapTextCache.GetHashKey(text);

			System.Collections.Generic.List<WrapTextData> lst = (System.Collections.Generic.List<WrapTextData>)WrapTextCache.Cache[hashKey];

			bool changedFont = false;
			Font mfont = font;
			try
			{
				if (scaleFactor != null && scaleFactor != null)
				{
					if (scaleFactor.Value.Height != 1.0)
					{
						// A scale height of 96 keeps the font size, for example 12pt at 144
						// becomes 18pt; the temporary font is disposed in the finally block.
						mfont = new Font(font.Name, font.Size * scaleFactor.Value.Height / 96F, font.Style);
						changedFont = true;
					}
				}

				// Look for matches in cache
				if (lst != null)
					for (int i = lst.Count - 1; i >= 0; i--)
					{
						// A disposed font is treated as hash code 0, and such stale entries are
						// dropped while the list is walked backwards so RemoveAt does not skip
						// items.
						if (lst[i].Font.GetHashCode() == 0)	// font was already disposed
							lst.RemoveAt(i);
						else if (lst[i].TextLength == text.Length && 
								lst[i].MaxWidth == maxWidth && 
								lst[i].Font.Equals(mfont) && 
								lst[i].RightToLeft == rtl
							)
							return lst[i];
					}

				// There are no matches, so analize now
				WrapTextData wtd = new WrapTextData(text.Length, mfont, maxWidth, rtl);

				// Measures the whole text first; if it fits the width, only line feeds need
				// splitting.
				SizeF size = DrawTextHelper.MeasureString(gr, text, mfont);
				float ww = size.Width;

				// text is smaller then rect width
				if (ww <= maxWidth)
				{
					// it doesnt contain 'LF'
					if (text.IndexOf('\n') == -1)
					{
						wtd.Width = ww;
						wtd.Height = size.Height;
						wtd.LineHeight = wtd.Height;
						wtd.Lines = new DrawLineData[1] {new DrawLineData(0, text.Length, ww)};
					}
					else
					{
						// it contains at least one 'LF'
						int tlen = text.Length;
						int lfPos = 0;
						int textStartPos = 0;
						int textLen = 0;

						float singleLineHeight = size.Height;

						ArrayList arrTmp = new ArrayList();

						// time to take off LFs and index every single
						// line
						do
						{
							lfPos = text.IndexOf('\n', textStartPos);
							textLen = lfPos == -1 ?  tlen - textStartPos : (lfPos - textStartPos);

							// check for 'CR'
							if (textLen > 0 && text[textStartPos+textLen-1] == '\r')
								textLen--;

							string tmpText = text.Substring(textStartPos, textLen);

							size = DrawTextHelper.MeasureString(gr, tmpText, mfont);
							float w = size.Width;

							arrTmp.Add(new DrawLineData(textStartPos, textLen, w));

							// recalculate max width
							wtd.Width = (w > wtd.Width) ? w : wtd.Width;

							// go to next
							textStartPos = lfPos + 1;
							// A trailing line feed ends the loop without adding an empty last
							// line.
							if (textStartPos >= tlen) break;

							// there may be a 'CR' character
							if (text[textStartPos] == '\r')
							{
								textStartPos++;
								if (textStartPos >= tlen)
									break;
							}
						}
						while (lfPos > -1);

						// copy data to result
						wtd.Lines = (DrawLineData[])arrTmp.ToArray(typeof(DrawLineData));
						// Here Height is the height of the whole multi-line measure, and
						// LineHeight divides it evenly; for example 60 pixels over 3 lines gives
						// 20 per line.
						wtd.Height = singleLineHeight;
						wtd.LineHeight = singleLineHeight / wtd.Lines.Length;
					}
				}
				else
				{
					// text is longer then rect width

					int tlen = text.Length;
					int lfPos = 0;
					int textStartPos = 0;
					int textLen = tlen;

					float singleLineHeight = size.Height;
					float totalMaxHeight = 0;

					ArrayList tmpRow = new ArrayList();

					// first wrap it so it takes off LFs
					if ((lfPos = text.IndexOf('\n', textStartPos)) == -1)
					{
						totalMaxHeight = size.Height;
						tmpRow.Add(new DrawLineData(0, tlen, size.Width));
					}
					else
					{
						do
						{
							textLen = lfPos - textStartPos;

							// check for 'CR'
							if (textLen > 0 && text[textStartPos+textLen-1] == '\r')
								textLen--;

							string tmpText = text.Substring(textStartPos, textLen);

							// measure the snippet
							size = DrawTextHelper.MeasureString(gr, tmpText, mfont);
							float w = size.Width;
							// Every line gets the tallest snippet height, so Height at the end is
							// that height times the number of lines.
							totalMaxHeight = Math.Max(totalMaxHeight, size.Height);

							// add it to list
							tmpRow.Add(new DrawLineData(textStartPos, textLen, w));

							// go to next
							textStartPos = lfPos + 1;
							if (textStartPos >= tlen)
								break;

							// check for 'CR'
							if (text[textStartPos] == '\r')
							{
								textStartPos++;
								if (textStartPos >= tlen)
									break;
							}
							lfPos = text.IndexOf('\n', textStartPos);
						}
						while (lfPos > -1);

						// The loop stops at the last line feed, so any text after it is added here
						// as the final line.
						if (textStartPos < tlen)
						{
							textLen = tlen - textStartPos;
							string tmpText = text.Substring(textStartPos, textLen);
							// measure the snippet
							size = DrawTextHelper.MeasureString(gr, tmpText, mfont);
							totalMaxHeight = Math.Max(totalMaxHeight, size.Height);
							// add it to list
							tmpRow.Add(new DrawLineData(textStartPos, textLen, size.Width));
						}
					}


					// now, take off extra text
					ArrayList tmp = new ArrayList(2 * tmpRow.Count);
					{
						int tmpRowCount = tmpRow.Count;
						for (int i = 0; i < tmpRowCount; i++)
						{
							DrawLineData dld = (DrawLineData)tmpRow[i];
							float dldWidth = dld.Width;

							// if current line is not wider then max allowed theni dont touch it

							if (dldWidth <= maxWidth)
							{
								tmp.Add(dld);
								wtd.Width = (dldWidth > wtd.Width) ? dldWidth: wtd.Width;
							}
							else
							{
								// current tex line is wider then allowed, so wrap it

								int dldLength = dld.Length;
								// First guess of how many characters fit, assuming even width; for
								// example 40 characters at 200 pixels in a 100-pixel box gives 20.
								int textLength = (int)(dldLength * maxWidth / dldWidth);

								// current line is too narrow and first word don't fit in
								// current display width, so just put first char and... bye
								if (textLength < 1)
								{
									// split at first character (we need to measure advance width ...
									size = DrawTextHelper.MeasureString(gr, text.Substring(dld.Index, 1), mfont);

									// width of first char
									float width = size.Width;

									// add split to item to array
									tmp.Add(new DrawLineData(dld.Index, 1, width));
							
									// check maxWidth against max so far
									wtd.Width = (width > wtd.Width) ? width : wtd.Width;

									// we had to cut a char, so remove char
									if (dldLength > 1)
									{

										// The single leading character moved out, and the rest of
										// the line is measured again and processed on the next
										// pass through i--.
										dld.Index = dld.Index + 1 ;
										dld.Length = dld.Length - 1 ;

										size = DrawTextHelper.MeasureString(gr, text.Substring(dld.Index, dld.Length), mfont);
										dld.Width = size.Width;

										// one step back, so loop repeates for cut text
										// if there is more text for current line
										i--;
									}
								}
								else
								{
									// current line is too long and has to be cut to conform to rules

									// check if it contains spaces
									int sub_pos = (!rtl ? dld.Index : dldLength + dld.Index - textLength);
									// In right-to-left mode the piece is taken from the end of the
									// line, so sub_pos moves while textLength changes.
									size = DrawTextHelper.MeasureString(gr, text.Substring(sub_pos, textLength), mfont);
									float subw = size.Width;

									// no, current line is too long so cut it
									if (subw > maxWidth)
									{
										// Shrinks one character at a time and always keeps at
										// least one character so the wrap makes progress.
										do
										{
											// we can't cut last char so it'll be okay...
											if (textLength <= 1) break;

											// remove another char
											textLength--;
											if (rtl) sub_pos++;

											// remeasure it
											size = DrawTextHelper.MeasureString(gr, text.Substring(sub_pos, textLength), mfont);
											subw = size.Width;
										} 
										while (subw > maxWidth);
									}
									else
									{
										// current line is constrained better, still not fittings though
										// so add one more try
										do
										{
											// we've cutted all text and it fits...
											if (textLength >= (dldLength-1))
												break;

											// try to add another char and test it
											size = DrawTextHelper.MeasureString(gr, text.Substring(sub_pos - (rtl ? 1 : 0), textLength + 1), mfont);
											// in case it did
											if (size.Width > maxWidth) break;

											// add another char and remeasure
											textLength++;
											if (rtl) sub_pos--;
											subw = size.Width;
										}
										while (true);
									}

									// is there a frequent line split char so we're bound
									// to that or is there a long non breaking sentence...
									int finalSubPos = sub_pos + (!rtl ? textLength : 0);
									// Prefers to break at whitespace; in left-to-right mode the
									// space stays on the current line.
									if (Char.IsWhiteSpace(text[finalSubPos]))
									{
										if (!rtl) finalSubPos++;
									}
									else
									{
										// current ending char is not a newline char so look for previous one
										int lastSpace = 0;
										if (!rtl)
											lastSpace = text.LastIndexOfAny(new char[] {' ', '\t'}, finalSubPos - 1, textLength - 1);
										else
											lastSpace = text.IndexOfAny(new char[] { ' ', '\t' }, finalSubPos, textLength);

										// is there a character we can cut so we wont
										// split words that dont fit at all
										if (lastSpace > 0)
										{
											//we've found one, so cut reminder
											finalSubPos = lastSpace + (!rtl ? 1: 0);
										}
									}

									// proceed with .cut. where user ended and add rest to row
									if (finalSubPos < dld.Index + dldLength)
									{
										// The visible piece is capped at textLength, while
										// CutLength keeps the full fitting length for the ellipsis
										// pass.
										int restLen = !rtl ? finalSubPos - sub_pos : dld.Index + dldLength - finalSubPos;
										if (restLen > textLength)
											restLen = textLength;

										size = DrawTextHelper.MeasureString(gr, text.Substring(!rtl ? sub_pos: finalSubPos, restLen), mfont);
										subw = size.Width;

										DrawLineData cur = new DrawLineData(!rtl ? sub_pos : finalSubPos, restLen, subw);
										cur.CutLength = textLength;
										tmp.Add(cur);
								
										// recalculate max width
										wtd.Width = (cur.Width > wtd.Width) ? cur.Width : wtd.Width;

										// proceed with removing
										dld.Index = !rtl ? finalSubPos : dld.Index;
										// Shrinks the remaining line by what was just emitted,
										// then measures it again; i-- runs the loop on it once
										// more.
										dldLength += (!rtl ? sub_pos - finalSubPos : -dld.Index - dldLength + finalSubPos);
										dld.Length = dldLength;

										size = DrawTextHelper.MeasureString(gr, text.Substring(dld.Index, dldLength), mfont);
										dld.Width = size.Width;

										// one step back, so loop repeates for cut text
										// if there is more text for current line
										i--;
									}
									else
									{
										// wehaaaaa... we've made it

										// 1. add row as is
										tmp.Add(dld);
								
										// 2. recalculate max width
										wtd.Width = (dld.Width > wtd.Width) ? dld.Width : wtd.Width;
									}
								}
							}
						}
					}
					// copy it to engine and return
					wtd.Lines = (DrawTextHelper.DrawLineData[])tmp.ToArray(typeof(DrawTextHelper.DrawLineData));
					// Every wrapped line uses the tallest snippet height as its row height.
					wtd.Height = totalMaxHeight * wtd.Lines.Length;
					wtd.LineHeight = totalMaxHeight;
				}

				// add item to cache
				if (lst == null)
					lst = new System.Collections.Generic.List<WrapTextData>(WrapTextCache.CacheCapacity) { wtd };
				else
				{
					// Each bucket and the whole cache are cleared when full, not trimmed; the
					// newest entry goes first so it is found first.
					if (lst.Count >= WrapTextCache.CacheCapacity)
						lst.Clear();
					lst.Insert(0, wtd);
				}
				if (WrapTextCache.Cache.Count >= WrapTextCache.CacheCapacity)
					WrapTextCache.Cache.Clear();

				WrapTextCache.Cache[hashKey] = lst;

				return wtd;
			}
			finally
			{
				if (changedFont)
					mfont.Dispose();

				mfont = null;
			}
		}

		internal enum VerticalAlignment
		{
			Top,
			Bottom,
			Middle
		}

		private static bool m_genericTypographicQueried = false;
		private static StringFormat m_genericTypographic = null;
		internal static StringFormat GenericTypographic
		{
			get
			{
				// The shared GenericTypographic format is looked up once and changed to count
				// trailing spaces, so measured widths include spaces at the end of a line.
				if (m_genericTypographic == null && !m_genericTypographicQueried)
				{
					m_genericTypographic = StringFormat.GenericTypographic;
					m_genericTypographic.FormatFlags |= StringFormatFlags.MeasureTrailingSpaces;
					m_genericTypographicQueried = true;
				}
				return m_genericTypographic;
			}
		}

		public static SizeF MeasureString(Graphics graphics, string text, Font font)
		{
			return graphics.MeasureString(text, font, 0, GenericTypographic);
		}

		public static void DrawString(Graphics graphics, string s, Font font, Brush brush, float x, float y)
		{
			graphics.DrawString(s, font, brush, x, y, GenericTypographic);
		}

		public static int ShadowOffset = 1;

		/// <summary>
		/// Draws the text aligned in the layout rectangle. Measures the text and cuts the lines
		/// to fit the rectangle if needed.
		/// </summary>
        public static bool DrawAlignedString(Graphics gr, string text, Font textFont, Brush brush, Brush shadowBrush, ref TextSelection selection, Rectangle layoutRectangle, Alignment textAlignment, DrawStringOptions options, ScaleFactor scaleFactor, out Rectangle ellipsisArea, GraphicsEx.DrawTextLine drawTextLineDelegate)
		{
			ellipsisArea = Rectangle.Empty;
			if (string.IsNullOrEmpty(text))
				return true;

			int rw = layoutRectangle.Width;
			int rh = layoutRectangle.Height;

			if (rw < 1 || rh < 1)
				return true;

			bool rtl = (options & DrawStringOptions.RightToLeft) == DrawStringOptions.RightToLeft;
			bool drawEllipsis = (options & DrawStringOptions.DrawEllipsis) == DrawStringOptions.DrawEllipsis;
			bool wordWrap = (options & DrawStringOptions.NoWrap) != DrawStringOptions.NoWrap;
			bool clip = (options & DrawStringOptions.NoClip) != DrawStringOptions.NoClip;
			bool restrictSelectedText = (options & DrawStringOptions.RestrictSelectedTextToStart) == DrawStringOptions.RestrictSelectedTextToStart;

			// get HA and VA for this alignment
			WF.HorizontalAlignment halign = WF.HorizontalAlignment.Left;
			VerticalAlignment valign = VerticalAlignment.Top;

			switch (textAlignment)
			{
				case Alignment.TopLeft:
					halign = WF.HorizontalAlignment.Left;
					valign = VerticalAlignment.Top;
					break;

				case Alignment.TopCenter:
					halign = WF.HorizontalAlignment.Center;
					valign = VerticalAlignment.Top;
					break;

				case Alignment.TopRight:
					halign = WF.HorizontalAlignment.Right;
					valign = VerticalAlignment.Top;
					break;

				case Alignment.MiddleLeft:
					halign = WF.HorizontalAlignment.Left;
					valign = VerticalAlignment.Middle;
					break;

				case Alignment.MiddleCenter:
					halign = WF.HorizontalAlignment.Center;
					valign = VerticalAlignment.Middle;
					break;

				case Alignment.MiddleRight:
					halign = WF.HorizontalAlignment.Right;
					valign = VerticalAlignment.Middle;
					break;

				case Alignment.BottomLeft:
					halign = WF.HorizontalAlignment.Left;
					valign = VerticalAlignment.Bottom;
					break;

				case Alignment.BottomCenter:
					halign = WF.HorizontalAlignment.Center;
					valign = VerticalAlignment.Bottom;
					break;

				case Alignment.BottomRight:
					halign = WF.HorizontalAlignment.Right;
					valign = VerticalAlignment.Bottom;
					break;
			}

			// Does text fit and is drawn completely - used for ellipsis
			bool fullTextDrawn = true;

			// somewhat optimistic approach (DrawLine(.. re)size
			bool changedFont = false;
			Font mfont = textFont;
			SizeF d = new SizeF(1F,1F);
			Region saveClip = null;
			Region newClip = null;
			try
			{
				// The old clip is restored and both regions are disposed in finally, even on an
				// early return.
				if (clip)
				{
					saveClip = gr.Clip;
					newClip = new Region(layoutRectangle);
					newClip.Intersect(saveClip);
					gr.Clip = newClip;
				}

				if (scaleFactor != null && scaleFactor != null)
				{
					if (scaleFactor.Value.Height != 1.0)
					{
						mfont = new Font(mfont.Name, mfont.Size * scaleFactor.Value.Height / 96F , mfont.Style);
						changedFont = true;
					}
				}
				// Without word wrap the width is int.MaxValue, so lines split only at line feeds.
				DrawTextHelper.WrapTextData wtd = WrapText(gr, text, mfont, wordWrap ? layoutRectangle.Width : int.MaxValue, rtl, new SizeF(d));

				// if wrap was unsuccessful, finish
				if (wtd == null)
					return true;

				IDrawText drawText = null;
				if (drawTextLineDelegate != null)
					drawText = new DrawTextWithDelegateFunc(gr, drawTextLineDelegate, mfont, shadowBrush);
				else
					drawText = new SimpleDrawText(gr, mfont, shadowBrush);

				// number of lines must be calculated, because bitmap autosize isn't fit always exactly
				// just draw till canvas goes extra due to bitmap size
				int numLines = wtd.Lines.Length;
				float singleRowHeight = wtd.LineHeight;
				float totalHeight = wtd.Height;

				int i = 0;
				// Shows only as many whole rows as fit, with at least one even when a single row
				// is taller than the rectangle.
				if (rh < wtd.Height)
				{
					numLines = (int)(rh / singleRowHeight);
					if (numLines < 1)
						numLines = 1;

					fullTextDrawn &= !(wtd.Lines.Length > numLines);
					totalHeight = numLines * singleRowHeight;
				}

				if (!wordWrap && wtd.Width > layoutRectangle.Width)
				{
					fullTextDrawn = false;
				}

				float y = layoutRectangle.Y;
				if (valign != VerticalAlignment.Top)
				{
					float rem = rh - totalHeight;
					if (valign == VerticalAlignment.Middle)
						rem /= 2;
					y+= rem;
				}

				int x = layoutRectangle.X;
				float xoffset = 0;
				// Skips rows that lie fully above zero so drawing starts at the first row that
				// could be visible.
				if (y < 0)
				{
					int lines2jump = (int)(-y / singleRowHeight);
					y += lines2jump * singleRowHeight;
					i += lines2jump;
				}


				int yBottom = layoutRectangle.Bottom;

				int selPos = -1;
                int selLen = 0;

				int restartIndex = selection.StartIndex;
				int restartLen = selection.Length;

				while (i < numLines)
				{
					DrawLineData line = wtd.Lines[i];

					string displayLine;
					float displayWidth;
					float ellipsisWidth = 0F;
					// Only the last shown row of a clipped text gets the ellipsis treatment.
					if (!fullTextDrawn && i == numLines-1)
					{
						int cutLength = line.CutLength;
						if (line.Index + cutLength > text.Length) 
							cutLength = line.Length;

						displayLine = text.Substring(line.Index, cutLength);
						displayWidth = cutLength == line.Length ? line.Width : rw;

						if (drawEllipsis && (wordWrap || line.Width > layoutRectangle.Width))
						{
							ellipsisWidth = MeasureString(gr, "...", mfont).Width;
							float maxWidth = rw - ellipsisWidth;

							displayWidth = MeasureString(gr, displayLine, mfont).Width;
							// Drops characters until the text plus "..." fits within the rectangle
							// width.
							while (displayLine.Length > 0 && displayWidth >= maxWidth) 
							{
								displayLine = displayLine.Remove(displayLine.Length - 1, 1);
								displayWidth = MeasureString(gr, displayLine, mfont).Width;
							}

							float xEllipsisOffset = 0;
							float xEllipsisStart = rtl ? ellipsisWidth : rw - displayWidth;

							if (halign != WF.HorizontalAlignment.Left) 
							{
								xEllipsisOffset = rw - (displayWidth + ellipsisWidth);
								if (halign== WF.HorizontalAlignment.Center) 
									xEllipsisOffset /= 2;
								xEllipsisStart += rtl ? xEllipsisOffset : -xEllipsisOffset;
							}

							float xEllipsisPos = x + xEllipsisOffset + (rtl ? 0 : displayWidth);
							drawText.DrawText(brush, "...", xEllipsisPos, y, ellipsisWidth, singleRowHeight, 0);

							ellipsisArea = new Rectangle((int)Math.Ceiling(rtl ? x : xEllipsisPos), (int)Math.Ceiling(y), (int)Math.Ceiling(xEllipsisStart), (int)Math.Ceiling(singleRowHeight));

							displayWidth += ellipsisWidth;
						}
					}
					else
					{
						displayLine = text.Substring(line.Index, line.Length);
						displayWidth = line.Width;
					}

					if (halign != WF.HorizontalAlignment.Left) 
					{
						xoffset = rw - displayWidth;
						if (halign== WF.HorizontalAlignment.Center) 
							xoffset /= 2;
					}
					if (rtl) 
						xoffset += ellipsisWidth;

					bool lineDrawn = false;
					// With RestrictSelectedTextToStart, a selection is drawn only when it starts
					// at index 0.
					if (restartIndex > 0 && !restrictSelectedText || restartIndex == 0) 
					{
						selPos = restartIndex;
						
						selLen = restartLen;
						int selPosEnd = selPos + selLen;

						int ls = line.Index;

						int sLen = displayLine.Length;
						int le = ls + sLen;
						int selStart = ls; 
						int selEnd = le;

						// The selection range is in source-text indices, and the line covers ls up
						// to ls + displayed length.
						if (selPosEnd > selStart && selPos < selEnd) 
						{
							int relSelPos = selPos - selStart;
							int relSelPosEnd = selPosEnd - selStart;
							// there is a selection
							lineDrawn = true;

							// draw 1st
							if (relSelPos > 0)						// selection does not begin at first char
							{
								string s = displayLine.Substring(0, relSelPos);

								drawText.DrawText(brush, s, x + xoffset, y, displayWidth, singleRowHeight, line.Index);
								SizeF ssz = MeasureString(gr, s, mfont);
								float sw = ssz.Width;

								if (relSelPos + selLen < displayLine.Length)
								{
									// there is third bit
									s = displayLine.Substring(relSelPos, selLen);

									ssz = MeasureString(gr, s, mfont);
									float selw = ssz.Width;

									gr.FillRectangle(selection.BackBrush, x + xoffset + sw, y, selw, singleRowHeight);
									drawText.DrawText(selection.ForeBrush, s, x + xoffset + sw, y, displayWidth - sw, singleRowHeight, line.Index);

									sw += selw;

									s = displayLine.Substring(relSelPos + selLen, displayLine.Length - (relSelPos + selLen));
									drawText.DrawText(brush, s, x + xoffset + sw, y, displayWidth - sw, singleRowHeight, line.Index);

								}
								else
								{
									// there is no third bit

									s = displayLine.Substring(relSelPos, ls + displayLine.Length - selPos);

									gr.FillRectangle(selection.BackBrush, x + xoffset + sw, y, displayWidth - sw, singleRowHeight);
									drawText.DrawText(selection.ForeBrush, s, x + xoffset + sw, y, displayWidth - sw, singleRowHeight, line.Index);
								}
							}
							else
							{
								string s;
								// selection begins at first char
								if (relSelPos + selLen < displayLine.Length)		// and there is third bit
								{
									s = displayLine.Substring(0, relSelPos + selLen);
								}
								else						// but there is no third bit
								{
									s = displayLine;
								}

								SizeF ssz = MeasureString(gr, s, mfont);
								float sw = ssz.Width;

								gr.FillRectangle(selection.BackBrush, x + xoffset, y, sw, singleRowHeight);
								drawText.DrawText(selection.ForeBrush, s, x + xoffset, y, displayWidth, singleRowHeight, line.Index);

								if (relSelPos + selLen < displayLine.Length)
								{
									s = displayLine.Substring(selLen + relSelPos, displayLine.Length - (selLen + relSelPos));
									drawText.DrawText(brush, s, x + xoffset +sw, y, displayWidth - sw, singleRowHeight, line.Index);
								}
							}
						}
					}
					if (!lineDrawn)
					{
						drawText.DrawText(brush, displayLine, x + xoffset, y, displayWidth, singleRowHeight, line.Index);
					}
					y += singleRowHeight;
					i++;
					// Stops once the next row would start below the rectangle bottom.
					if (y > yBottom) break;
				} 
				return fullTextDrawn;
			}
			finally
			{
				if (changedFont)
					mfont.Dispose();

				mfont = null;
				if (newClip != null)
				{
					gr.Clip = saveClip;
					newClip.Dispose();
				}
				newClip = null;
				if (saveClip != null)
				{
					saveClip.Dispose();
				}
				saveClip = null;
			}
		}
	}
}
