/*
 * Paints a UIBrush background and border into one rectangle during a paint pass. Drawing is
 * limited to the intersection of the target rectangle, the paint clip and the Graphics clip.
 * Construction settles the corner style, radius and border thickness, colour and brush, taking
 * them from a default brush where the primary leaves them negative or transparent, and fetches the
 * "BackBuffer" virtual bitmap. Callers then use FillRectangle, which fills and then borders, or
 * DrawBorder, and finish with Close. Close disposes the outer-fill brush and restores any clip
 * region installed along the way. Translucent fills and rounded corners are blended through the
 * virtual bitmap; opaque fills go through Graphics.FillRectangle.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Renvaren.Drawing;

namespace Renvaren.UIElements.Internals
{
	class UIBrushHelper
	{
		RoundedCornerStyles		m_cornerStyles;
		VirtualBitmap			m_virtualBuffer;
		Graphics				m_graphics;
		Rectangle				m_rect;
		Rectangle				m_clip;
		/// <summary>
		/// Empty means no outer fill. Its brush is built lazily by OuterFillBrush and disposed when
		/// the colour changes or on Close.
		/// </summary>
		Color					m_outerFillColor = Color.Empty;
        UIBrush					m_brush;
        UIBrush					m_defaultBrush;
		UIBrush					m_fillBrush;
		Color					m_borderColor;
		Brush					m_borderBrush;
		/// <summary>
		/// Set once the border has been painted, either by DrawBorder or as part of a rounded fill,
		/// so later DrawBorder calls do nothing.
		/// </summary>
		bool					m_borderDone;
		int						m_borderThickness;
		int						m_cornerRadius;
		Brush					m_outerFillBrush;

		/// <summary>
		/// clipRegion is non-null exactly while a clip installed by one of the Clip methods is
		/// active; oldRegion keeps the Graphics clip that CancelClip puts back.
		/// </summary>
		Region					clipRegion;
		Region					oldRegion;

		/// <summary>
		/// A negative RoundedCornerRadius on the primary brush means inherit, so both corner style
		/// and radius come from the default brush; for example, a primary radius of -1 with a
		/// default radius of 6 yields 6.
		/// </summary>
		public UIBrushHelper(PaintEventArgs e, UIBrush brsh, UIBrush defaultBrsh, Rectangle rect)
		{
			if (brsh.RoundedCornerRadius < 0 && defaultBrsh != null)
				Init(e.Graphics, brsh, defaultBrsh, rect, e.ClipRectangle, defaultBrsh.RoundedCornerStyles, defaultBrsh.RoundedCornerRadius);
			else
				Init(e.Graphics, brsh, defaultBrsh, rect, e.ClipRectangle, brsh.RoundedCornerStyles, brsh.RoundedCornerRadius);
		}

		public UIBrushHelper(PaintEventArgs e, UIBrush brsh, Rectangle rect)
		{
			Init(e.Graphics, brsh, null, rect, e.ClipRectangle, brsh.RoundedCornerStyles, brsh.RoundedCornerRadius);
		}

		public UIBrushHelper(PaintEventArgs e, UIBrush brsh, Rectangle rect, RoundedCornerStyles cornerStyle, int cornerRadius)
		{
			Init(e.Graphics, brsh, null, rect, e.ClipRectangle, cornerStyle, cornerRadius);
		}

        public UIBrushHelper(Graphics gx, UIBrush brsh, Rectangle rect, Rectangle clip, RoundedCornerStyles cornerStyle, int cornerRadius)
		{
			Init(gx, brsh, null, rect, clip, cornerStyle, cornerRadius);
		}

		/// <summary>
		/// Called by every constructor; it must run before any drawing, because all drawing methods
		/// read the fields it sets.
		/// </summary>
		private void Init(Graphics gx, UIBrush brsh, UIBrush defaultBrush, Rectangle rect, Rectangle clip, RoundedCornerStyles cornerStyle, int cornerRadius)
        {
			m_graphics = gx;
			m_rect = rect;
			m_brush = brsh;
            m_defaultBrush = defaultBrush;
			// An empty paint clip means the whole rectangle. For example, rect (0,0,100,40) with
			// clip (50,10,200,200) gives m_clip (50,10,50,30), which is then narrowed further by
			// the Graphics clip bounds when those are not empty.
			if (clip.IsEmpty)
				m_clip = rect;
			else
			{
				m_clip	= clip;
				m_clip.Intersect(rect);
			}
			Rectangle graphicsClip = Rectangle.Round(gx.ClipBounds);
			if (!graphicsClip.IsEmpty)
				m_clip.Intersect(graphicsClip);

			m_cornerRadius = cornerRadius;
			m_cornerStyles = cornerStyle;

			// A None style forces the radius to 0, so every later test of m_cornerRadius > 0
			// treats the shape as square.
			if (m_cornerStyles == RoundedCornerStyles.None)
				m_cornerRadius = 0;

			m_borderThickness = brsh.BorderThickness;
            m_borderColor = brsh.BorderColor;

            // Without a default brush, the border brush is fetched only for a positive thickness.
            // With one, a negative thickness is inherited, and a fully transparent own colour (A =
            // 0) takes both colour and brush from the default; otherwise the own brush is kept.
            if (defaultBrush == null)
            {
                if (m_borderThickness > 0)
                    m_borderBrush = brsh.BorderBrush;
            }
            else
            {
                if (m_borderThickness < 0)
                    m_borderThickness = defaultBrush.BorderThickness;

                if (m_borderThickness > 0)
                {
                    if (m_borderColor.A == 0)
                    {
                        m_borderColor = defaultBrush.BorderColor;
                        m_borderBrush = defaultBrush.BorderBrush;
                    }
                    else
                    {
                        m_borderBrush = m_brush.BorderBrush;
                    }
                }
            }

			// Any thickness still negative is clamped to 0, so the later inset arithmetic shifts
			// by nothing.
			if (m_borderThickness < 0)
				m_borderThickness = 0;

            object obj =Renvaren.Drawing.VirtualBackBufferManager.BackBuffers["BackBuffer"];
			// The stored object is type-checked, so a missing entry or an entry of another type
			// leaves m_virtualBuffer null.
			if (obj != null && obj is Renvaren.Drawing.VirtualBackBuffer)
				m_virtualBuffer = ((Renvaren.Drawing.VirtualBackBuffer) obj).GetImage(m_graphics);

			// With no bitmap to blend into, corners are squared and a translucent border becomes
			// opaque. For example, ARGB (128,255,0,0) becomes (255,255,0,0). This guarantees the
			// alpha-blend paths below only ever run with a virtual bitmap present.
			if (m_virtualBuffer == null)
			{
				m_cornerRadius = 0;
				if (m_borderColor.A > 0 && m_borderColor.A < 255)
					m_borderColor = Color.FromArgb(m_borderColor.R, m_borderColor.G, m_borderColor.B);
			}
		}

		public void Close()
		{
			if (m_outerFillBrush != null)
				m_outerFillBrush.Dispose();
			m_outerFillBrush = null;
			CancelClip();
		}

		public void SetRound(RoundRegion corner)
		{
		}
        
		/// <summary>
		/// Assigning an equal colour keeps the cached brush; a different colour disposes it so the
		/// next OuterFillBrush read rebuilds it.
		/// </summary>
		public Color OuterFillColor
		{
			get	{return m_outerFillColor;}
			set
			{
				if (m_outerFillColor != value)
				{
					m_outerFillColor = value;
					if (m_outerFillBrush != null)
						m_outerFillBrush.Dispose();
					m_outerFillBrush = null;
				}
			}
		}

		/// <summary>
		/// Returns null while the colour is empty.
		/// </summary>
		Brush OuterFillBrush
		{
			get
			{
				if (m_outerFillBrush == null && !m_outerFillColor.IsEmpty)
					m_outerFillBrush = new SolidBrush(m_outerFillColor);
				return m_outerFillBrush;
			}
		}
		
		/// <summary>
		/// Only m_rect is replaced; m_clip keeps the value Init computed from the constructor's
		/// rectangle.
		/// </summary>
		public void FillRectangle(Rectangle rect, Point origin, bool bDrawBorder)
		{
			m_rect = rect;
			FillRectangle(origin, bDrawBorder);
		}

		public void FillRectangle(Point origin, bool bDrawBorder)
		{
			// A clip with no area means nothing is visible, so neither fill nor border is drawn.
			if (m_clip.Width <= 0 || m_clip.Height <= 0)
				return;
		
			// fill
			if (m_fillBrush == null)
				m_fillBrush = FillBrush;
			// The fill brush is the primary brush unless it has no fill and a default brush
			// exists; DrawBorder resolves it the same way.
			if (m_fillBrush.HasFill)
			{
				Renvaren.Drawing.GradientColor gradient = null;
				Rectangle gradientRect = m_rect;
				Image image = m_fillBrush.Image;
				// A zero-width image is treated as no image.
				if (image != null && image.Width == 0)
					image = null;
				if (UIBrush.IsGradientBrush(m_fillBrush))
					gradient = m_fillBrush.Gradient;
				// The gradient or image area sits inside the border; for example, rect
				// (0,0,100,40) with thickness 2 becomes (2,2,96,36). If a border exists and that
				// inner area misses the clip, the fill is skipped and only the border is drawn.
				if (m_borderThickness > 0)
					gradientRect.Inflate(-m_borderThickness, -m_borderThickness);
				if (m_borderThickness <= 0 || m_clip.IntersectsWith(gradientRect))
				{
					bool doClip = false;
					if (gradient != null || image != null)
					{
						// Gradients get a clip region bounded by m_clip, while images pass
						// Rectangle.Empty for that bound. doClip records whether this call
						// installed the region, so only that region is removed afterwards.
						doClip = Clip(gradient);
						if (gradient != null)
						{
							// The gradient is drawn at coordinates shifted by -origin; the image
							// path below receives origin as a separate argument instead.
							gradientRect.Offset(-origin.X,-origin.Y);
							gradient.Draw(m_graphics,gradientRect);
						}

						if (image != null)
						{
							Brush backBrush = null;
							Brush outerFillBrush = null;
							// Over a gradient the image gets no back or outer brush, so the
							// gradient stays visible. Otherwise the brush's BackBrush is used,
							// falling back to the outer fill brush.
							if (gradient == null)
							{
								outerFillBrush = OuterFillBrush;
								backBrush = m_fillBrush.BackBrush;
								if (backBrush == null)
									backBrush = outerFillBrush;
							}
							m_fillBrush.ImageBrushProperties.DrawImage(m_graphics, image, m_fillBrush.ImageLayout, gradientRect, m_clip, origin, backBrush, outerFillBrush);
						}
					}
					else
					{
						Color backColor = m_fillBrush.BackColor;
						if (backColor.A > 0) // A=0 => don't draw
						{
							// when border, no clip is set for better quality
							if (!bDrawBorder || m_cornerRadius <= 0)
							{
								// The solid fill covers only the visible part of the inner
								// rectangle.
								gradientRect.Intersect(m_clip);
								// On Windows CE, a translucent colour with a virtual bitmap is
								// blended rather than filled. In the rounded case the previous
								// clip is restored while DrawRoundedSolidFill paints, since that
								// call also draws the border, and the region is reinstalled
								// afterwards.
								if (Environment.OSVersion.Platform == PlatformID.WinCE && backColor.A < 255 && m_virtualBuffer != null)
								{
									if (m_cornerRadius > 0)
									{
										if (clipRegion != null)
											m_graphics.Clip = oldRegion;

										DrawRoundedSolidFill(backColor, m_cornerStyles, m_cornerRadius);		
										bDrawBorder = false;
										m_borderDone = true;

										if (clipRegion != null)
											m_graphics.Clip = clipRegion;
									}
									else
										m_virtualBuffer.BlendRect(gradientRect, backColor); 
								}
								else
									m_graphics.FillRectangle(m_fillBrush.BackBrush, gradientRect); 
							}
							else if (m_cornerRadius > 0)
							{
								// With both a border and rounded corners the clip is dropped, and
								// a single rounded pass paints fill, corners and border together;
								// the later border step is then suppressed.
								CancelClip();
								DrawRoundedSolidFill(backColor, m_cornerStyles, m_cornerRadius);		
								bDrawBorder = false;
								m_borderDone = true;
							}
						}
					}
					if (doClip)
						CancelClip();
				}
			}
			// border
			if (bDrawBorder)
				DrawBorder();
		}

        /// <summary>
        /// Runs at most once, and only for a positive thickness with a visible colour. The clip is
        /// cancelled first so the inner clip region cannot cut the border away. A rounded border
        /// passes Color.Empty to DrawRoundedSolidFill, which then skips every fill band and draws
        /// only corners and border. A square translucent border is blended strip by strip, and a
        /// square opaque one goes through the None-style path to DrawSolidBorder.
        /// </summary>
        public void DrawBorder()
        {
            if (!m_borderDone)
            {
                m_borderDone = true;
                if (m_borderThickness > 0 && m_borderColor.A > 0)
                {
                    CancelClip();
                    if (m_fillBrush == null)
                        m_fillBrush = FillBrush;

                    if (m_cornerRadius > 0)
                    {
                        DrawRoundedSolidFill(Color.Empty, m_cornerStyles, m_cornerRadius);
                    }
                    else
                    {
                        if (m_borderColor.A > 0 && m_borderColor.A < 255)
                            DrawAlphaBorder(RoundedCornerStyles.None, 0);
                        else
                            DrawRoundedSolidFill(Color.Empty, RoundedCornerStyles.None, 0);
                    }
             
                }
            }
        }

		public Rectangle ClipRectangle
		{
			get {return m_clip;}
		}

		public bool IsClipped
		{
			get {return clipRegion != null;}
		}

		/// <summary>
		/// Installs a region only when none is active, and returns true only when it installed one,
		/// which tells the caller to call CancelClip afterwards.
		/// </summary>
		bool Clip(Renvaren.Drawing.GradientColor gradient)
		{
			if (clipRegion == null)
			{
				clipRegion = m_brush.GetClipRegion(m_rect, m_borderThickness, m_cornerRadius, m_cornerStyles,
					gradient == null ? Rectangle.Empty : m_clip);
				if (clipRegion != null)
				{
					oldRegion = m_graphics.Clip;
					m_graphics.Clip = clipRegion;
					return true;
				}
			}
			return false;
		}

		UIBrush FillBrush
		{
			get
			{
				if (m_defaultBrush != null && !m_brush.HasFill)
					return m_defaultBrush;
				return m_brush;
			}
		}

		/// <summary>
		/// Unlike the private overload, this one always bounds the region by m_clip and resolves
		/// m_fillBrush first.
		/// </summary>
		public bool Clip()
		{		
			if (clipRegion == null)
			{
				if (m_fillBrush == null)
					m_fillBrush = FillBrush;

				clipRegion = m_brush.GetClipRegion(m_rect, m_borderThickness, m_cornerRadius, m_cornerStyles,m_clip);
				if (clipRegion != null)
				{
					oldRegion = m_graphics.Clip;
					m_graphics.Clip = clipRegion;
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Restores the saved clip before disposing the region; when no clip is active it does
		/// nothing.
		/// </summary>
		public void CancelClip()
		{
			if (clipRegion != null)
			{
				m_graphics.Clip = oldRegion;
				clipRegion.Dispose();
				clipRegion = null;
			}
		}
        #region Clipping regions
        /// <summary>
        /// Lazily builds four quadrant corner regions with CircleDraw.CalculateClipRegions, indexed
        /// by RegionQuadrant, and reuses them for every Calculate call until disposed.
        /// </summary>
        internal class RoundRegion : IDisposable
		{
			Region[]	m_regions;
			int			m_roundRadius;

			public RoundRegion(int roundRadius)
			{
				m_roundRadius = roundRadius;
			}

			public int RoundRadius
			{
				get {return m_roundRadius;}
			}

			public virtual void Dispose()
			{						
				if (m_regions != null)
				{
					for (int i = 0; i < 4; i++)
						if (m_regions[i] != null)
                            m_regions[i].Dispose();
					m_regions = null;
				}
			}

			/// <summary>
			/// Starts from the full rectangle and subtracts a corner shape for each selected
			/// corner. The shape is placed at the corner's top-left, which is Right - radius or
			/// Bottom - radius on the far sides; for example, with r (0,0,100,40) and radius 6, the
			/// top-right shape goes to (94,0).
			/// </summary>
			public Region Calculate(Rectangle r, RoundedCornerStyles corners)
			{
				Region res = new Region(r);
				if (corners == RoundedCornerStyles.None)
					return res;

				if (m_regions == null)
					m_regions = CircleDraw.CalculateClipRegions(m_roundRadius);

				if ((corners & RoundedCornerStyles.Top_Left) == RoundedCornerStyles.Top_Left)
					Calculate(res, r.Left, r.Top, RegionQuadrant.TwoQuadrant);
				if ((corners & RoundedCornerStyles.Top_Right) == RoundedCornerStyles.Top_Right)
					Calculate(res, r.Right - m_roundRadius, r.Top, RegionQuadrant.ThreeQuadrant);
				if ((corners & RoundedCornerStyles.Bottom_Right) == RoundedCornerStyles.Bottom_Right)
					Calculate(res, r.Right - m_roundRadius, r.Bottom - m_roundRadius, RegionQuadrant.ZeroQuadrant);
				if ((corners & RoundedCornerStyles.Bottom_Left) == RoundedCornerStyles.Bottom_Left)
					Calculate(res, r.Left, r.Bottom - m_roundRadius, RegionQuadrant.OneQuadrant);
				return res;
			}

			/// <summary>
			/// The cached region is moved into place, excluded, then moved back, so it stays at the
			/// origin for the next use.
			/// </summary>
			void Calculate(Region finalRegion, int posX, int posY, RegionQuadrant quadrant)
			{
				Region r = m_regions[(int)quadrant];
				r.Translate(posX, posY);
				finalRegion.Exclude(r);
				r.Translate(-posX, -posY);
			}
		}
        #endregion

		#region No rounded corner - draw

		/// <summary>
		/// Draws up to four border strips, each cut to m_clip and drawn only when the clip reaches
		/// that edge. The strips do not overlap, and at rounded corners they are shortened by
		/// cornerRadius. For example, rect (0,0,100,40) with thickness 2 and radius 0 gives top
		/// (0,0,100,2), bottom (0,38,100,2), left (0,2,2,36) and right (98,2,2,36); with radius 6
		/// on every corner, the top becomes (6,0,88,2) and the left (0,6,2,28). A null brush draws
		/// nothing.
		/// </summary>
		void DrawSolidBorder(Brush brush, RoundedCornerStyles cornerStyle, int cornerRadius)
		{						
			if (brush != null)
			{
				int left = m_rect.Left;
				int right = m_rect.Right;
				int top = m_rect.Top;
				int bottom = m_rect.Bottom;

                int inLeft = left + m_borderThickness;
				int inUp = top + m_borderThickness;
                int inRight = right - m_borderThickness;
                int inBottom = bottom - m_borderThickness;

                if (m_clip.Top < inUp)
				{
                    int innerLeft = (cornerStyle & RoundedCornerStyles.Top_Left) == RoundedCornerStyles.Top_Left ? left + cornerRadius : left;
                    int innerRight =  (cornerStyle & RoundedCornerStyles.Top_Right) == RoundedCornerStyles.Top_Right ? right - cornerRadius : right;
                    Rectangle r = Rectangle.Intersect(new Rectangle(innerLeft, m_rect.Top, innerRight - innerLeft, m_borderThickness), m_clip);
						m_graphics.FillRectangle(brush, r);
				}

                if (m_clip.Bottom > inBottom)
				{
                    int innerLeft = (cornerStyle & RoundedCornerStyles.Bottom_Left) == RoundedCornerStyles.Bottom_Left ? left + cornerRadius : left;
                    int innerRight = (cornerStyle & RoundedCornerStyles.Bottom_Right) == RoundedCornerStyles.Bottom_Right ? right - cornerRadius : right;

                    Rectangle r = Rectangle.Intersect(new Rectangle(innerLeft, inBottom, innerRight - innerLeft, m_borderThickness), m_clip);                 
						m_graphics.FillRectangle(brush, r);
				}

                if (m_clip.Left < inLeft)
				{
                    int innerUp = (cornerStyle & RoundedCornerStyles.Top_Left) == RoundedCornerStyles.Top_Left ? top + cornerRadius : top + m_borderThickness;
                    int innerBottom = (cornerStyle & RoundedCornerStyles.Bottom_Left) == RoundedCornerStyles.Bottom_Left ? bottom - cornerRadius : bottom - m_borderThickness;

                    Rectangle r = Rectangle.Intersect(new Rectangle(m_rect.X, innerUp, m_borderThickness, innerBottom - innerUp), m_clip);
					
					m_graphics.FillRectangle(brush, r);
				}

                if (m_clip.Right > inRight)
				{
                    int innerUp = (cornerStyle & RoundedCornerStyles.Top_Right) == RoundedCornerStyles.Top_Right ? top + cornerRadius : top + m_borderThickness;
                    int innerBottom = (cornerStyle & RoundedCornerStyles.Bottom_Right) == RoundedCornerStyles.Bottom_Right ? bottom - cornerRadius : bottom - m_borderThickness;

                    Rectangle r = Rectangle.Intersect(new Rectangle(inRight, innerUp, m_borderThickness, innerBottom - innerUp), m_clip);
					                    
					m_graphics.FillRectangle(brush, r);
				}
			}
		}

		/// <summary>
		/// Same strip layout as DrawSolidBorder, but each strip is blended with m_borderColor into
		/// the virtual bitmap. Because the strips are disjoint, no pixel is blended twice and the
		/// border alpha stays uniform.
		/// </summary>
		void DrawAlphaBorder(RoundedCornerStyles cornerStyle, int cornerRadius)
		{						
			int left = m_rect.Left;
			int right = m_rect.Right;
			int top = m_rect.Top;
			int bottom = m_rect.Bottom;

            int inLeft = left + m_borderThickness;
            int inUp = top + m_borderThickness;
            int inRight = right - m_borderThickness;
            int inBottom = bottom - m_borderThickness;
            
			if (m_clip.Top < inUp)
			{
                int innerLeft = (cornerStyle & RoundedCornerStyles.Top_Left) == RoundedCornerStyles.Top_Left ? left + cornerRadius : left;
                int innerRight = (cornerStyle & RoundedCornerStyles.Top_Right) == RoundedCornerStyles.Top_Right ? right - cornerRadius : right;
                Rectangle r = Rectangle.Intersect(new Rectangle(innerLeft, m_rect.Top, innerRight - innerLeft, m_borderThickness), m_clip);

				m_virtualBuffer.BlendRect(r, m_borderColor);
			}

			if (m_clip.Bottom > inBottom)
			{
                int innerLeft = (cornerStyle & RoundedCornerStyles.Bottom_Left) == RoundedCornerStyles.Bottom_Left ? left + cornerRadius : left;
                int innerRight = (cornerStyle & RoundedCornerStyles.Bottom_Right) == RoundedCornerStyles.Bottom_Right ? right - cornerRadius : right;

                Rectangle r = Rectangle.Intersect(new Rectangle(innerLeft, inBottom, innerRight - innerLeft, m_borderThickness), m_clip);

				m_virtualBuffer.BlendRect(r, m_borderColor);
			}

			if (m_clip.Left < inLeft)
			{
                int innerUp = (cornerStyle & RoundedCornerStyles.Top_Left) == RoundedCornerStyles.Top_Left ? top + cornerRadius : top + m_borderThickness;
                int innerBottom = (cornerStyle & RoundedCornerStyles.Bottom_Left) == RoundedCornerStyles.Bottom_Left ? bottom - cornerRadius : bottom - m_borderThickness;

                Rectangle r = Rectangle.Intersect(new Rectangle(m_rect.X, innerUp, m_borderThickness, innerBottom - innerUp), m_clip);

				m_virtualBuffer.BlendRect(r, m_borderColor);
			}

			if (m_clip.Right > inRight)
			{
                int innerUp = (cornerStyle & RoundedCornerStyles.Top_Right) == RoundedCornerStyles.Top_Right ? top + cornerRadius : top + m_borderThickness;
                int innerBottom = (cornerStyle & RoundedCornerStyles.Bottom_Right) == RoundedCornerStyles.Bottom_Right ? bottom - cornerRadius : bottom - m_borderThickness;

                Rectangle r = Rectangle.Intersect(new Rectangle(inRight, innerUp, m_borderThickness, innerBottom - innerUp), m_clip);

				m_virtualBuffer.BlendRect(r, m_borderColor);
			}
		}
		#endregion

		#region Round corner - draw
		/// <summary>
		/// Fills the shape as horizontal bands beside the top corners, a middle band and bands
		/// beside the bottom corners. It then blends the corner template, mirrored per corner, and
		/// finally draws the border. The radius becomes the template width. An empty or transparent
		/// colour skips every band, and partial alpha switches the bands from brush fills to
		/// blends. A non-None style arrives only when m_cornerRadius &gt; 0, which Init allows only
		/// with a virtual bitmap.
		/// </summary>
		void DrawRoundedSolidFill(Color backColor, RoundedCornerStyles cornerStyle, int cornerRadius)
		{
			RoundedCornerStyles originalCornerStyle = cornerStyle;
			bool colorOK = !backColor.IsEmpty && backColor != Color.Transparent;
			bool useAlphaDraw = backColor.A != 255 && backColor.A != 0;
			Brush backBrush = colorOK ? m_fillBrush.BackBrush : null;
			int topHeight;

			int totalWidth = m_rect.Width;
			int backTop = 0;
			int backBottom = 0;

			int topleftwidth = 0;
			int toprightwidth = 0;
			int bottomleftwidth = 0;
			int bottomrightwidth = 0;

			Bitmap corner = null;
			if (cornerStyle != RoundedCornerStyles.None)
			{
				corner = m_brush.CornerTemplate(cornerRadius, backColor);
				cornerRadius = corner.Width;
			}

			// top corners
			topHeight = cornerRadius - m_borderThickness;

			// topHeight is the height of the band beside the top corners, below the border; for
			// example, radius 6 with thickness 2 gives 4 rows starting at Top + 2.
			if ((cornerStyle & RoundedCornerStyles.Top_Left) != 0)
				topleftwidth = cornerRadius;
			if ((cornerStyle & RoundedCornerStyles.Top_Right) != 0)
				toprightwidth = cornerRadius;

			if (topleftwidth + toprightwidth > 0)
			{
				// Corners lying wholly outside the clip are removed from cornerStyle so their
				// templates are skipped. When both top corners are clipped away, backTop stays 0
				// and the middle band starts right under the border instead. originalCornerStyle
				// keeps the unclipped set for the border.
				if (m_clip.Top >= m_rect.Top + cornerRadius)
					cornerStyle &= ~(RoundedCornerStyles.Top_Left | RoundedCornerStyles.Top_Right);
				else
				{
					if (m_clip.Left >= m_rect.Left + topleftwidth)
						cornerStyle &= ~RoundedCornerStyles.Top_Left;

					if (m_clip.Right <= m_rect.Right - toprightwidth)
						cornerStyle &= ~RoundedCornerStyles.Top_Right;

					if (topHeight > 0)
					{
						backTop = m_rect.Top + m_borderThickness;
						// The band runs between the corners, or from the border where a side has
						// no rounded corner, and is drawn only when the corners leave some width
						// free.
						if (colorOK && topleftwidth + toprightwidth < totalWidth)
						{
							int rectLeft = m_rect.Left + ((topleftwidth > 0) ? topleftwidth : m_borderThickness);
							int rectRight = m_rect.Right - ((toprightwidth > 0) ? toprightwidth : m_borderThickness);
							int w = rectRight - rectLeft;
							if (w > 0)
							{
								Rectangle bRect = new Rectangle(rectLeft, backTop, w, topHeight);
								bRect.Intersect(m_clip);
								if (useAlphaDraw)
									m_virtualBuffer.BlendRect(bRect, backColor);
								else
									m_graphics.FillRectangle(backBrush, bRect); 
							}
						}
						// backTop now marks the first row of the middle band.
						backTop += topHeight;
					}
				}
			}


			// bottom corners
			if ((cornerStyle & RoundedCornerStyles.Bottom_Left) != 0)
				bottomleftwidth = cornerRadius;
			if ((cornerStyle & RoundedCornerStyles.Bottom_Right) != 0)
				bottomrightwidth = cornerRadius;

			// Mirrors the top case. The band spans from Bottom - radius down to the bottom border;
			// for example, Bottom 40, radius 6 and thickness 2 give rows 34 to 37.
			if (bottomleftwidth + bottomrightwidth > 0)
			{
				if (m_clip.Bottom <= m_rect.Bottom - cornerRadius)
					cornerStyle &= ~(RoundedCornerStyles.Bottom_Left | RoundedCornerStyles.Bottom_Right);
				else
				{

					if (m_clip.Left >= m_rect.Left + bottomleftwidth)
						cornerStyle &= ~RoundedCornerStyles.Bottom_Left;

					if (m_clip.Right <= m_rect.Right - bottomrightwidth)
						cornerStyle &= ~RoundedCornerStyles.Bottom_Right;

					if (topHeight > 0)
					{
						int bb = m_rect.Bottom - m_borderThickness;
						backBottom = m_rect.Bottom - cornerRadius;

						if (colorOK && bottomleftwidth + bottomrightwidth < totalWidth)
						{
							int rectLeft = m_rect.Left + ((bottomleftwidth > 0) ? bottomleftwidth : m_borderThickness);
							int rectRight = m_rect.Right - ((bottomrightwidth > 0) ? bottomrightwidth : m_borderThickness);
							int w = rectRight - rectLeft;
							if (w > 0)
							{
								Rectangle bRect = new Rectangle(rectLeft, backBottom, w, bb - backBottom);
								bRect.Intersect(m_clip);

								if (useAlphaDraw)
									m_virtualBuffer.BlendRect(bRect, backColor);
								else
									m_graphics.FillRectangle(backBrush, bRect); 
							}

						}
					}
				}
			}

			// middle rect
			if (colorOK)
			{
				// A zero backTop or backBottom means no corner band was laid out on that side, so
				// the middle band reaches the border there.
				int top = (backTop == 0) ? m_rect.Top + m_borderThickness : backTop;
				int bottom = (backBottom == 0) ? m_rect.Bottom - m_borderThickness : backBottom;
				int h = bottom - top;
				if (h > 0)
				{
					Rectangle r = new Rectangle(m_rect.Left + m_borderThickness, top, totalWidth - 2 * m_borderThickness, h);
					r.Intersect(m_clip);

					if (useAlphaDraw)
						m_virtualBuffer.BlendRect(r, backColor);
					else
						m_graphics.FillRectangle(backBrush, r);
				}
			}

			// corners drawing
			if (cornerStyle != RoundedCornerStyles.None)	// at least one corner
			{
				// Each template rectangle is cut to the clip, and the clipped part's offset inside
				// the template is passed as the source position. For example, a 6×6 template at
				// the top right of (0,0,100,40) is cr (94,0,6,6); a clip starting at x 96 gives
				// cr2 (96,0,4,6) with offset (2,0).
				Rectangle cr, cr2;
				int cornerOffsetX = corner.Width;
				int cornerOffsetY = corner.Height;

				if ((cornerStyle & RoundedCornerStyles.Top_Left) != 0)
				{
                    cr = new Rectangle(m_rect.X, m_rect.Y, cornerOffsetX, cornerOffsetY);

					cr2 = Rectangle.Intersect(cr, m_clip);
					if (!cr2.IsEmpty)
						m_virtualBuffer.BlendRect(cr2, corner, cr2.Left - cr.Left, cr2.Top - cr.Top, VirtualBitmap.BlendMirroring.None);
				}
				if ((cornerStyle & RoundedCornerStyles.Top_Right) != 0)
				{
					cr = new Rectangle(m_rect.Right - cornerOffsetX, m_rect.Top, cornerOffsetX, cornerOffsetY);
					
					cr2 = Rectangle.Intersect(cr, m_clip);
					if (!cr2.IsEmpty)
						m_virtualBuffer.BlendRect(cr2, corner, cr2.Left - cr.Left, cr2.Top - cr.Top, VirtualBitmap.BlendMirroring.Horizontal);
				}
				if ((cornerStyle & RoundedCornerStyles.Bottom_Left) != 0)
				{
					cr = new Rectangle(m_rect.Left, m_rect.Bottom - cornerOffsetY, cornerOffsetX, cornerOffsetY);
					
					cr2 = Rectangle.Intersect(cr, m_clip);
					if (!cr2.IsEmpty)
						m_virtualBuffer.BlendRect(cr2, corner, cr2.Left - cr.Left, cr2.Top - cr.Top, VirtualBitmap.BlendMirroring.Vertical);
				}
				if ((cornerStyle & RoundedCornerStyles.Bottom_Right) != 0)
				{
					cr = new Rectangle(m_rect.Right - cornerOffsetX, m_rect.Bottom - cornerOffsetY, cornerOffsetX, cornerOffsetY);
					
					cr2 = Rectangle.Intersect(cr, m_clip);
					if (!cr2.IsEmpty)
						m_virtualBuffer.BlendRect(cr2, corner, cr2.Left - cr.Left, cr2.Top - cr.Top, VirtualBitmap.BlendMirroring.Both);
				}
			}



			// The border uses the unclipped corner set and the template width, so its strips end
			// where the corner templates begin.
			if (m_borderThickness > 0)
			{
				if (m_virtualBuffer != null && m_borderColor.A > 0 && m_borderColor.A < 255)
				{
					DrawAlphaBorder(originalCornerStyle, cornerRadius);
				}
				else
				{
					DrawSolidBorder(m_borderBrush, originalCornerStyle, cornerRadius);
				}
			}
		}
		#endregion

		#region Fill - HELP METHODS

		/// <summary>
		/// Alpha 0 draws nothing. The fill is cut to m_clip, partial alpha is blended when a
		/// virtual bitmap exists, and everything else is painted with backBrush.
		/// </summary>
		void FillWithBkgColor(Graphics gr, Color backColor, Brush backBrush, Rectangle fillRect, Rectangle clip)
		{
			if (backColor.A != 0)		// don't draw if backColor transparent
			{	
				fillRect.Intersect(m_clip);
				if (!fillRect.IsEmpty)
				{
					if (backColor.A > 0 && backColor.A < 255 && m_virtualBuffer != null)
						m_virtualBuffer.BlendRect(fillRect, backColor);
					else
						gr.FillRectangle(backBrush, fillRect);
				}
			}
		}
		#endregion						 
		/// <summary>
		/// Performs the same lookup as Init, returning null when the "BackBuffer" entry is missing
		/// or is not a VirtualBackBuffer.
		/// </summary>
		internal static Renvaren.Drawing.VirtualBitmap GetBackBufferImage(Graphics gr)
		{
			Object obj =Renvaren.Drawing.VirtualBackBufferManager.BackBuffers["BackBuffer"];
			if (obj == null || !(obj is Renvaren.Drawing.VirtualBackBuffer))
				return null;
			return ((Renvaren.Drawing.VirtualBackBuffer) obj).GetImage(gr);
		}
	}
}
