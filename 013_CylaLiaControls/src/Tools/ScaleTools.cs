/*
 * Scales a form's controls to the screen. GetScaleFactor reads the FullScreenForLoginPanel config
 * flag. When it is true, it returns the ratios of the primary screen size to the given design
 * size; otherwise both factors are 1. ApplyResize multiplies sizes and positions by those factors
 * and recurses into touch panels. Four named image buttons are enlarged, given big images and
 * scaled uniformly, and non-image controls get an Arial font sized from the height factor.
 */
using CylaLia.Tools.Config;
using System;
using System.Windows.Forms;

namespace CylaLia.Controls.Tools
{
    /// <summary>
    /// Both factors default to 1, which means no scaling.
    /// </summary>
    public class ScaleFactor
    {
        public double heightScaleFactor;
        public double widthScaleFactor;

        public ScaleFactor()
        {
            this.widthScaleFactor = 1;
            this.heightScaleFactor = 1;
        }
    }

    public static class ScaleTools
    {
        public static Control.ControlCollection ApplyResize(Control.ControlCollection controls, double widthScaleFactor, double heightScaleFactor)
        {
            foreach (System.Windows.Forms.Control c in controls)
            {
                if (c is Renvaren.Controls.OutlookControls.ImageButton)
                {
                    // The smaller factor is used so the named buttons keep their shape; width 2.0
                    // and height 1.5 give a ratio of 1.5.
                    double ratio;
                    if (widthScaleFactor > heightScaleFactor)
                        ratio = heightScaleFactor;
                    else
                        ratio = widthScaleFactor;
                  
                    // Before the uniform scale, each named button grows by 20 in both dimensions
                    // and moves up 20; btnCancel and btnSettings also move left 20.
                    if (c.Name.Equals("btnOK"))
                    {
                        c.Size = new System.Drawing.Size(c.Size.Width + 20, c.Size.Height + 20);
                        c.Location = new System.Drawing.Point(c.Location.X, c.Location.Y - 20);

                        (c as Renvaren.Controls.OutlookControls.ImageButton).ImageDefault = Properties.Resources.accept_big;
                        (c as Renvaren.Controls.OutlookControls.ImageButton).ImagePressed = Properties.Resources.accept_big_grey;
                        c.Size = new System.Drawing.Size((int)(c.Size.Width * ratio), (int)(c.Size.Height * ratio));
                    }
                    else if (c.Name.Equals("btnCancel"))
                    {
                        c.Size = new System.Drawing.Size(c.Size.Width + 20, c.Size.Height + 20);
                        c.Location = new System.Drawing.Point(c.Location.X - 20, c.Location.Y - 20);

                        (c as Renvaren.Controls.OutlookControls.ImageButton).ImageDefault = Properties.Resources.cancel_big;
                        (c as Renvaren.Controls.OutlookControls.ImageButton).ImagePressed = Properties.Resources.cancel_big_grey;
                        c.Size = new System.Drawing.Size((int)(c.Size.Width * ratio), (int)(c.Size.Height * ratio));
                    }
                    else if (c.Name.Equals("btnCompanySelect"))
                    {
                        c.Size = new System.Drawing.Size(c.Size.Width + 20, c.Size.Height + 20);
                        c.Location = new System.Drawing.Point(c.Location.X, c.Location.Y - 20);

                        (c as Renvaren.Controls.OutlookControls.ImageButton).ImageDefault = Properties.Resources.choiseDb_big;
                        (c as Renvaren.Controls.OutlookControls.ImageButton).ImagePressed = Properties.Resources.choiseDb_big_grey;
                        c.Size = new System.Drawing.Size((int)(c.Size.Width * ratio), (int)(c.Size.Height * ratio));
                    }
                    else if (c.Name.Equals("btnSettings"))
                    {
                        c.Size = new System.Drawing.Size(c.Size.Width + 20, c.Size.Height + 20);
                        c.Location = new System.Drawing.Point(c.Location.X - 20, c.Location.Y - 20);

                        (c as Renvaren.Controls.OutlookControls.ImageButton).ImageDefault = Properties.Resources.option_big;
                        (c as Renvaren.Controls.OutlookControls.ImageButton).ImagePressed = Properties.Resources.option_big_grey;
                        c.Size = new System.Drawing.Size((int)(c.Size.Width * ratio), (int)(c.Size.Height * ratio));
                    }
                    else
                    {
                        // Other image buttons are scaled separately on each axis, so their
                        // proportions can change.
                        c.Size = new System.Drawing.Size((int)(c.Size.Width * widthScaleFactor), (int)(c.Size.Height * heightScaleFactor));
                    }

                    Renvaren.Controls.OutlookControls.ImageButton im = (Renvaren.Controls.OutlookControls.ImageButton)c;

                    // The position is scaled after the size, so the earlier -20 offsets are scaled
                    // too. A Y of 100 becomes 80, then 120 with a height factor of 1.5.
                    c.Location = new System.Drawing.Point((int)(c.Location.X * widthScaleFactor), (int)(c.Location.Y * heightScaleFactor));

                    // btnCompanySelect and btnSettings are then raised by a quarter of their new
                    // height.
                    if (c.Name.Equals("btnCompanySelect")) { c.Location = new System.Drawing.Point(c.Location.X, c.Location.Y - c.Size.Height / 4); }
                    if (c.Name.Equals("btnSettings")) { c.Location = new System.Drawing.Point(c.Location.X, c.Location.Y - c.Size.Height / 4); }
                    // btnCancel and btnSettings are pinned near the right screen edge: X is the
                    // screen width minus the button's height minus 12 times the width factor. A
                    // 480-wide screen, height 60 and factor 2 give 396.
                    if (c.Name.Equals("btnCancel")) { c.Location = new System.Drawing.Point(System.Windows.Forms.Screen.PrimaryScreen.Bounds.Width - c.Size.Height - (int)Math.Round(12 * widthScaleFactor,0), c.Location.Y); }
                    if (c.Name.Equals("btnSettings")) { c.Location = new System.Drawing.Point(System.Windows.Forms.Screen.PrimaryScreen.Bounds.Width - c.Size.Height - (int)Math.Round(12 * widthScaleFactor, 0), c.Location.Y); }

                    
                    // Caps image stretching at the button's final size.
                    im.MaxStretchImageSize = im.Size;
                    im.StretchImage = true;
                }
                else
                {
                    System.Drawing.Size tmp = c.Size;

                    // Non-image controls scale each axis by its own factor.
                    int height = (int)(tmp.Height * heightScaleFactor);

                    c.Size = new System.Drawing.Size((int)(c.Size.Width * widthScaleFactor), height);
                    c.Location = new System.Drawing.Point((int)(c.Location.X * widthScaleFactor), (int)(c.Location.Y * heightScaleFactor));

                    // The font size is the height factor halved when the width factor is larger,
                    // otherwise divided by 3, never below 8.25. A 9pt font at width 2.0 and height
                    // 1.5 gives 6.75, which is raised to 8.25.
                    float f = 0;
                    if (widthScaleFactor > heightScaleFactor)
                        f = c.Font.Size * (float)(heightScaleFactor / 2);
                    else
                        f = c.Font.Size * (float)(heightScaleFactor / 3);
                    if (f < 8.25f)
                        f = 8.25f;

                    // Every non-image control ends with Regular Arial, replacing its previous font
                    // family and style.
                    System.Drawing.Font tmpFont = new System.Drawing.Font("Arial", f, System.Drawing.FontStyle.Regular);
                    c.Font = new System.Drawing.Font("Arial", f, System.Drawing.FontStyle.Regular);
                    if (c is TextBox)
                    {
                        c.Font = tmpFont;
                    }
                }

                // A touch panel's children are scaled with the same factors; their locations are
                // relative to the panel, which was itself scaled above.
                if (c is Renvaren.Controls.CommonControls.TouchPanel)
                {
                    var tp = (Renvaren.Controls.CommonControls.TouchPanel)c;
                    var childrens = tp.Controls;
                    ApplyResize(childrens, widthScaleFactor, heightScaleFactor); //skalowanie controlek wewnątrz
                }


            }
            return null;
        }

        public static ScaleFactor GetScaleFactor(int Width, int Height)
        {
            // A missing key, or a value that bool.Parse rejects, gives factors of 1; parse errors
            // are swallowed. A 240×320 design on a 480×640 screen gives factors of 2 and 2.
            var reader = new ConfigReader();
            if (reader.ContainsKey("FullScreenForLoginPanel"))
            {
                var boolValue = reader.ReadValue("FullScreenForLoginPanel");
                var screensForm = false;

                try
                {
                    screensForm = bool.Parse(boolValue);
                }
                catch { };


                if (!screensForm)
                    return new ScaleFactor();
                else
                    return new ScaleFactor()
                    {
                        heightScaleFactor = (double)System.Windows.Forms.Screen.PrimaryScreen.Bounds.Height / (double)Height,
                        widthScaleFactor = (double)System.Windows.Forms.Screen.PrimaryScreen.Bounds.Width / (double)Width
                    };
                
            }
            return new ScaleFactor();
        }



    }
}
