/*
 * Reads and writes a small subset of SVG made of stroked polylines. Load walks every element of
 * the XML, turning each path element's d, stroke-width and stroke attributes into an SVGPathInfo,
 * and takes the drawing size from an svg element's viewBox. Save writes the same data back as one
 * unfilled path per polyline. Path data goes through a character-level state machine that handles
 * moves, lines, horizontal and vertical lines and a closing Z, and turns curve and arc commands
 * into straight segments through each pair of numbers they list. SVGPathInfo.Smooth separately
 * drops middle points that lie on a straight run.
 */
using System;
using System.IO;
using System.Xml;
using System.Text;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;
using System.Globalization;

namespace Renvaren.Controls.Internal
{
	public struct PointF
	{
		public float X;
		public float Y;

		public PointF(float nx, float ny)
		{
			X = nx;
			Y = ny;
		}
	}

	public class SVGPathInfo
	{
		/// <summary>
		/// Colour as 0xRRGGBB; Save writes only the low 24 bits.
		/// </summary>
		public int Color { get; set; }

		public float Width { get; set; }

		public IList<PointF> PathData { get; set; }

		public SVGPathInfo()
		{
			PathData = new List<PointF>();
			Width = 1.0f;
		}

		/// <summary>
		/// Keeps the first two points, then for each later point either moves the last kept point
		/// onto it, when the last two kept points and the new one lie on one line, or appends it.
		/// For example (0,0),(1,1),(2,2),(2,5) gives (0,0),(2,2),(2,5): (2,2) continues slope 1 and
		/// replaces (1,1), while (2,5) turns upward and is appended. The original object is
		/// returned when it has two points or fewer, or when no point was dropped.
		/// </summary>
		public static SVGPathInfo Smooth(SVGPathInfo oldPath)
		{
			if (oldPath.PathData.Count <= 2) return oldPath;

			SVGPathInfo smoothedPath = new SVGPathInfo() { Color = oldPath.Color, Width = oldPath.Width };
			System.Collections.Generic.IList<PointF> narrowedPathData = smoothedPath.PathData;
			System.Collections.Generic.IList<PointF> oldPathData = oldPath.PathData;

			narrowedPathData.Add(oldPathData[0]);
			narrowedPathData.Add(oldPathData[1]);

			for (int i = 2; i < oldPathData.Count; i++)
			{
				int newCount = narrowedPathData.Count;
				PointF oldLast = narrowedPathData[newCount - 2];
				PointF lastPoint = narrowedPathData[newCount - 1];
				PointF newPoint = oldPathData[i];

				bool isOnLine = false;

				// Vertical last segment: the new point merges only if it has the same X and its Y
				// is at or beyond either end of that segment, not strictly inside it.
				if (oldLast.X == lastPoint.X)
				{
					if (newPoint.X == lastPoint.X && (newPoint.Y <= Math.Min(oldLast.Y, lastPoint.Y) || newPoint.Y >= Math.Max(oldLast.Y, lastPoint.Y)))
					{
						isOnLine = true;
					}
				}
				else if (newPoint.X != lastPoint.X)
				{
					// Slopes are compared exactly as floats; the guard above keeps the divisor
					// non-zero, so a new point straight above or below the last one never merges
					// here.
					float ca = (lastPoint.Y - oldLast.Y) / (lastPoint.X - oldLast.X);
					float cn = (newPoint.Y - lastPoint.Y) / (newPoint.X - lastPoint.X);

					if (ca == cn)
					{
						isOnLine = true;
					}
				}

				if (isOnLine)
				{
					narrowedPathData[newCount - 1] = newPoint;
				}
				else
				{
					narrowedPathData.Add(newPoint);
				}
			}

			if (narrowedPathData.Count >= oldPath.PathData.Count) return oldPath;

			return smoothedPath;
		}
	}

	internal class Parser
	{
		private enum PathDataParserStates
		{
			Init,
			ReadCoordinatePair,
			ReadSingleCoordinate,
			ReadWhiteSpace,
			ReadNextCommandOrCoordinates,
			ExecuteCommand
		}

