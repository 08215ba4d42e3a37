/*
 * Measures, wraps and draws text inside a rectangle for owner-drawn controls, using TextRenderer
 * for both measuring and drawing so the two agree. WrapText splits a string into DrawLineData
 * lines, first at line breaks and then, where a line is wider than the limit, at a word or
 * character boundary, and stores each result in a static Hashtable shared by all callers.
 * DrawAlignedString calls WrapText, decides how many lines fit the rectangle height, applies
 * scroll offset and horizontal alignment, puts an ellipsis on the last visible line when text is
 * cut off, and paints a selection range with separate brushes. Both methods create a scaled font
 * copy when asked and dispose it in a finally block; DrawAlignedString also restores the Graphics
 * clip there.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;

namespace Renvaren.Controls.CommonControls
{
	internal static class DrawTextHelper
	{
		#region Enumerations
		internal enum VerticalAlignment
		{
			Top,
			Bottom,
			Middle
		}
		#endregion

		#region Structures
		/// <summary>
		/// One output line: Index is its start offset in the source text, Length the characters
		/// drawn and Width their measured pixel width. Wrap is true only for pieces cut off a
		/// too-wide segment. For those pieces CutLength is the character count that fitted before
		/// the break moved back to a word boundary; otherwise it equals Length.
		/// </summary>
		public class DrawLineData
		{
			public int Index, Length, Width, CutLength;
			public bool Wrap;
			public DrawLineData(int index, int length, int width)
			{
				Index = index;
				Length = length;
				Width = width;
				CutLength = length;
				Wrap = false;
			}
			public DrawLineData(int index, int length, int width, bool wrap)
			{
				Index = index;
				Length = length;
				Width = width;
				CutLength = length;
				Wrap = wrap;
			}

		}
		#endregion

		/// <summary>
		/// Bounds the cache in two ways: a per-text array longer than this is dropped before the
		/// new entry is added, and the whole table is cleared once it holds this many keys. With
		/// 16, storing a result while 16 keys exist first empties the table.
		/// </summary>
		public static int CacheCapacity = 16;
		static Hashtable m_WrapTextCache = null;

		/// <summary>
		/// Created on first access; ClearCache sets the field back to null, so the next access
		/// builds a fresh table.
		/// </summary>
		static Hashtable WrapTextCache
		{
			get
			{
				if (m_WrapTextCache == null) m_WrapTextCache = new Hashtable();
				return m_WrapTextCache;
			}
		}

		public static void ClearCache()
		{
			if (m_WrapTextCache != null) m_WrapTextCache.Clear();
			m_WrapTextCache = null;
		}

		/// <summary>
		/// The key is the boxed hash code of the text, and null maps to the empty string's hash.
		/// Entries under one key are told apart in WrapText by text length, width limit, font and
		/// direction.
		/// </summary>
		private static Object GetHashKey(string text)
		{
			text = text ?? String.Empty;
			return text.GetHashCode();
		}


		/// <summary>
		/// Result of WrapText. Width is the widest line, Lines the line list, and Height is
		/// LineHeight times the line count, except in the single-line case where it is the measured
		/// text height.
		/// </summary>
		public class WrapTextData
		{
			public int TextLength;
			public bool RightToLeft;
			public Font Font;
			public int MaxWidth;
			public int Width;
			public int Height;
			public int LineHeight;

			public DrawLineData[] Lines = null;

			public WrapTextData(int textLength, Font font, int maxWidth, bool rtl)
			{
				TextLength = textLength;
				Font = font;
				RightToLeft = rtl;
				Width = 0;
				MaxWidth = maxWidth;
				Height = 0;
				LineHeight = 0;
				Lines = null;
			}
		}

		/// <summary>
		/// Returns null only when gr is null. When scaleFactor.Height is not 1, the font size is
		/// multiplied by Height/96; for example Height 192 turns 9pt into 18pt. A cached result
		/// matching the length, width limit, font and direction is returned as the same shared
		/// instance.
		/// </summary>
		public static WrapTextData WrapText(Graphics gr, string text, Font font, int maxWidth, bool rtl, SizeF? scaleFactor)
		{
			if (gr == null) return null;

			Object key = GetHashKey(text);
			WrapTextData[] cache = (WrapTextData[])WrapTextCache[key];

			// create scaled font copy if necessary
			bool bCreatedScaledFont = false;
			Font scaledFont = font;

			try
			{
				if (scaleFactor != null)
				{
					if (scaleFactor.HasValue && scaleFactor.Value.Height != 1)
					{
						scaledFont = new Font(font.Name, font.Size * scaleFactor.Value.Height / 96, font.Style);
						bCreatedScaledFont = true;
					}
				}

				// The array holds the newest result at index 0, and this scan begins at the last
				// element. The first match ends the method without measuring anything.
				if (cache != null)
				{
					for (int i = cache.Length - 1; i >= 0; i--)
					{
						if (cache[i].TextLength == text.Length
							&& cache[i].MaxWidth == maxWidth
							&& cache[i].Font.Equals(scaledFont)
							&& cache[i].RightToLeft == rtl)
							return cache[i];
					}
				}

				WrapTextData wtd = new WrapTextData(text.Length, scaledFont, maxWidth, rtl);
				Size textSize = MeasureString(gr, text, scaledFont);
				float tw = textSize.Width;

				// The whole string fits within maxWidth, so it is only split at line breaks.
				if (tw <= maxWidth)
				{ // no wrap
					if (text.IndexOf('\n') == -1)
					{ // no CR
						wtd.Width = (int)Math.Ceiling(tw);

						// An empty string measures with height 0, so "X" is measured to give the
						// single empty line a real height.
						if (textSize.Height == 0)
						{
							textSize = MeasureString(gr, "X", scaledFont);
						}

						wtd.Height = textSize.Height;
						wtd.LineHeight = wtd.Height;
						wtd.Lines = new DrawLineData[] { new DrawLineData(0, text.Length, (int)Math.Ceiling(tw)) };
					}
					else
					{ // has CR
						// Each line runs up to the next '\n', with a trailing '\r' trimmed. For
						// "ab\r\ncd" the '\n' is at 3, so cnt 3 drops to 2 and gives line (0,2);
						// the next pass finds no '\n' and adds (4,2). A text ending in '\n' gets a
						// final empty line at offset len.
						int len = text.Length;
						int index;
						int start = 0;
						int cnt = 0;
						int lineHeight = MeasureString(gr, "X", scaledFont).Height;
						ArrayList lists = new ArrayList();

						do
						{
							index = text.IndexOf('\n', start);
							cnt = (index == -1) ? len - start : index - start;
							if (cnt > 0)
							{
								if (text[start + cnt - 1] == '\r') cnt--;
							}

							string t = text.Substring(start, cnt);

							textSize = MeasureString(gr, t, scaledFont);
							int w = textSize.Width;

							lists.Add(new DrawLineData(start, cnt, w));

							wtd.Width = (w > wtd.Width) ? w : wtd.Width;
							start = index + 1;
							if (start >= len)
							{
								lists.Add(new DrawLineData(len, 0, 0));
								break;
							}
							else
							{
								// A '\r' right after '\n' is skipped, making "\n\r" one break,
								// unless the '\n' was itself preceded by '\r'. In that case the
								// '\r' stays as the first character of the next line.
								if (text[start] == '\r')
								{ // CR CR ??? CR --> empty empty; CR CR LF CR --> empty; CR CR ??? LF CR --> ???; CR CR text --> empty text;
									if (start - 2 < 0 || text[start - 2] != '\r')
									{
										start++;
										if (start >= len)
										{
											lists.Add(new DrawLineData(len, 0, 0));
											break;
										}
									}
								}
							}
						}
						while (index > -1);

						wtd.Lines = (DrawLineData[])lists.ToArray(typeof(DrawLineData));
						// Every line takes the height of "X", so the total is one line height per
						// entry, empty lines included.
						wtd.Height = lineHeight * wtd.Lines.Length;
						wtd.LineHeight = lineHeight;
					}
				}
				else
				{ // wrap
					int len = text.Length, index, start = 0, cnt = len, index2 = text.Length;
					int lineHeight = 0;
					ArrayList tmpList = new ArrayList();

					//split by CRLF
					index = text.IndexOf('\n', start);

					// With no '\n' the whole text is one segment, reusing the full measurement
					// taken above.
					if (index == -1)
					{ // no CRLF
						lineHeight = textSize.Height;
						tmpList.Add(new DrawLineData(0, len, textSize.Width));
					}
					else
					{ // split lines by CRLF and get maximal height
						// Same splitting rules as the no-wrap branch, but the line height is the
						// largest height measured over the segments.
						while (index > -1)
						{ // add all sub-texts to list
							cnt = index - start;
							if (cnt > 0)
							{
								if (text[start + cnt - 1] == '\r') cnt--;
							}
							string t = text.Substring(start, cnt);

							textSize = MeasureString(gr, t, scaledFont);
							lineHeight = Math.Max(lineHeight, textSize.Height);
							tmpList.Add(new DrawLineData(start, cnt, textSize.Width));

							start = index + 1;
							if (start >= len)
							{
								tmpList.Add(new DrawLineData(len, 0, 0));
								break;
							}
							else
							{
								if (text[start] == '\r')
								{ // CR CR ??? CR --> empty empty; CR CR LF CR --> empty; CR CR ??? LF CR --> ???; CR CR text --> empty text;
									if (start - 2 < 0 || text[start - 2] != '\r')
									{
										start++;
										if (start >= len)
										{
											tmpList.Add(new DrawLineData(len, 0, 0));
											break;
										}
									}
								}
							}

							index = text.IndexOf('\n', start);
						}

						// Adds the text after the last '\n'. If the text ends in a break, the
						// empty line was already added in the loop.
						if (start < len)
						{
							cnt = len - start;
							string t = text.Substring(start, cnt);

							textSize = MeasureString(gr, t, scaledFont);
							lineHeight = Math.Max(lineHeight, textSize.Height);
							tmpList.Add(new DrawLineData(start, cnt, textSize.Width));
						}
					}

					// split lines by width
					ArrayList drawnTextLines = new ArrayList(2 * tmpList.Count);

                    int wtdCount = tmpList.Count;
					// Segments wider than maxWidth are cut. The remainder is written back into the
					// same DrawLineData, and i-- reprocesses it, so one segment can yield several
					// output lines.
					for (int i = 0; i < wtdCount; i++)
					{ // split lines by widths
						DrawLineData thisLine = (DrawLineData)tmpList[i];
						int twi = thisLine.Width;
						if (twi <= maxWidth)
						{
							drawnTextLines.Add(thisLine);
							wtd.Width = (twi > wtd.Width) ? twi : wtd.Width;
						}
						else
						{//get width per character
							int tlen = thisLine.Length;
							// The operands are ints, so the division truncates before Ceiling and
							// the estimate is rounded down. For tlen 40, maxWidth 100 and twi 400
							// it gives 10 characters.
							int fitcnt = (int)Math.Ceiling((double)(tlen * maxWidth / twi));
                            // Even one proportional character does not fit, for example tlen 3,
                            // maxWidth 10 and twi 40 giving 0. The first character is emitted on
                            // its own line, and the rest is retried.
                            if (fitcnt < 1)
                            {
                                //get width of character
				                textSize = MeasureString(gr, text.Substring(thisLine.Index, 1), scaledFont);
				                int cw = textSize.Width;
                                drawnTextLines.Add(new DrawLineData(thisLine.Index, 1, cw));
                                wtd.Width = (cw > wtd.Width) ? cw : wtd.Width;
                                if (tlen > 1)
                                {
                                    thisLine.Index++;
                                    thisLine.Length--;
                                    textSize = MeasureString(gr, text.Substring(thisLine.Index, thisLine.Length), scaledFont);
                                    thisLine.Width = textSize.Width;
                                    i--;
                                }
                            }
                            else
                            {
                                // Left-to-right pieces start at the segment start, while
                                // right-to-left pieces take the segment's last fitcnt characters.
                                // For Index 10, tlen 40 and fitcnt 10 that start is 40.
                                int ind = !rtl ? thisLine.Index : tlen + thisLine.Index - fitcnt;

                                textSize = MeasureString(gr, text.Substring(ind, fitcnt), scaledFont);
                                float thiswidth = textSize.Width;
                                // Drops one character at a time but never goes below one
                                // character. In right-to-left text, ind moves right so the piece
                                // stays anchored at the segment's end.
                                if (thiswidth > maxWidth)
                                { // remove last character until fits
                                    do
                                    {
                                        if (fitcnt <= 1) break;
                                        fitcnt--;
                                        if (rtl) ind++;
                                        textSize = MeasureString(gr, text.Substring(ind, fitcnt), scaledFont);
                                        thiswidth = textSize.Width;
                                    }
                                    while (thiswidth > maxWidth);
                                }
                                else
                                { // add chars while fit
                                    // Grows the piece at most to tlen-1 characters. In
                                    // right-to-left text it grows leftward by starting the
                                    // measured substring one character earlier.
                                    while (true)
                                    {
                                        if (fitcnt >= tlen - 1) break;
                                        textSize = MeasureString(gr, text.Substring(ind - (rtl ? 1 : 0), fitcnt + 1), scaledFont);
                                        if (textSize.Width > maxWidth) break;
                                        fitcnt++;
                                        if (rtl) ind--;
                                        thiswidth = textSize.Width;
                                    }
                                }

                                // try to separate words
                                int chkindex = ind + (!rtl ? fitcnt : 0);

                                // The boundary falls inside a word, so the last space or tab in
                                // the piece is sought (the first one for right-to-left). A match
                                // at text position 0 is ignored by the > 0 test.
                                if (!Char.IsWhiteSpace(text[chkindex]))
                                {
                                    int wordix = 0;
                                    if (!rtl)
                                        wordix = text.LastIndexOfAny(new char[] { ' ', '\t' }, chkindex - 1, fitcnt - 1);
                                    else
                                        wordix = text.IndexOfAny(new char[] { ' ', '\t' }, chkindex, fitcnt);

                                    if (wordix > 0)
                                    {
                                        chkindex = wordix + (!rtl ? 1 : 0);
                                    }
                                }
                                else
                                {
                                    // The boundary is whitespace, so it is stepped over. The snip
                                    // clamp below then leaves that space out of both this piece
                                    // and the remainder.
                                    if (!rtl) chkindex++;
                                }

                                // A break point at or past the segment end means no cut; the
                                // segment is then added whole, even if it is wider than maxWidth.
                                if (chkindex < thisLine.Index + tlen)
                                {
                                    // Example (left-to-right): Index 0, tlen 40, fitcnt 10 and a
                                    // space at 7 give chkindex 8 and snip 8, so the piece is (0,8)
                                    // and the remainder becomes Index 8, tlen 32.
                                    int snip = !rtl ? (chkindex - ind) : ((thisLine.Index + tlen) - chkindex);
                                    if (snip > fitcnt) snip = fitcnt;

                                    textSize = MeasureString(gr, text.Substring(!rtl ? ind : chkindex, snip), scaledFont);
                                    thiswidth = textSize.Width;

                                    DrawLineData dl = new DrawLineData(!rtl ? ind : chkindex, snip, (int)Math.Ceiling(thiswidth), true);
                                    dl.CutLength = fitcnt;
                                    drawnTextLines.Add(dl);
                                    wtd.Width = (dl.Width > wtd.Width) ? dl.Width : wtd.Width;
                                    thisLine.Index = !rtl ? chkindex : thisLine.Index;
                                    // For left-to-right the length shrinks by chkindex - ind. For
                                    // right-to-left the Index is kept and the length becomes
                                    // chkindex - Index, leaving the text before the piece.
                                    tlen += !rtl ? (ind - chkindex) : (-thisLine.Index - tlen + chkindex);
                                    thisLine.Length = tlen;
                                    textSize = MeasureString(gr, text.Substring(thisLine.Index, tlen), scaledFont);
                                    thisLine.Width = textSize.Width;
                                    i--;
                                }
                                else
                                {
                                    drawnTextLines.Add(thisLine);
                                    wtd.Width = (thisLine.Width > wtd.Width) ? thisLine.Width : wtd.Width;
                                }
                            }
						}
					}
					wtd.Lines = (DrawLineData[])drawnTextLines.ToArray(typeof(DrawLineData));
					wtd.Height = lineHeight * wtd.Lines.Length;
					wtd.LineHeight = lineHeight;
				}

				// Results for the same key are prepended, so index 0 is always the newest.
				if (cache != null && cache.Length > CacheCapacity) cache = null;

				if (cache == null)
				{
					cache = new WrapTextData[] { wtd };
				}
				else
				{
					WrapTextData[] tmpcache = new WrapTextData[cache.Length + 1];
					tmpcache[0] = wtd;
					cache.CopyTo(tmpcache, 1);
					cache = tmpcache;
				}
				// Clears every key even when this key is already present, then stores the array.
				if (WrapTextCache.Count >= CacheCapacity) WrapTextCache.Clear();
				WrapTextCache[key] = cache;
				return wtd;
			}
			finally
			{
				// Only a font created here is disposed; the caller's font is left alone.
				if (bCreatedScaledFont)
					scaledFont.Dispose();
				scaledFont = null;
			}
		}

		/// <summary>
		/// Measures with no size limit and NoPadding, the same flag DrawString uses, so measured
		/// widths match drawn text.
		/// </summary>
		public static Size MeasureString(Graphics gr, string text, Font font)
		{
			return TextRenderer.MeasureText(gr, text, font, Size.Empty, TextFormatFlags.NoPadding);
		}

		/// <summary>
		/// Returns true when all text fits or there is nothing to draw. It returns false when lines
		/// are cut off vertically or a single line is wider than the rectangle. ellipsisArea is set
		/// only when an ellipsis is drawn and stays Empty otherwise.
		/// </summary>
		public static bool DrawAlignedString(Graphics gr, string text, 
			int selectionStart, int selectionLength, 
			Font textFont, 
			SolidBrush brush, SolidBrush selectedBrush, SolidBrush selectedBackBrush, 
			Rectangle layoutRectangle, 
			HorizontalAlignment alignment, Renvaren.Drawing.DrawStringOptions options, 
			SizeF? scaleFactor, Point scrollOffset,
			out Rectangle ellipsisArea)
		{
			ellipsisArea = Rectangle.Empty;
			if(String.IsNullOrEmpty(text))
				return true;
			int lrw, lrh;
			if ((lrw = layoutRectangle.Width) < 1 || (lrh = layoutRectangle.Height) < 1) 
				return true;

			// Text is multi-line unless SingleLine is set, and is clipped to layoutRectangle
			// unless NoCropOut is set.
			bool rtl = (options & Renvaren.Drawing.DrawStringOptions.RightToLeft) == Renvaren.Drawing.DrawStringOptions.RightToLeft;
			bool ellipsis = (options & Renvaren.Drawing.DrawStringOptions.EnsureEllipsis) == Renvaren.Drawing.DrawStringOptions.EnsureEllipsis;
			bool multiLine = (options & Renvaren.Drawing.DrawStringOptions.SingleLine) != Renvaren.Drawing.DrawStringOptions.SingleLine;
			bool cropOut = (options & Renvaren.Drawing.DrawStringOptions.NoCropOut) != Renvaren.Drawing.DrawStringOptions.NoCropOut;

			int selStart = selectionStart;
			int selLen = selectionLength;
			SolidBrush selBrush = selectedBrush;
			SolidBrush selBackBrush = selectedBackBrush;

			bool drawnOut = true;
			bool bCreatedScaledFont = false;
			Font drawFont = textFont;
			// Passed to WrapText as a factor of 1 so the font, which may already be scaled here,
			// is not scaled again.
			SizeF dsf = new SizeF(1, 1);

			// The original clip is restored in the finally block, and only after it has been
			// replaced.
			Region oldRegion = gr.Clip;
			Region copyRegion = null;

			try
			{
				if (cropOut)
				{
					copyRegion = new Region(layoutRectangle);
					copyRegion.Intersect(oldRegion);
					gr.Clip = copyRegion;
				}

				// create scaled font copy if necessary
				if (scaleFactor != null)
				{
					if (scaleFactor.HasValue && scaleFactor.Value.Height != 1)
					{
						drawFont = new Font(drawFont.Name, drawFont.Size * scaleFactor.Value.Height / 96, drawFont.Style);
						bCreatedScaledFont = true;
					}
				}

				// For a single line, a width limit of Int32.MaxValue leaves only line breaks as
				// split points.
				WrapTextData wtd = WrapText(gr, text, drawFont, (multiLine) ? layoutRectangle.Width : Int32.MaxValue, rtl, dsf);
				if (wtd == null) return true;

				int lh = wtd.LineHeight;
				int h = wtd.Height;
				int lines = wtd.Lines.Length;
				int cnt = 0;
				// Example: height 50, line height 15 and 4 wrapped lines (60) give 3 full lines,
				// so drawnOut turns false. Because 45 < 50, a fourth, partly visible line is drawn
				// as well.
				if (lrh < h)
				{
					lines = lrh / lh;
					// Even when the rectangle is shorter than one line, one line is drawn and the
					// result reports cut-off text.
					if (lines < 1)
					{
						lines = 1;
						drawnOut = false;
					}

					drawnOut = drawnOut && !(wtd.Lines.Length > lines);

					if (lines * lh < lrh) lines++;
				}
				
				if (!multiLine && wtd.Width > layoutRectangle.Width) drawnOut = false;

				int ly = layoutRectangle.Y + scrollOffset.Y;
				int lx = layoutRectangle.X + scrollOffset.X;
				int dw = 0;

				// skip top lines
				if (scrollOffset.Y < 0)
				{
					// Lines entirely above the top are skipped. For a scroll of -35 and line
					// height 15, two lines are skipped and drawing starts 5 pixels above the
					// rectangle; one extra line is added to cover the partial one at the bottom.
					int linesUp = (-scrollOffset.Y / lh);
					ly = ly + linesUp * lh;
					cnt += linesUp;
					lines += linesUp + ((-scrollOffset.Y % lh != 0) ? 1 : 0);
				}

				// check bounds
				if (lines > wtd.Lines.Length) lines = wtd.Lines.Length;

				int maxY = layoutRectangle.Bottom;
				int sls = -1;

				StringFormat sf = new StringFormat(StringFormatFlags.NoWrap | StringFormatFlags.NoClip);
				for (; cnt < lines; cnt++)
				{
					DrawLineData dl = wtd.Lines[cnt];
					string txt;
					int width;

					int lop = 0;

					// Only the last drawn line of text that does not fully fit gets ellipsis
					// handling.
					if (!drawnOut && cnt == lines - 1)
					{
						int thislen = dl.Length;
						txt = text.Substring(dl.Index, thislen);
						width = (thislen == dl.Length) ? dl.Width : lrw;

						if (ellipsis && (multiLine || dl.Width > layoutRectangle.Width))
						{ // draw ellipsis and ownerdraw them on ellipsis click
							lop = MeasureString(gr, "...", drawFont).Width;
							int olrw = lrw - lop;
							width = MeasureString(gr, txt, drawFont).Width;
							// Characters are removed from the end until text plus "..." is
							// narrower than the rectangle; this can leave an empty string.
							while(txt.Length > 0 && width >= olrw)
							{
								txt = txt.Remove(txt.Length-1, 1);
								width = MeasureString(gr, txt, drawFont).Width;
							}

							// get the new width and handle alignment since cropped(ellipsis drawn) text does not have to be positioned as original text
							int off = 0; int locTw = (rtl ? lop : lrw - width);
							if (alignment != HorizontalAlignment.Left)
							{
								off = lrw - (width + lop);
								if(alignment == HorizontalAlignment.Center) off = off / 2;
								locTw += rtl ? off : -off;
							}

							int locTx = lx + off + (rtl ? 0 : width);

							DrawString(gr, "...", drawFont, brush, new Rectangle(locTx, ly, lop, lh), sf);
							ellipsisArea = new Rectangle(rtl ? lx : locTx, ly, locTw, lh);

							// The ellipsis width is counted in so alignment below positions text
							// and ellipsis as one unit. In right-to-left text, dw += lop then puts
							// the text to the right of the ellipsis.
							width += lop;
						}
					}
					else
					{
						txt = text.Substring(dl.Index, dl.Length);
						width = dl.Width;
					}

					if (alignment != HorizontalAlignment.Left)
					{
						dw = lrw - width;
						if (alignment == HorizontalAlignment.Center) dw = dw / 2;
					}
					if (rtl) dw += lop;

					// A negative selection start turns selection painting off.
					if(selStart >= 0)
					{
						int s2 = selectionStart + selectionLength;
						sls = dl.Index;

						// Tests overlap of the selection with this line's characters. Example:
						// line at 10 with "hello world" and selection 12 to 15 gives stx 2, then
						// draws "he" normally, "llo" selected and " world" normally.
						if ((s2 > dl.Index) && (selectionStart < sls + txt.Length))
						{
							int stx = selectionStart - sls;
							if (stx > 0)
							{ // start
								string tmp = txt.Substring(0, stx);
								DrawString(gr, tmp, drawFont, brush, new Rectangle(lx + dw, ly, width, lh), sf);

								Size tsz = MeasureString(gr, tmp, drawFont);
								int tw = tsz.Width;

								if (stx + selectionLength < txt.Length)
								{ // middle
									tmp = txt.Substring(stx, selectionLength);
									tsz = MeasureString(gr, tmp, drawFont);
									int sw = tsz.Width;
									gr.FillRectangle(selBackBrush, lx + dw + tw, ly, sw, lh);
									DrawString(gr, tmp, drawFont, selBrush, new Rectangle(lx + dw + tw, ly, width - tw, lh), sf);
									tw += sw;

									// end
									tmp = txt.Substring(stx + selectionLength, txt.Length - (stx + selectionLength));
									DrawString(gr, tmp, drawFont, brush, new Rectangle(lx + dw + tw, ly, width - tw, lh), sf);
								}
								else
								{
									tmp = txt.Substring(stx, sls + txt.Length - selectionStart);
									gr.FillRectangle(selBackBrush, lx + dw + tw, ly, width - tw, lh);
									DrawString(gr, tmp, drawFont, selBrush, new Rectangle(lx + dw + tw, ly, width - tw, lh), sf);
								}
							} 
							else 
							{
								// The selection began on this line's start or earlier. For a line
								// at 10 with selection 8 length 5, stx is -2 and the first 3
								// characters are drawn selected.
								string tmp;
								if (stx + selectionLength < txt.Length)
									tmp = txt.Substring(0, stx + selectionLength);
								else 
									tmp = txt;

								Size tsz = MeasureString(gr, tmp, drawFont);
								int tw = tsz.Width;
								gr.FillRectangle(selBackBrush, lx + dw, ly, tw, lh);
								DrawString(gr, tmp, drawFont, selBrush, new Rectangle(lx + dw, ly, width, lh), sf);

								if (stx + selectionLength < txt.Length)
								{ // end
									tmp = txt.Substring(selectionLength + stx, txt.Length - (selectionLength + stx));
									DrawString(gr, tmp, drawFont, brush, new Rectangle(lx + dw + tw, ly, width - tw, lh), sf);
								}
							}
						}
						else
						{
							DrawString(gr, txt, drawFont, brush, new Rectangle(lx + dw, ly, width, lh), sf);
						}
					}
					else
					{
						DrawString(gr, txt, drawFont, brush, new Rectangle(lx + dw, ly, width, lh), sf);
					}

					ly += lh;

					// Drawing stops once the next line would start below the rectangle bottom.
					if (ly > maxY) break;
				}
				wtd = null;
				return drawnOut;
			}
			finally
			{
				// Runs on every exit, including the early return when WrapText yields null. It
				// disposes only a font created here and puts the caller's clip back.
				if (bCreatedScaledFont) drawFont.Dispose();
				drawFont = null;

				if (copyRegion != null)
				{
					gr.Clip = oldRegion;
					copyRegion.Dispose();
				}
				copyRegion = null;

			}
		}

		/// <summary>
		/// Draws with TextRenderer in the brush's color. PreserveGraphicsClipping keeps the clip
		/// that DrawAlignedString set.
		/// </summary>
		public static void DrawString(Graphics gr, string text, Font font, SolidBrush brush, Rectangle rect, StringFormat sf)
		{
			TextRenderer.DrawText(gr, text, font, rect, brush.Color, TextFormatFlags.PreserveGraphicsClipping | TextFormatFlags.NoPadding);
		}
	}
}