		private static readonly string cPathElementName = "path";
		private static readonly string cSvgElementName = "svg";

		private static readonly string cStrokeWidthAttribute = "stroke-width";
		private static readonly string cViewBoxAttribute = "viewBox";
		private static readonly string cPathDataAttribute = "d";
		private static readonly string cStrokeColorAttribute = "stroke";

		private static readonly string cPathDataBegin = "M";

		/// <summary>
		/// Named colours for TryParseColor, matched without regard to case.
		/// </summary>
		private static readonly System.Collections.Generic.Dictionary<string, int> sColorNameValues = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase)
				{
					{ "aqua", 0x00FFFF },
					{ "black", 0x000000 },
					{ "blue", 0x0000FF },
					{ "fuchsia", 0xFF00FF },
					{ "gray", 0x808080 },
					{ "green", 0x008000 },
					{ "lime", 0x00FF00 },
					{ "maroon", 0x800000 },
					{ "navy", 0x000080 },
					{ "olive", 0x808000 },
					{ "purple", 0x800080 },
					{ "red", 0xFF0000 },
					{ "silver", 0xC0C0C0 },
					{ "teal", 0x008080 },
					{ "white", 0xFFFFFF },
					{ "yellow", 0xFFFF00 }
				};


		/// <summary>
		/// Takes the viewport width and height as the last two viewBox values, with the origin
		/// fixed at 0, 0.
		/// </summary>
		private static readonly string cSVGHeaderFmt = "<?xml version=\"1.0\" standalone=\"no\"?>\r\n" +
														"<svg xmlns=\"http://www.w3.org/2000/svg\" baseProfile=\"tiny\" viewBox=\"0, 0, {0}, {1}\">\r\n";

		private static readonly string cSVGPathFmt = "\t\t<path d=\"{0}\" fill=\"none\" stroke-width=\"{1}\" stroke=\"{2}\" />\r\n";
		private static readonly string cSVGFooter = "</svg>";

		/// <summary>
		/// Elements are read in document order. Every path element appends to paths, and each svg
		/// element overwrites the result, so the returned size comes from the last svg element read
		/// and is null if it has no usable viewBox.
		/// </summary>
		public static PointF? Load(Stream input, IList<SVGPathInfo> paths)
		{
			using (XmlReader reader = XmlReader.Create(input))
			{
				PointF? viewport = null;

				while (reader.Read())
				{
					if (reader.NodeType == XmlNodeType.Element)
					{
						if (reader.LocalName == cPathElementName)
						{
							LoadPathElement(reader, paths);
						}
						else if (reader.LocalName == cSvgElementName)
						{
							viewport = ReadViewPort(reader);
						}
					}
				}

				return viewport;
			}
		}

		public static void Save(Stream output, IList<SVGPathInfo> paths, PointF viewport)
		{
			// A null list writes nothing; a null output still builds the text but writes it
			// nowhere.
			if (paths == null) return;
			var sb = new StringBuilder(string.Format(CultureInfo.InvariantCulture, cSVGHeaderFmt, viewport.X, viewport.Y));

			foreach (SVGPathInfo path in paths)
			{
				// A path with no points yields null here and is left out of the file.
				string pathData = ConstructPathData(path.PathData);

				if (pathData != null)
				{
					string colorString = GetColorStringValue(path.Color);
					sb.AppendFormat(CultureInfo.InvariantCulture,
									cSVGPathFmt, pathData, path.Width, colorString);
				}
			}

			sb.Append(cSVGFooter);

			var encoding = new System.Text.UTF8Encoding();
			var data = encoding.GetBytes(sb.ToString());

			if (output != null) output.Write(data, 0, data.Length);
		}

		private static PointF? ReadViewPort(XmlReader reader)
		{
			PointF? viewport = null;

			string strViewBox = reader.GetAttribute(cViewBoxAttribute);

			if (strViewBox != null)
			{
				// Values may be separated by spaces, commas or both; empty pieces from repeated
				// separators are skipped, and the first piece that does not parse stops reading,
				// leaving the result null.
				string[] viewboxStrings = strViewBox.Split(new char[] { ' ', ',' });
				float[] viewboxValues = new float[4];
				int valueCount = 0;

				for (int i = 0; i < viewboxStrings.Length; i++)
				{
					if (string.IsNullOrEmpty(viewboxStrings[i]) == false)
					{
						if (TryParseFloat(viewboxStrings[i], out viewboxValues[valueCount]) == false)
						{
							break;
						}

						valueCount++;

						if (valueCount == 4)
						{
							// The size is the third and fourth value, after the origin. For example
							// "10 20 110 70" gives 110 by 70. A non-positive size yields null.
							PointF newViewport = new PointF(viewboxValues[2], viewboxValues[3]);

							if (newViewport.X > 0.0f && newViewport.Y > 0.0f)
							{
								viewport = newViewport;
							}
							break;
						}
					}
				}
			}

			return viewport;
		}

		/// <summary>
		/// A path with no d attribute, or whose data fails to parse, is skipped. An unparsable
		/// stroke-width falls back to 1, and a missing or unknown stroke colour falls back to 0.
		/// </summary>
		private static void LoadPathElement(XmlReader reader, IList<SVGPathInfo> paths)
		{
			int color = 0;
			float width = 1.0f;

			string strPathData = reader.GetAttribute(cPathDataAttribute);
			if (strPathData == null) return;

			IList<PointF> pathData = ParsePathData(strPathData);
			if (pathData == null) return;

			string strWidth = reader.GetAttribute(cStrokeWidthAttribute);
			if (strWidth != null)
			{
				if (TryParseFloat(strWidth, out width) == false)
				{
					width = 1.0f;
				}
			}
			strPathData = reader.GetAttribute(cStrokeColorAttribute);
			if (strPathData != null)
			{
				color = TryParseColor(strPathData);
			}

			paths.Add(new SVGPathInfo() { Width = width, Color = color, PathData = pathData });
		}

		/// <summary>
		/// Returns the absolute points of one subpath. It returns null when the data does not start
		/// with M or m, contains a second move, or stalls twice at the same unreadable position.
		/// Example: "M 10 20 L 30 40 h 5" gives (10,20), (30,40), (35,40), since h adds 5 to the
		/// current X and keeps Y. oldPoint carries the current point between commands and starts at
		/// 0,0.
		/// </summary>
		private static IList<PointF> ParsePathData(string data)
		{
			var path = new List<PointF>();
			PointF oldPoint = new PointF() { X = 0.0f, Y = 0.0f };
			PointF newPoint = new PointF() { X = 0.0f, Y = 0.0f };
			char currentCommand = '-';

			int current = 0;
			int length = data.Length;
			int prevParseErrorPos = -1;
			float readNumber = 0.0f;

			PathDataParserStates state = PathDataParserStates.Init;
			current = SkipWhitespace(data, current);

			while (current < length)
			{
				char ch = data[current];

				switch (state)
				{
					case PathDataParserStates.Init:
						if (ch == 'M' || ch == 'm')
						{
							current = SkipWhitespace(data, current + 1);
							state = PathDataParserStates.ReadCoordinatePair;
							newPoint.X = 0.0f;
							newPoint.Y = 0.0f;
							readNumber = 0.0f;
							// The first move is stored as absolute M; with the current point still
							// at 0,0, a relative m gives the same point.
							currentCommand = 'M';
						}
						else return null;
						break;

					case PathDataParserStates.ReadCoordinatePair:
						current = ReadNumber(data, current, out newPoint.X);
						if (current < length)
						{
							current = SkipWhitespace(data, current);
						}
						if (current < length)
						{
							if (data[current] == ',')
							{
								current = SkipWhitespace(data, current + 1);
							}
							if (current < length)
							{
								current = ReadNumber(data, current, out newPoint.Y);
							}
						}
						state = PathDataParserStates.ExecuteCommand;
						break;

					case PathDataParserStates.ReadSingleCoordinate:
						current = ReadNumber(data, current, out readNumber);
						state = PathDataParserStates.ExecuteCommand;
						break;

					// Adds the point, makes it the current point and clears the scratch values, so
					// a pair cut short at the end of the data reads as zero.
					case PathDataParserStates.ExecuteCommand:
						oldPoint = ExecuteCommand(currentCommand, newPoint, oldPoint, readNumber, path);
						state = PathDataParserStates.ReadNextCommandOrCoordinates;

						newPoint.X = 0.0f;
						newPoint.Y = 0.0f;
						readNumber = 0.0f;
						break;

					case PathDataParserStates.ReadNextCommandOrCoordinates:

						current = SkipWhitespace(data, current);

						if (current < length)
						{
							ch = data[current];

							if (ch == 'L' || ch == 'l')
							{
								currentCommand = ch;
								state = PathDataParserStates.ReadCoordinatePair;
								current++;
							}
							else if (ch == 'H' || ch == 'h' || ch == 'V' || ch == 'v')
							{
								currentCommand = ch;
								state = PathDataParserStates.ReadSingleCoordinate;
								current++;
							}
							else if (ch == 'z' || ch == 'Z')
							{
								// Z ends parsing: anything after it is ignored, and no closing
								// point back to the start is added.
								current = length;
								break;
							}
							else if (ch == 'M' || ch == 'm')
							{
								return null;
							}
							else if (ch == 'A' || ch == 'a' || ch == 'Q' || ch == 'q' || ch == 'T' || ch == 't' || ch == 'C' || ch == 'c' || ch == 'S' || ch == 's')
							{
								// A curve or arc becomes a line of the same case, so each number
								// pair it carries, control points included, becomes another
								// vertex.
								currentCommand = ch <= 'Z' ? 'L' : 'l';
								state = PathDataParserStates.ReadCoordinatePair;
								current++;
							}
							else
							{
								// Numbers following a command repeat it, and numbers after a move
								// become absolute L. Remembering the failed position lets parsing
								// stop with null when ReadNumber cannot advance, which would
								// otherwise loop forever. A stray comma is simply stepped over.
								if (prevParseErrorPos == current) return null;
								if (ch == ',') current++;
								else prevParseErrorPos = current;

								if (currentCommand == 'M' || currentCommand == 'm')
								{
									currentCommand = 'L';
									state = PathDataParserStates.ReadCoordinatePair;
								}
								else
								{
									state = (currentCommand == 'L' || currentCommand == 'l' ? PathDataParserStates.ReadCoordinatePair : PathDataParserStates.ReadSingleCoordinate);
								}
							}
							current = SkipWhitespace(data, current);
						}
						break;
				}
			}

			// The loop ends as soon as the last number is consumed, still in ExecuteCommand, so
			// the final point is added here.
			if (state == PathDataParserStates.ExecuteCommand)
			{
				ExecuteCommand(currentCommand, newPoint, oldPoint, readNumber, path);
			}

			return path;
		}

		/// <summary>
		/// Lowercase commands (above 'Z') are relative to currentPoint. V and H take singleCoord
		/// for one axis and keep the other from currentPoint. The added point is returned as the
		/// new current point.
		/// </summary>
		private static PointF ExecuteCommand(char command, PointF newPoint, PointF currentPoint,
											   float singleCoord, IList<PointF> points)
		{
			if (command == 'V' || command == 'v')
			{
				newPoint.X = currentPoint.X;
				newPoint.Y = (command == 'V') ? singleCoord : currentPoint.Y + singleCoord;
			}
			else if (command == 'H' || command == 'h')
			{
				newPoint.X = (command == 'H') ? singleCoord : currentPoint.X + singleCoord;
				newPoint.Y = currentPoint.Y;
			}
			else if (command > 'Z')
			{
				newPoint.X = newPoint.X + currentPoint.X;
				newPoint.Y = newPoint.Y + currentPoint.Y;
			}

			points.Add(newPoint);
			return newPoint;
		}

		private static int SkipWhitespace(string data, int pos)
		{
			int length = data.Length;

			while (pos < length)
			{
				char ch = data[pos];

				if (ch != ' ' && ch != '\t' && ch != '\r' && ch != '\n')
					break;

				pos++;
			}

			return pos;
		}

		/// <summary>
		/// Scans an optional sign, digits, at most one decimal point before any exponent, and one e
		/// or E after at least one digit with its own optional sign, then parses that span with the
		/// invariant culture. For "1.5e-3,2" it reads "1.5e-3" and stops at the comma. If the span
		/// does not parse, for example an empty span or a lone "-", number stays 0 and the returned
		/// position can equal pos.
		/// </summary>
		private static int ReadNumber(string data, int pos, out float number)
		{
			number = 0.0f;

			try
			{
				int begin = pos;
				int length = data.Length;

				int expIndicatorPos = pos;
				int state = 0;
				int digitCount = 0;

				while (pos < length)
				{
					char c = data[pos];

					if (pos == expIndicatorPos && (c == '-' || c == '+'))
					{
						pos++; continue;
					}

					if (c >= '0' && c <= '9')
					{
						pos++;
						digitCount++;
					}
					else if (c == '.' && state == 0)
					{
						pos++;
						state = 1;
					}
					else if ((c == 'e' || c == 'E') && state != 2 && digitCount > 0)
					{
						pos++;
						state = 2;
						expIndicatorPos = pos;
					}
					else
					{
						break;
					}
				}


				number = float.Parse(data.Substring(begin, pos - begin), CultureInfo.InvariantCulture);
			}
			catch
			{
			}

			return pos;
		}

		/// <summary>
		/// Writes "M" and then " x,y" for each point with invariant formatting; ParsePathData reads
		/// the points after the first back as implicit absolute lines. An empty list gives null.
		/// </summary>
		private static string ConstructPathData(IList<PointF> points)
		{
			if (points.Count > 0)
			{
				var sb = new StringBuilder(cPathDataBegin);

				foreach (PointF point in points)
				{
					sb.Append(' '); sb.Append(point.X.ToString(System.Globalization.CultureInfo.InvariantCulture));
					sb.Append(','); sb.Append(point.Y.ToString(System.Globalization.CultureInfo.InvariantCulture));
				}

				return sb.ToString();
			}

			return null;
		}

		/// <summary>
		/// Accepts #rgb, widened by doubling each digit so "#0f8" becomes "#00ff88", and #rrggbb in
		/// hex, as well as the named colours above. rgb(...) and anything unrecognised give 0.
		/// </summary>
		private static int TryParseColor(string strColor)
		{
			int color = 0;

			if (strColor.Length > 0 && strColor[0] == '#')
			{
				if (strColor.Length == 4)
				{
					strColor = new string(new char[] { '#', strColor[1], strColor[1], strColor[2], strColor[2], strColor[3], strColor[3] });
				}
				if (strColor.Length == 7)
				{
					try
					{
						color = System.Convert.ToInt32(strColor.Substring(1), 16);
					}
					catch
					{
						color = 0;
					}
				}
			}
			else if (strColor.StartsWith("rgb(", StringComparison.OrdinalIgnoreCase) == false)
			{
				if (sColorNameValues.TryGetValue(strColor, out color) == false)
				{
					color = 0;
				}
			}

			return color;
		}

		private static string GetColorStringValue(int color)
		{
			// Masks to 24 bits and pads to six lowercase hex digits, so 0x1234 becomes "#001234".
			return string.Format(CultureInfo.InvariantCulture, "#{0:x6}", color & 0xffffff);
		}

		/// <summary>
		/// Parses with the invariant culture; on failure returns false with value 0.
		/// </summary>
		private static bool TryParseFloat(string strFloat, out float value)
		{
			bool floatParsed = true;
			value = 0.0f;

			try
			{
				value = float.Parse(strFloat, CultureInfo.InvariantCulture);
			}
			catch
			{
				floatParsed = false;
			}

			return floatParsed;
		}
	}
}
